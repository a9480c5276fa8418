/*
 * Runs a 2D character made of parent-linked parts. It loads images, parts and keyframed motions
 * from a doll folder, plays motions by setting per-part target values and per-step differences,
 * and moves the character through a physics point it creates in Start. Update runs at most once
 * per frame, guarded by a flag that LateUpdate clears. In order, it applies bind ordering, a
 * queued motion change, frame skipping, movement, bind placement, the part status passes in
 * parent-first order, keyframe advance and finally queued bind-list edits. Static collections
 * track live dolls, draw-order slots and registered derived types, and Awake, Start and OnDestroy
 * keep them in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using UnityEngine;

using MelbeFen.Collision;
using MelbeFen.Doll.Motion;
using MelbeFen.Doll.Tool;
using MelbeFen.File;
using MelbeFen.Graphics;
using MelbeFen.Object;
using MelbeFen.ToolBase;

namespace MelbeFen.Doll {

/// <summary>
/// キャラクタークラス
/// </summary>
public class DollObject : CommonObject {
    // ---------------------------
    // 静的メンバ
    // ---------------------------
    private static List<bool> DollExistPool = new List<bool>();

    /// <summary>
    /// ドール数カウンタ
    /// </summary>
    private static int _DollNum = 0;

    /// <summary>
    /// 派生ドールの型テーブル
    /// </summary>
    private static Dictionary<string, System.Type> sTypeTable = new Dictionary<string, System.Type>();

    /// <summary>
    /// 登録済みドールのリスト
    /// </summary>
    private static List<DollObject> sDollObjectList = new List<DollObject>();

    /// <summary>
    /// ドールのインスタンス生成前に呼び出す
    /// </summary>
    public static void Initialize() {
    }

    /// <summary>
    /// ドール数
    /// </summary>
    public static int DollNum {
        // Counts dolls that have run Start and not yet been destroyed: Start increments it and
        // OnDestroy decrements it, both through Interlocked.
        get {
            return _DollNum;
        }
    }

    /// <summary>
    /// ドールの登録
    /// </summary>
    /// <param name="key">派生ドールが持つキー</param>
    /// <param name="type">派生ドールの型</param>
    public static void RegisterDollType(string key, System.Type type) {
        // Indexer assignment, so registering a key that already exists replaces its type rather
        // than throwing; Create looks types up by this key.
        sTypeTable[key] = type;
    }

    /// <summary>
    /// Exposes the live list read-only. Awake adds each doll and OnDestroy removes it, and this
    /// same list object is the lock taken for those edits.
    /// </summary>
    public static IReadOnlyList<DollObject> DollList {
        get { return sDollObjectList; }
    }

    /// <summary>
    /// Unity defers Destroy until after the current Update loop, so OnDestroy, which removes each
    /// doll from this list, does not run while this loop is still walking it.
    /// </summary>
    public static void DeleteAllDoll() {
        lock(DollList) {
            foreach(var d in DollList) {
                Destroy(d.gameObject);
            }
        }
    }

    /// <summary>
    /// Called from Awake before the base class runs, so a doll is listed from its first lifecycle
    /// call.
    /// </summary>
    public static void RegistDoll(DollObject doll) {
        lock(DollList) {
            sDollObjectList.Add(doll);
        }
    }

    /// <summary>
    /// Called from OnDestroy; removing a doll that is not listed leaves the list unchanged, since
    /// List.Remove then just returns false.
    /// </summary>
    public static void UnregistDoll(DollObject doll) {
        lock(DollList) {
            sDollObjectList.Remove(doll);
        }
    }

    /// <summary>
    /// 登録済みの型からドールを生成する
    /// </summary>
    /// <param name="key">派生ドールが持つキー</param>
    /// <returns></returns>
    public static GameObject Create(string key) {
        // An unknown key returns null without creating anything. A known key yields a new empty
        // GameObject carrying the registered component type; if that type derives from DollObject,
        // its Awake runs inside AddComponent and registers it.
        System.Type type = null;
        if(sTypeTable.TryGetValue(key, out type)) {
            var obj = new GameObject();
            obj.AddComponent(type);
            return obj;
        }
        return null;
    }

    // ---------------------------
    // メンバ定義
    // ---------------------------
    /// <summary>
    /// 描画方向
    /// 1:右
    /// -1:左
    /// </summary>
    public int Frip { get; set; } = 1;

    /// <summary>
    /// キャラクター名
    /// </summary>
    public string DollName {
        get {
            return _DollName;
        }
        // Renaming also renames this GameObject and, once Start has created them, the CharaPoint
        // and collision objects, so the scene hierarchy shows which doll they belong to. Before
        // Start both are null and only the doll's own object is renamed.
        protected set {
            _DollName = value;
            gameObject.name = DollName;
            if(MainCharaPoint) {
                MainCharaPoint.gameObject.name = "CharaController(" + DollName + ")";
            }
            if(MainCollision) {
                MainCollision.gameObject.name = "Collision(" + DollName + ")";
            }
        }
    }
    /// <summary>
    /// Also the folder name: loading and saving build every relative path as
    /// data/Doll/&lt;DollName&gt;/, so it must be set before images or motions are resolved.
    /// </summary>
    private string _DollName = "NoName";

    /// <summary>
    /// 描画順序
    /// </summary>
    public int CurrentDollOrder { get; protected set; } = 0;
    /// <summary>
    /// Base draw order taken from the pool slot in Start as (1 + DollIndex) * 1000.
    /// CurrentDollOrder starts equal to it, and Update moves it by 1000 either way while bound.
    /// </summary>
    private int DollOrder { get; set; } = 0;

    /// <summary>
    /// ドール数カウンタ
    /// </summary>
    private int DollIndex { get; set; } = -1;

    /// <summary>
    /// デバッグ描画フラグ
    /// </summary>
    public bool IsDebugDraw = false;

    public Color DebugDrawColor = Color.green;

    /// <summary>
    /// フレームスキップを次フレームに強制適用フラグ
    /// </summary>
    public bool IsReservedForceUpdateFrame { get; private set; } = false;

    /// <summary>
    /// 強制フレームスキップ
    /// -1の場合は遅くとも一定間隔ごとにスキップ
    /// 0の場合はスキップ無し
    /// 1の場合はフレームことにスキップ
    /// 2の場合は2フレーム後にスキップ
    /// 3の場合は以下略
    /// </summary>
    public int ForceSkipInterval { get; set; } = -1;

    /// <summary>
    /// Editモードフラグ
    /// </summary>
    public new bool IsEdit { get; set; }

    /// <summary>
    /// 再生中モーションのインデックス
    /// </summary>
    public int MotionIndex { get; private set; } = 0;

    /// <summary>
    /// 再生中キーフレームのインデックス
    /// </summary>
    public int KeyFrameIndex { get; private set; } = 0;

    /// <summary>
    /// 再生中モーションのステップ
    /// </summary>
    public float MotionStep { get; private set; } = 0.0f;

    /// <summary>
    /// 再生中モーションの名前
    /// </summary>
    public string CurrentMotionName { 
        // Indexes the motion list directly, so it throws when no motion is loaded;
        // changeOtherMotion(string) reads it for its comparison.
        get { 
            return mMotionList[MotionIndex].Name; 
        } }

    /// <summary>
    /// 再生中キーフレームのキーフレーム数
    /// </summary>
    public int CurrentKeyFrameLength { 
        // Key count of the motion now playing; like CurrentMotionName, it needs a loaded motion at
        // MotionIndex.
        get {
            return mMotionList[MotionIndex].getKeyLength();
        } }

    /// <summary>
    /// モーション数
    /// </summary>
    public int MotionNum {
        get {
            return mMotionList.Count;
        }
    }

    /// <summary>
    /// モーション切り替え中フラグ
    /// </summary>
    public bool IsChangingMotion { get { return mChangeMotionCounter > 0; } }

    /// <summary>
    /// スキップフレームフラグ
    /// </summary>
    public bool IsFrameSkip { get; private set; } = false;

    /// <summary>
    /// キーフレームフラグ
    /// </summary>
    public bool IsKeyFrame { get; private set; } = false; 

    /// <summary>
    /// モーション終了フラグ
    /// </summary>
    public bool IsEndMotion { get; private set; } = false;

    /// <summary>
    /// モーションイベント
    /// </summary>
    public List<string> CurrentMotionEvent { get; private set; } = null;

    /// <summary>
    /// モーションループフラグ
    /// </summary>
    public bool IsRepeat { get; set; } = true;

    /// <summary>
    /// 物理メイン衝突情報
    /// </summary>
    public CollisionRigidBody MainCollision { get; protected set; } = null;

    /// <summary>
    /// 物理メインキャラ情報
    /// </summary>
    public CharaPoint MainCharaPoint { get; protected set; } = null;

    /// <summary>
    /// キャラ原点オフセット
    /// </summary>
    public Vector3 CharaPointOffset { get; protected set; } = Vector3.zero;

    /// <summary>
    /// キャラ原点更新フラグ
    /// </summary>
    public bool IsFollowPhysPoint { get; set; } = true;

    /// <summary>
    /// 空中フラグ
    /// </summary>
    public bool IsAir {get { return MainCharaPoint.IsAir; }}

    /// <summary>
    /// アニメーション際駆動フラグ
    /// </summary>
    public bool IsAnimDriven { get; private set; } = false;

    /// <summary>
    /// バインドしている対象
    /// </summary>
    public DollObject BindTarget { get; private set; } = null;

    /// <summary>
    /// バインドフラグ
    /// </summary>
    public bool IsBind { get { return BindTarget != null; } }

    /// <summary>
    /// バインドタイプ
    /// </summary>
    private BindTypeId BindType { get; set; } = BindTypeId.None;

    /// <summary>
    /// バインドタイプ
    /// </summary>
    public enum BindTypeId {
        /// <summary>
        /// 無し
        /// </summary>
        None,
        /// <summary>
        /// くっつく
        /// </summary>
        Catch,
        /// <summary>
        /// 配下に置かれる
        /// </summary>
        Attach
    }

    /// <summary>
    /// バインドフリップ
    /// </summary>
    public enum BindFripId {
        /// <summary>
        /// 無し
        /// </summary>
        None,
        /// <summary>
        /// 反転
        /// </summary>
        Reverse,
        /// <summary>
        /// 同じ向き
        /// </summary>
        Same
    }
    
    /// <summary>
    /// バインドオーダー
    /// </summary>
    public enum BindOrderId {
        /// <summary>
        /// 下
        /// </summary>
        Below,
        /// <summary>
        /// 上
        /// </summary>
        Above,
        /// <summary>
        /// 同値
        /// </summary>
        Same
    }

    /// <summary>
    /// バインド引数
    /// </summary>
    public class BindArg {
        /// <summary>
        /// 紐 親
        /// </summary>
        public Parts BindParts { get; set; }

        /// <summary>
        /// 紐関連オフセット
        /// </summary>
        public Vector3 BindOffset { get; set; } = Vector3.zero;

        /// <summary>
        /// 紐関連フリップ
        /// </summary>
        public BindFripId BindFrip { get; set; } = BindFripId.Reverse;

        /// <summary>
        /// バインドタイプ
        /// </summary>
        public BindTypeId BindType { get; set; } = BindTypeId.Catch;

        /// <summary>
        /// 紐関連オーダー操作
        /// </summary>
        public BindOrderId BindOrder { get; set; } = BindOrderId.Above;
    }

    /// <summary>
    /// 基本情報の種類
    /// </summary>
    private enum BaseKind {
        /// <summary>
        /// Tag bytes read by loadBaseData_. Each tag is followed by its own payload, which is one
        /// byte holding the part count for this tag.
        /// </summary>
        cPartsNum = 0,
        cHPMax = 1,
        cMaskSprite = 2,
        cDrawInterplation = 3,
        cDollScale = 4,
        /// <summary>
        /// Ends the record loop before the size limit is reached.
        /// </summary>
        cEnd = 255,
    }

    /// <summary>
    /// パーツ情報の種類
    /// </summary>
    private enum PartKind {
        /// <summary>
        /// Tag bytes read by loadPartData_. Every record is the tag, then a one-byte part index,
        /// then the payload, which for cParent is a one-byte parent index.
        /// </summary>
        cParent = 0,
        cSprite = 1,
        cIsBaseDoll = 2,
        /// <summary>
        /// Payload is an unsigned four-byte value scaled by 1/10000, so a stored 5000 becomes 0.5.
        /// </summary>
        cParentOffsetRate = 3,
        cIsApplyParentScale = 4,
        cEnd = 255,
    }

    /// <summary>
    /// 紐 親
    /// </summary>
    public Parts BindPart { get; private set; } = null;

    /// <summary>
    /// 紐関連オフセット
    /// </summary>
    public Vector3 BindOffset { get; set; } = Vector3.zero;

    /// <summary>
    /// 紐関連フリップ
    /// </summary>
    private BindFripId BindFrip { get; set; } = BindFripId.Reverse;

    /// <summary>
    /// 紐関連オーダー操作
    /// </summary>
    public BindOrderId BindOrder { get; set; } = BindOrderId.Above;

    /// <summary>
    /// バインドリクエストフラグ
    /// </summary>
    public bool IsBindRequest {
        // Read under the lock that Update holds while it clears the flag, so a reader sees either
        // the pending state or the cleared one.
        get {
            lock(mBindRequestLock) {
                return _IsBindRequest;
            }
        }
    }
    /// <summary>
    /// Set by a binder in bindDoll and cleared at the end of this doll's Update, after queued
    /// requests move into BindParent. IsBinded counts it, so the doll behaves as bound from the
    /// moment a request arrives.
    /// </summary>
    public bool _IsBindRequest = false;
    /// <summary>
    /// Lock object taken by IsBindRequest, by bindDoll and by the request processing at the end of
    /// Update.
    /// </summary>
    private object mBindRequestLock = new object();

    /// <summary>
    /// Bindしている親
    /// </summary>
    public List<DollObject> BindParent { get; private set; } = new List<DollObject>();

    /// <summary>
    /// Bind情報操作リクエスト
    /// </summary>
    public List<KeyValuePair<DollObject, bool>> RequestOperateBindParent { get; private set; }
        = new List<KeyValuePair<DollObject, bool>>();

    /// <summary>
    /// バインドフラグ
    /// </summary>
    public bool IsBinded { get { return IsBindRequest || 0 < BindParent.Count; } }

    /// <summary>
    /// パーツ数
    /// </summary>
    public int getPartsNum() { return mPartsList.Count; }

    /// <summary>
    /// モーション切り替えリザーブ
    /// </summary>
    public bool IsReserveChangeMotion { get; private set; } = false;

    // モーション
    int mSkipCounter = 0;
    /// <summary>
    /// Number of Updates in one skip cycle, taken from the current keyframe's skip value. With 3,
    /// mSkipCounter runs 0, 1, 2, and only the counter-0 Update is a full one.
    /// </summary>
    int mSkipInterval = 1;
    /// <summary>
    /// Motion to switch to once mChangeMotionCounter runs out; -1 means no switch is pending.
    /// </summary>
    int mChangeMotIdx = -1;
    /// <summary>
    /// Key to start the pending switch at; -1 when nothing is pending.
    /// </summary>
    int mChangeKeyIdx = -1;
    /// <summary>
    /// Updates left before a pending switch takes effect. It keeps falling below zero afterwards,
    /// and only a value above zero counts as changing.
    /// </summary>
    int mChangeMotionCounter = 0;
    /// <summary>
    /// Added to MotionStep on each played Update. Keyframe gaps are divided by it, so 2.0 halves
    /// the Updates spent between keys.
    /// </summary>
    private float mMotionPlaySpeed = 1.0f;
    /// <summary>
    /// Template motion. It is passed to MotionData when loading and when adding keys or parts, and
    /// it is the source for applyTemplateDataToChildParts; null when none is loaded.
    /// </summary>
    private MotionData mTemplateData = null;
    List<MotionData> mMotionList = new List<MotionData>();
    /// <summary>
    /// Maps a motion name to its index in mMotionList. Loaders write it by indexer, so with
    /// duplicate names the later motion wins the lookup while both stay in the list.
    /// </summary>
    Dictionary<string, int> mMotionDictionary = new Dictionary<string, int>();
    /// <summary>
    /// Part index whose keyframed x offset drives horizontal movement; -1 while animation driving
    /// is off.
    /// </summary>
    int mAnimDrivenBaseIdx = -1;
    /// <summary>
    /// Name-to-part map. It stays null until a RawData PartsList Count creates it, so on dolls
    /// loaded from the legacy files tryGetPart and searchPartIndex report not found.
    /// </summary>
    Dictionary<string, Parts> mPartsDictionary = null;

    // パーツ・画像
    private List<Parts> mPartsList = new List<Parts>();
    /// <summary>
    /// Textures in load order. Parts hold entries by reference, and saveRawData recovers each
    /// part's sprite index by searching this list.
    /// </summary>
    private List<MultiTexture> mTextureList = new List<MultiTexture>();
    /// <summary>
    /// Runs parallel to mTextureList. True means the stored path is written back in full; false
    /// means saveRawData strips the doll folder prefix to keep the path relative.
    /// </summary>
    private List<bool> mAbsoluteTexture = new List<bool>();

    /// <summary>
    /// テンプレートデータ更新
    /// </summary>
    /// <param name="target_name"></param>
    public void updateTemplateData(string target_name) {
        // Cleared first, so a name that matches no motion leaves the doll with no template;
        // otherwise the first motion with that name becomes the template.
        mTemplateData = null;

        foreach(MotionData d in mMotionList) {
            if(d.Name == target_name) {
                mTemplateData = d;
                break;
            }
        }
    }

    /// <summary>
    /// モーションが存在するか
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool isExistMotion(string key) {
        return mMotionDictionary.ContainsKey(key);
    }

    /// <summary>
    /// モーションが有効か？
    /// </summary>
    /// <returns></returns>
    public bool isValidMotion(int mot_idx) {
        // Out-of-range indices return false instead of throwing; for an index in range, the
        // motion's own isValid decides.
        if(mot_idx < 0 || MotionNum <= mot_idx) { return false; }

        return mMotionList[mot_idx].isValid();
    }

    /// <summary>
    /// モーションインデックスの取得
    /// </summary>
    /// <param name="mot_name"></param>
    /// <returns></returns>
    public int getMotionIndex(string mot_name) {
        int mot_idx = -1;
        mMotionDictionary.TryGetValue(mot_name, out mot_idx);
        return mot_idx;
    }

    /// <summary>
    /// キーフレーム数
    /// </summary>
    /// <returns></returns>
    public int getKeyFrameLength(int mot_idx) {
        return mMotionList[mot_idx].getKeyLength();
    }

    /// <summary>
    /// 次フレームでのスキップを強制不適用にする
    /// </summary>
    public void reservedForceUpdateFrame() {
        // Consumed by the next Update, which makes that one frame a full update without resetting
        // the skip counter.
        IsReservedForceUpdateFrame = true;
    }

    /// <summary>
    /// アニメーション駆動の移動参照値
    /// </summary>
    private float mMoveReferenceValue = 0.0f;

    /// <summary>
    /// アニメーション駆動ON
    /// </summary>
    public void setAnimDriven(int base_idx) {
        // base_idx is the part whose keyframed x offsets moveProcess_ turns into horizontal speed;
        // it must be a valid part index while this flag is on.
        IsAnimDriven = true;
        mAnimDrivenBaseIdx = base_idx;
    }

    /// <summary>
    /// アニメーション駆動OFF
    /// </summary>
    public void resetAnimDriven() {
        IsAnimDriven = false;
        mAnimDrivenBaseIdx = -1;
    }

    /// <summary>
    /// パーツ座標参照
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public Vector2 getPartPos(int idx) {
        return mPartsList[idx].Position;
    }

    /// <summary>
    /// パーツ回転参照
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public float getPartAngle(int idx) {
        return mPartsList[idx].Angle;
    }

    /// <summary>
    /// パーツインデックス参照
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public int getPartIndex(int idx) {
        return mPartsList[idx].Index.Value;
    }

    /// <summary>
    /// 空のパーツを追加する
    /// </summary>
    /// <returns></returns>
    public Parts addParts() {
        // The new part is appended to mPartsList only. It is not added to mPartsDictionary,
        // mProcessList or any motion, so callers follow up with updatePartsProcessList,
        // updatePartsDictionary and addPartsToMotionData as needed.
        var obj = Instantiate(PrefabCache.load("MelbeFen/Prefabs/Parts"));

        var parts = obj.AddComponent<Parts>();
        parts.Root = gameObject.GetComponent<DollObject>();

        mPartsList.Add(parts);

        return parts;
    }

    /// <summary>
    /// 描画処理に必要なパーツの処理順リスト
    /// </summary>
    private List<Parts> mProcessList = new List<Parts>();

    /// <summary>
    /// RawDataを用いてキャラ情報をロード
    /// </summary>
    /// <param name="data">RawData</param>
    public void loadRawData(RawData data) {
        // Nodes are handled in file order, and later ones depend on earlier ones: CharaInfo sets
        // DollName, which relative paths use, and ImageList must come before PartInfo Sprite
        // indices. The template is cleared first, so a file without TemplateData does not inherit
        // one from an earlier load.
        mTemplateData = null;

        // データ読み込み
        foreach(RawData.Node n in data.getNode()) {
            switch(n.Name) {
                // 基本データ
                case "CharaInfo":
                    foreach(RawData.Node n2 in n.getChild()) {
                        switch(n2.Name) {
                            case "Name":
                                DollName = n2.getValue<string>();
                                break;
                        }
                    }
                    break;
                // 画像情報
                case "ImageList":
                    // Images are rebuilt from scratch. The Index child only filters out negative
                    // entries, so textures are stored in the order they appear, not at their
                    // Index.
                    mTextureList.Clear();
                    mAbsoluteTexture.Clear();
                    foreach(RawData.Node n2 in n.getChild()) {
                        switch(n2.Name) {
                            case "ImageInfo":
                                int index = -1;
                                string path = "";
                                int count = 0;
                                Vector2 center = Vector2.zero;
                                foreach(RawData.Node n3 in n2.getChild()) {
                                    switch(n3.Name) {
                                        case "Index":
                                            index = n3.getValue<int>();
                                            break;
                                        case "Path":
                                            path = n3.getValue<string>();
                                            break;
                                        case "Count":
                                            count = n3.getValue<int>();
                                            break;
                                        case "Center":
                                            center = n3.getValue<Vector2>();
                                            break;
                                    }
                                }

                                if(0 <= index) {
                                    // Relative paths go under the doll folder: with DollName Foo,
                                    // body.png becomes data/Doll/Foo/body.png and is flagged
                                    // false, so saving strips the prefix again. A path already
                                    // starting with data/ is kept and flagged true.
                                    if(!path.StartsWith("data/")) {
                                        // dataで始まらないなら、キャラフォルダを参照
                                        path = "data/Doll/" + DollName + "/" + path;
                                        // Collapses the doubled slash made when the stored path
                                        // starts with a slash: /body.png becomes
                                        // data/Doll/Foo//body.png and then data/Doll/Foo/body.png.
                                        path = path.Replace("//", "/");

                                        mAbsoluteTexture.Add(false);
                                    } else {
                                        // dataで始まるなら、絶対パス
                                        mAbsoluteTexture.Add(true);
                                    }

                                    var tex = new MultiTexture(path, count, center);
                                    // A texture that fails to load is logged but still added, so
                                    // the indices of later textures are unaffected.
                                    if(!tex.IsValid) {
                                        MelbeFen.Debug.Logger.AddLog("System", "Load Failed. " + path);
                                    }
                                    mTextureList.Add(tex);
                                }
                                break;
                        }
                    }
                    break;
                // パーツ
                case "PartsList":
                    foreach(RawData.Node n2 in n.getChild()) {
                        switch(n2.Name) {
                            case "Count":
                                // Count replaces the whole part set. Old part objects are
                                // destroyed at once with DestroyImmediate, partsNum fresh parts
                                // are created and a new map is made, so Count must come before the
                                // PartInfo nodes that index into mPartsList.
                                var partsNum = n2.getValue<int>();
                                foreach(var p in mPartsList) {
                                    DestroyImmediate(p.gameObject);
                                }
                                mPartsList.Clear();
                                for(int i = 0; i < partsNum; ++i) {
                                    addParts();
                                }
                                if(mPartsDictionary != null) {
                                    mPartsDictionary.Clear();
                                }
                                mPartsDictionary = new Dictionary<string, Parts>(partsNum);
                                break;

                            case "PartInfo":
                                Parts parts = null;
                                foreach(RawData.Node n3 in n2.getChild()) {
                                    switch(n3.Name) {
                                        case "Index":
                                            int index = n3.getValue<int>();
                                            // Index must come before the other children of a
                                            // PartInfo, since every case after it writes through
                                            // parts, which is null until Index is seen; an index
                                            // outside 0..Count-1 throws.
                                            parts = mPartsList[index];
                                            break;

                                        case "Name":
                                            parts.name = n3.getValue<string>();
                                            // Dictionary.Add throws on a name already present, so
                                            // part names within one file must be distinct.
                                            mPartsDictionary.Add(parts.name, parts);
                                            break;

                                        case "Sprite":
                                            int sprIndex = n3.getValue<int>();
                                            // -1 leaves the part without a texture; saveRawData
                                            // writes -1 for parts whose texture is not in the
                                            // list.
                                            if(sprIndex < 0) { break; }
                                            parts.Texture = mTextureList[sprIndex];
                                            break;

                                        case "ParentOffsetRate":
                                            parts.ParentOffsetRate = n3.getValue<float>();
                                            break;

                                        case "IsApplyParentScale":
                                            parts.IsApplyParentScale = n3.getValue<bool>();
                                            break;

                                        case "IsBaseDoll":
                                            parts.IsBaseDoll = n3.getValue<bool>();
                                            break;
                                    }
                                }
                                break;
                        }
                    }

                    // 親パーツの設定
                    foreach(RawData.Node n2 in n.getChild()) {
                        // This second pass sets parents only after every part has its name, so a
                        // PartInfo may name a parent that appears later in the file. The first
                        // part with a matching name is used, and an unknown name leaves Parent
                        // unset.
                        switch(n2.Name) {
                            case "PartInfo":
                                Parts parts = null;
                                foreach(RawData.Node n3 in n2.getChild()) {
                                    switch(n3.Name) {
                                        case "Index":
                                            int index = n3.getValue<int>();
                                            parts = mPartsList[index];
                                            break;

                                        case "Parent":
                                            string partName = n3.getValue<string>();
                                            foreach(var p in mPartsList) {
                                                if(p.name == partName) {
                                                    parts.Parent = p;
                                                    break;
                                                }
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                    break;

                // モーション
                case "MotionList":
                    // The motion list and name map are rebuilt. mTemplateData keeps whatever was
                    // set earlier in this load, which is null from the start of loadRawData.
                    mMotionList.Clear();
                    mMotionDictionary.Clear();

                    foreach(RawData.Node motFile in n.getChild()) {
                        switch(motFile.Name) {
                            // テンプレートはこのswitchの後で読み込む
                            case "TemplateData":
                                // break only leaves the switch, so control falls to the template
                                // loading code below, whereas Path and every other name continue
                                // to the next child before reaching it.
                                break;

                            case "Path":
                                try {
                                    // Motion paths are relative to the doll folder. saveRawData
                                    // writes them with a leading slash, so /Motion/walk.mot
                                    // becomes data/Doll/Foo//Motion/walk.mot and then
                                    // data/Doll/Foo/Motion/walk.mot after the replace.
                                    string path = "data/Doll/" + DollName + "/" + motFile.getValue<string>();
                                    path = path.Replace("//", "/");

                                    RawData motData = new RawData();
                                    motData.load(path);

                                    MotionData mot = new MotionData();
                                    // .tmot files are template motions and load without a
                                    // template. Other files use mTemplateData as it stands at that
                                    // point, so TemplateData must come before the Path entries
                                    // that depend on it.
                                    if(path.IndexOf(".tmot") >= 0) {
                                        mot.loadRawData(motData, this, null);
                                    } else {
                                        mot.loadRawData(motData, this, mTemplateData);
                                    }

                                    // The index is taken before Add, so it equals the new motion's
                                    // position in mMotionList.
                                    mMotionDictionary[mot.Name] = mMotionList.Count;

                                    mMotionList.Add(mot);
                                } catch(Exception ex) {
                                    // A motion that fails to load is logged and skipped, so every
                                    // later motion takes the next free index.
                                    MelbeFen.Debug.Logger.AddLog(DollName, "Failed Load" + ex);
                                }
                                continue;

                            default:
                                continue;
                        }

                        // エディタ上でテンプレート適用が無効ならテンプレートをロードしない
                        if(MelbeFen.Doll.Tool.DollEditor.instance && !MelbeFen.Doll.Tool.DollEditor.instance.IsApplyTemplate) { continue; }

                        // Reached only for TemplateData, and skipped when an editor exists with
                        // template application turned off. The template file loads with no
                        // template of its own and replaces mTemplateData for the Path entries
                        // listed after it.
                        var dataTemplatePath = "data/Doll/" + DollName + "/" + motFile.getValue<string>();
                        dataTemplatePath = dataTemplatePath.Replace("//", "/");

                        RawData tempData = new RawData();
                        tempData.load(dataTemplatePath);
                        MotionData tempMot = new MotionData();

                        tempMot.loadRawData(tempData, this, null);
                        mTemplateData = tempMot;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// キャラ情報セーブ
    /// </summary>
    public void saveRawData(string path) {
        // Writes the node layout loadRawData reads, in the order it needs: CharaInfo, ImageList,
        // PartsList, then MotionList. Template and motion files are written as separate files next
        // to path before path itself is saved.
        RawData data = new RawData();

        var charaInfo = new RawData.Node("CharaInfo");
        charaInfo.addChild("Name", DollName);
        data.addNode(charaInfo);

        var imgInfo = new RawData.Node("ImageList");
        int imgIndex = 0;
        foreach(MultiTexture tex in mTextureList) {
            var imgData = new RawData.Node("ImageInfo");
            imgData.addChild("Index", imgIndex);

            // Textures flagged relative lose the doll folder prefix, turning
            // data/Doll/Foo/body.png back into body.png; the others keep their full path.
            var texPath = tex.Path
                .Replace("//", "/");
            if(!mAbsoluteTexture[imgIndex]) {
                // 絶対参照を示すフラグが無いなら、そのままにキャラフォルダ参照
                texPath = texPath.Replace("data/Doll/" + DollName + "/", "");
            }
            imgData.addChild("Path", texPath);

            imgData.addChild("Count", tex.Count);
            imgData.addChild("Center", tex.Center);
            imgInfo.addChild(imgData);
            imgIndex++;
        }
        data.addNode(imgInfo);

        var partsList = new RawData.Node("PartsList");
        partsList.addChild("Count", mPartsList.Count);
        {
            int index = 0;
            foreach(Parts parts in mPartsList) {
                var partInfo = new RawData.Node("PartInfo");
                partInfo.addChild("Index", index);
                partInfo.addChild("Name", parts.name);

                // Found by reference equality over the whole list, so if the same texture object
                // appears twice the last position wins; -1 is written when the part's texture is
                // not listed.
                var sprIndex = -1;
                {
                    var sIndex = 0;
                    foreach(var t in mTextureList) {
                        if(t == parts.Texture) {
                            sprIndex = sIndex;
                        }
                        sIndex++;
                    }
                }
                partInfo.addChild("Sprite", sprIndex);

                // Parent, its offset rate and the parent-scale flag are written only for parts
                // that have a parent, so root parts load with those fields at their defaults.
                if(parts.Parent) {
                    partInfo.addChild("Parent", parts.Parent.name);
                    partInfo.addChild("ParentOffsetRate", parts.ParentOffsetRate);
                    partInfo.addChild("IsApplyParentScale", parts.IsApplyParentScale);
                }

                partInfo.addChild("IsBaseDoll", parts.IsBaseDoll);

                partsList.addChild(partInfo);
                index++;
            }
        }
        data.addNode(partsList);

        var motList = new RawData.Node("MotionList");
        {
            // Motion files go under a Motion folder beside the output file, which is created on
            // demand.
            var parentPath = Path.GetDirectoryName(path);
            {
                var motionPath = @"/Motion";
                if(!Directory.Exists(parentPath + motionPath)) {
                    Directory.CreateDirectory(parentPath + motionPath);
                }

                // The template is written first as /<name>.tmot and listed under TemplateData, so
                // on reload it is read before the Path entries.
                if(mTemplateData != null) {
                    var partPath = "/" + mTemplateData.Name + ".tmot";
                    mTemplateData.saveRawData(parentPath + partPath, this, null);

                    motList.addChild("TemplateData", partPath);
                }

                foreach(MotionData mot in mMotionList) {
                    var partPath = "";
                    // A motion sharing the template's name is only listed, pointing at the .tmot
                    // just written, and its file is not written again.
                    if(mTemplateData != null && mTemplateData.Name == mot.Name) {
                        partPath = "/" + mTemplateData.Name + ".tmot";
                    } else {
                        if(mot.Path != null) {
                            // Strips the doll folder so the stored path is relative:
                            // data/Doll/Foo/Motion/walk.mot becomes /Motion/walk.mot. Motions
                            // without a source path get /Motion/<name>.mot.
                            partPath = mot.Path.Replace("data/Doll/" + DollName, "");
                        } else {
                            partPath = motionPath + @"/" + mot.Name + ".mot";
                        }

                        // 不正パスが指定されていたら出力しない
                        if(partPath.IndexOf("..") < 0) {
                            // Runs only for paths without "..". Such paths are still added to the
                            // list below even though their file is not written.
                            mot.saveRawData(parentPath + partPath, this, mTemplateData);
                        }
                    }

                    motList.addChild("Path", partPath);
                }

                data.addNode(motList);

                // The index file is saved last, after every template and motion file.
                data.save(path);
            }
        }
    }

    /// <summary>
    /// data/Doll/<name>以下のファイルから読み込む
    /// </summary>
    /// <param name="doll_name"></param>
    public void loadDoll(string doll_name) {
        // The name is set first, because it is the folder every later path is built from and it
        // renames the scene objects.
        DollName = doll_name;

        // なにか RawData がある場合はそっちから読み込む
        if(System.IO.File.Exists("data/Doll/" + DollName + "/chara.dat")) {
            // A chara.dat in the doll folder takes precedence over the separate legacy files.
            RawData data = new RawData();
            data.load("data/Doll/" + DollName + "/chara.dat");

            loadRawData(data);

            initDoll();
        } else {
            // 画像情報を読み込み
            mTemplateData = null;
            // The legacy order matters. image.dat fills mTextureList before chrpart.dat indexes
            // it, chrbase.dat creates the parts chrpart.dat addresses, and the template is read
            // before the motions loaded against it.
            loadImages_("data/Doll/" + DollName + "/image.dat");
            // 基本データを読み込み
            loadBaseData_("data/Doll/" + DollName + "/chrbase.dat");
            // パーツデータを読み込み
            loadPartData_("data/Doll/" + DollName + "/chrpart.dat");
            // モーションテンプレートデータを読み込み
            loadTemplateData_("data/Doll/" + DollName + "/template");
            // モーションデータを読み込み
            loadMotionData_("data/Doll/" + DollName + "/motion.dat", mTemplateData);

            // Runs the same three passes as initDoll, without resetting the playback position.
            setupProcessList_();
            foreach(Parts parts in mProcessList) {
                parts.updateStatus(true);
            }
            foreach(Parts parts in mProcessList) {
                parts.postUpdateStatus();
            }
            foreach(Parts parts in mProcessList) {
                parts.updatePosition();
            }
        }

        // All parts go to the Character layer, the same layer the doll's own object is fixed to in Start.
        foreach(Parts parts in mProcessList) {
            parts.gameObject.layer = (int)Layer.LayerId.Character;
        }
    }

    /// <summary>
    /// ドールを初期状態にしてステータスをすぐに更新する
    /// </summary>
    public void initDoll() {
        // Puts playback at motion 0, key 0, step 0 without writing that key's values into the
        // parts; the next key reached in motionChangeProcess_ writes them.
        MotionStep = 0.0f;
        MotionIndex = 0;
        KeyFrameIndex = 0;

        // The process list is rebuilt first so that new parent links are honored. Each pass covers
        // all parts before the next starts, so postUpdateStatus and updatePosition see every
        // part's updated status.
        setupProcessList_();
        foreach(Parts parts in mProcessList) {
            parts.updateStatus(true);
        }
        foreach(Parts parts in mProcessList) {
            parts.postUpdateStatus();
        }
        foreach(Parts parts in mProcessList) {
            parts.updatePosition();
        }
    }

    /// <summary>
    /// 指定モーションへ移行
    /// </summary>
    /// <param name="mot"></param>
    /// <param name="key"></param>
    /// <param name="step"></param>
    public void changeMotion(string mot_name, int key = 0, float step = 0.0f, bool is_force = false) {
        // An unknown name only logs, and no reservation is made.
        int mot = -1;
        if(mMotionDictionary.TryGetValue(mot_name, out mot)) {
            changeMotion(mot, key, step, is_force);
        } else {
            Debug.Logger.AddLog(DollName, "モーション[" + mot_name + "]が見つかりません");
        }
    }
    public void changeMotion(int mot, int key, float step = 0.0f, bool is_force = false) {
        // Only one request is kept until Update consumes it. While a reservation is pending, later
        // calls are ignored unless is_force, which overwrites it. Update applies the reservation
        // through changeMotionImpl_.
        if(!IsReserveChangeMotion || is_force) {
            IsReserveChangeMotion = true;
            mReserveMotionIdx = mot;
            mReserveKeyfrmIdx = key;
            mReserveStep = step;
        }
    }

    /// <summary>
    /// 自分自身の立ち絵じゃない場合だけ、指定モーションへ移行
    /// </summary>
    /// <param name="mot_idx"></param>
    /// <param name="key"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public bool changeOtherMotion(int mot_idx, int key, float step, bool is_force = false) {
        // Returns true whenever the motion differs and no switch is counting down, even if
        // changeMotion ignores the call because another reservation is pending.
        if(MotionIndex != mot_idx && !IsChangingMotion) {
            changeMotion(mot_idx, key, step, is_force);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 自分自身の立ち絵じゃない場合だけ、指定モーションへ移行
    /// </summary>
    /// <param name="mot_name"></param>
    /// <param name="key"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public bool changeOtherMotion(string mot_name, int key = 0, float step = 0.0f, bool is_force = false) {
        // Compares by name and returns true even when changeMotion(string) finds no such motion
        // and only logs.
        if(CurrentMotionName != mot_name && !IsChangingMotion) {
            changeMotion(mot_name, key, step, is_force);
            return true;
        }
        return false;
    }

    /// <summary>
    /// ドールを紐付け
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public bool bindDoll(DollObject obj, BindArg arg = null) {
        // A binder holds at most one target: when BindTarget is already set, the call returns
        // false and nothing changes.
        if(obj == null) { return false; }

        if(BindTarget == null) {
            BindTarget = obj;

            // The target's BindParent is not changed here. The target receives a queued add and
            // the request flag, and applies the add at the end of its own Update; in between,
            // IsBinded already reports it as bound.
            lock(mBindRequestLock) {
                obj._IsBindRequest = true;
                // 紐付けリストへ自身を登録
                obj.RequestOperateBindParent.Add(
                    new KeyValuePair<DollObject, bool>(this, true));
            }

            // Settings are reset to defaults first, so values from an earlier bind do not carry
            // over when arg is null: root position, no offset, reversed facing, Catch, above.
            BindPart = null;
            BindOffset = Vector3.zero;
            BindFrip = BindFripId.Reverse;
            BindType = BindTypeId.Catch;
            BindOrder = BindOrderId.Above;

            if(arg != null) {
                BindPart = arg.BindParts;
                BindType = arg.BindType;
                BindOffset = arg.BindOffset;
                BindFrip = arg.BindFrip;
                BindOrder = arg.BindOrder;
            }

            Debug.Logger.AddLog(DollName, "Bind Success: Type: " + BindType.ToString() + " Part:" + (BindPart ? BindPart.name : "(Root)"));

            return true;
        }
        return false;
    }

    /// <summary>
    /// ドールの紐付けを解除
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public bool unbindDoll(DollObject obj) {
        // obj is only the doll whose queue receives the removal; it is not compared with
        // BindTarget. OnDestroy passes BindTarget.
        if(obj == null) { return false; }

        if(BindTarget != null) {
            Debug.Logger.AddLog(DollName, "Unbind Success: Part:" + (BindPart ? BindPart.name : "(Root)"));

            // Offset, facing and order settings are kept; bindDoll resets them on the next bind.
            BindTarget = null;
            BindPart = null;
            BindType = BindTypeId.None;
            // 紐付けリストから解除
            obj.RequestOperateBindParent.Add(
                    new KeyValuePair<DollObject, bool>(this, false));
            return true;
        }
        return false;
    }

    /// <summary>
    /// 現在再生中のモーションデータを参照する
    /// </summary>
    public MotionData getMotionData() {
        return mMotionList[MotionIndex];
    }

    /// <summary>
    /// 指定インデックスのモーションデータを参照する
    /// </summary>
    /// <param name="mot_idx"></param>
    /// <returns></returns>
    public MotionData getMotionData(int mot_idx) {
        return mMotionList[mot_idx];
    }

    /// <summary>
    /// テンプレートデータを参照する
    /// </summary>
    /// <returns></returns>
    public MotionData getTemplateData() {
        return mTemplateData;
    }

    /// <summary>
    /// 現在の各モーションに空のパーツを追加する
    /// </summary>
    public void addPartsToMotionData() {
        // Calls addParts once on every motion, passing the template; addMotion does the same once
        // per doll part for its new motion.
        foreach(var data in mMotionList) {
            data.addParts(mTemplateData);
        }
    }

    /// <summary>
    /// 現在の各モーションに空のキーフレームを追加する
    /// </summary>
    public void addKeyFrame() {
        // Adds a key to the playing motion only, not to every motion.
        getMotionData().addKeyFrame(true, mTemplateData);
    }

    /// <summary>
    /// 指定したパーツの子パーツ全てのキーフレームをコピーする
    /// </summary>
    /// <param name="template_idx"></param>
    /// <param name="part_idx"></param>
    public void applyTemplateDataToChildParts(int mot, int key, int template_idx, int part_idx) {
        // Copies every channel of one template key onto one key of motion mot, for part_idx and
        // all its descendants; a missing template or an out-of-range template key only logs.
        if(mTemplateData == null) {
            LogWindow.AddLog("DollObject", "テンプレートが設定されていません。");
            return;
        }

        if(template_idx < 0
            || mTemplateData.getKeyLength() <= template_idx) {
            LogWindow.AddLog("DollObject", "テンプレートインデックスが範囲外です。");
            return;
        }

        List<int> partIndices = new List<int>();
        Parts mainParts = getPart(part_idx);

        // 指定パーツを起点に子を獲得
        for(int partIdx = 0; partIdx < getPartsNum(); partIdx++) {
            // Each part's parent chain is walked up to the root, and the part is collected if the
            // chain passes mainParts, which includes mainParts itself. With A the root, B under A
            // and C under B, choosing B collects B and C but not A.
            Parts parts = getPart(partIdx);
            while(parts != null) {
                if(parts == mainParts) {
                    partIndices.Add(partIdx);
                    break;
                }
                parts = parts.Parent;
            }
        }

        // 指定テンプレートのキーをコピー
        var motion = mMotionList[mot];
        // Template rows are matched to motion rows by part index, so the template must share this
        // doll's part numbering.
        foreach(var idx in partIndices) {
            motion.setAngle(mTemplateData.getAngle(idx, template_idx), idx, key);
            motion.setOffset(mTemplateData.getOffset(idx, template_idx), idx, key);
            motion.setIndex(mTemplateData.getIndex(idx, template_idx), idx, key);
            motion.setTemplateIndex(mTemplateData.getTemplateIndex(idx, template_idx), idx, key);
            motion.setOrder(mTemplateData.getOrder(idx, template_idx), idx, key);
            motion.setScaleLT(mTemplateData.getScaleLT(idx, template_idx), idx, key);
            motion.setScaleRT(mTemplateData.getScaleRT(idx, template_idx), idx, key);
            motion.setScaleLB(mTemplateData.getScaleLB(idx, template_idx), idx, key);
            motion.setScaleRB(mTemplateData.getScaleRB(idx, template_idx), idx, key);
            motion.setIsRagDoll(mTemplateData.isRagDoll(idx, template_idx), idx, key);
            motion.setRagDollGravDir(mTemplateData.getRagDollGravDir(idx, template_idx), idx, key);
            motion.setFrip(mTemplateData.getFrip(idx, template_idx), idx, key);
        }
    }

    /// <summary>
    /// 画像を探す
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public MultiTexture searchTexture(string path) {
        // dataで始まらないなら、キャラフォルダを参照
        if(!path.StartsWith("data/")) {
            // Resolves a relative path the same way loading does, then matches by exact string
            // against the stored paths, so only paths built the same way match; returns null when
            // none does.
            path = "data/Doll/" + DollName + "/" + path;
            path = path.Replace("//", "/");
        }

        foreach(MultiTexture tex in mTextureList) {
            if(path == tex.Path) {
                return tex;
            }
        }
        return null;
    }

    /// <summary>
    /// 完全に手動で新しいパーツを追加したら呼び出す必要がある
    /// </summary>
    public void updatePartsProcessList() {
        // Needed after addParts or any Parent change, because Update walks mProcessList, not
        // mPartsList.
        setupProcessList_();
    }

    /// <summary>
    /// 新規登録したパーツ名とパーツのペア情報を取っておく
    /// </summary>
    public void updatePartsDictionary() {
        // Does nothing before a RawData load has created the map. Otherwise the map is rebuilt
        // with the indexer, so duplicate part names keep the last part.
        if(mPartsDictionary == null) { return; }

        mPartsDictionary.Clear();

        foreach(var parts in mPartsList) {
            mPartsDictionary[parts.name] = parts;
        }
    }

    /// <summary>
    /// モーション追加
    /// </summary>
    public void addMotion() {
        // The motion gets two keys, passing false and then true to addKeyFrame, and addParts is
        // called once per doll part.
        var anime = new MotionData();

        mMotionList.Add(anime);

        // Named by its index: with three motions already present, the new one is New_Motion_3.
        anime.Name = "New_Motion_" + (mMotionList.Count - 1);

        anime.addKeyFrame(false, mTemplateData);
        anime.addKeyFrame(true, mTemplateData);

        foreach(var parts in mPartsList) {
            anime.addParts(mTemplateData);
        }

        // Rebuilt from the list rather than just added to, so every name maps to its current
        // index.
        mMotionDictionary.Clear();
        int i = 0;
        foreach(MotionData mot in mMotionList) {
            mMotionDictionary[mot.Name] = i;
            i++;
        }
    }

    /// <summary>
    /// 指定番号のパーツ情報参照
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public Parts getPart(int idx) {
        return mPartsList[idx];
    }
    /// <summary>
    /// Returns the live list, not a copy, so callers that change it also need to refresh the
    /// process list and map.
    /// </summary>
    public List<Parts> PartsList {
        get {
            return mPartsList;
        }
    }

    /// <summary>
    /// 指定名のパーツ情報参照
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Parts getPart(string name) {
        // Throws KeyNotFoundException for an unknown name; tryGetPart returns null instead.
        return mPartsDictionary[name];
    }

    /// <summary>
    /// 指定名のパーツ情報参照（見つからなければnull）
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Parts tryGetPart(string name) {
        if(mPartsDictionary == null) { return null; }

        Parts p = null;
        if(mPartsDictionary.TryGetValue(name, out p)) {
            return p;
        }
        return null;
    }

    /// <summary>
    /// 指定名のパーツインデックス検索
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public int searchPartIndex(string name) {
        // Returns the part's position in mPartsList, which is the index motions use; -1 when no
        // map exists or the name is unknown.
        if(mPartsDictionary == null) { return -1; }

        Parts p = null;
        if(mPartsDictionary.TryGetValue(name, out p)) {
            return mPartsList.IndexOf(p);
        }

        return -1;
    }

    /// <summary>
    /// 指定パーツのオフセットを設定
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="offset"></param>
    public void addOffsetPart(int idx, Vector2 offset) {
        // Assigns rather than accumulates, so each call replaces the previous offset on that
        // channel. The angle and scale setters below work the same way.
        mPartsList[idx].Offset.ValueOffset = offset;
    }

    /// <summary>
    /// 指定パーツの回転を設定
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="angle"></param>
    public void addAnglePart(int idx, float angle) {
        mPartsList[idx].DrawAngle.ValueOffset = angle;
    }
    
    /// <summary>
    /// 指定パーツのスケールを設定
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="scale"></param>
    public void addScaleLTPart(int idx, Vector2 scale) {
        mPartsList[idx].ScaleLT.ValueOffset = scale;
    }
    
    /// <summary>
    /// 指定パーツのスケールを設定
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="scale"></param>
    public void addScaleRTPart(int idx, Vector2 scale) {
        mPartsList[idx].ScaleRT.ValueOffset = scale;
    }
    
    /// <summary>
    /// 指定パーツのスケールを設定
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="scale"></param>
    public void addScaleLBPart(int idx, Vector2 scale) {
        mPartsList[idx].ScaleLB.ValueOffset = scale;
    }
    
    /// <summary>
    /// 指定パーツのスケールを設定
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="scale"></param>
    public void addScaleRBPart(int idx, Vector2 scale) {
        mPartsList[idx].ScaleRB.ValueOffset = scale;
    }

    /// <summary>
    /// 指定パーツの画像インデックスを置き換える
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="index"></param>
    public void setIndexPart(int idx, int index) {
        // Writes through ValueForce, whereas the setters above write ValueOffset.
        mPartsList[idx].Index.ValueForce = index;
    }

    // ---------------------------
    // 各メソッド
    // ---------------------------
    /// <summary>
    /// 開始処理
    /// </summary>
    protected override void Start() {
        // base.Start runs first. The physics point and its collider are then created as separate
        // scene objects, not children of the doll, and moveProcess_ places the doll from the
        // CharaPoint while IsFollowPhysPoint is set.
        base.Start();

        // 物理系（PhysManagerは法ったうえでMainだけ個別更新する）
        // キャラクター
        GameObject charaObj = new GameObject("CharaController");
        charaObj.transform.position = transform.position;
        // The CharaPoint starts at the doll's position; moveProcess_ later puts the doll at the
        // CharaPoint position plus CharaPointOffset.
        MainCharaPoint = charaObj.AddComponent<CharaPoint>();

        // 衝突判定
        GameObject colObj = new GameObject("CollisionRigidBody");
        // The collider is a child of the CharaPoint, so it moves with it and is destroyed with it
        // in OnDestroy.
        colObj.transform.parent = MainCharaPoint.gameObject.transform;
        MainCollision = colObj.AddComponent<CollisionRigidBody>();
        MainCollision.Parent = this.gameObject;
        MainCollision.Shape = ShapeId.Circle;
        MainCollision.Size = new Vector2(64.0f, 0.0f);
        MainCollision.Offset = new Vector2(0.0f, 64.0f);
        // Trigger系のコールバック
        MainCollision.TriggerEnterCallback = col => TriggerEnterCallback(col);
        // These lambdas, like the enter one above, call the virtual methods below, so derived
        // dolls override those methods instead of touching the collider.
        MainCollision.TriggerStayCallback = col => TriggerStayCallback(col);
        MainCollision.TriggerExitCallback = col => TriggerExitCallback(col);

        // レイヤー固定
        gameObject.layer = (int)Layer.LayerId.Character;

        DollOrder = 0;
        // Takes the lowest free slot, or appends one when all are used. With [true, false, true]
        // the doll gets slot 1; with [true, true] the loop ends with freeIndex 2, an entry is
        // added and slot 2 is used. OnDestroy frees the slot so later dolls reuse it.
        lock(DollExistPool) {
            var hasFreeSlot = false;
            var freeIndex = 0;
            foreach(var isUsed in DollExistPool) {
                if(!isUsed) {
                    hasFreeSlot = true;
                    break;
                }
                freeIndex++;
            }
            if(!hasFreeSlot) {
                DollExistPool.Add(true);
            }
            DollIndex = freeIndex;

            // Marks the slot in both cases; an appended slot is already true.
            DollExistPool[DollIndex] = true;
        }

        // 基本オーダー値を配置順のオーダーから決定する
        DollOrder = (1 + DollIndex) * 1000;
        // Slot 0 gives order 1000 and slot 1 gives 2000. moveProcess_ turns the order into z as
        // order * 0.0001, so 2000 becomes z 0.2.
        CurrentDollOrder = DollOrder;

        // Counted here rather than in Awake, so DollNum covers dolls that have run Start.
        System.Threading.Interlocked.Increment(ref _DollNum);

    }

    /// <summary>
    /// トリガー判定コールバック仮想関数
    /// </summary>
    /// <param name="col"></param>
    /// <returns></returns>
    protected virtual CollisionRigidBody.CallbackResult TriggerEnterCallback(Collider2D col) {
        // Returns Through for every collider; derived dolls override these three methods to
        // respond to triggers.
        return CollisionRigidBody.CallbackResult.Through;
    }

    /// <summary>
    /// トリガー判定コールバック仮想関数
    /// </summary>
    /// <param name="col"></param>
    /// <returns></returns>
    protected virtual CollisionRigidBody.CallbackResult TriggerStayCallback(Collider2D col) {
        return CollisionRigidBody.CallbackResult.Through;
    }

    /// <summary>
    /// トリガー判定コールバック仮想関数
    /// </summary>
    /// <param name="col"></param>
    /// <returns></returns>
    protected virtual CollisionRigidBody.CallbackResult TriggerExitCallback(Collider2D col) {
        return CollisionRigidBody.CallbackResult.Through;
    }

    /// <summary>
    /// 初期処理
    /// </summary>
    protected override void Awake() {
        // Registration comes before base.Awake, so the doll is already listed while the base class
        // initializes.
        RegistDoll(this);
        base.Awake();
    }

    protected virtual void OnDestroy() {
        // Undoes Awake and Start: the doll is unlisted, any bind is released, the count is
        // decremented and the pool slot is freed for reuse. Parts and the CharaPoint, with its
        // collider child, are separate objects and are destroyed here explicitly.
        UnregistDoll(this);

        if(IsBind) {
            unbindDoll(BindTarget);
        }

        System.Threading.Interlocked.Decrement(ref _DollNum);
        lock(DollExistPool) {
            DollExistPool[DollIndex] = false;
        }

        foreach(var parts in mPartsList) {
            Destroy(parts.gameObject);
        }
        Destroy(MainCharaPoint.gameObject);
    }

    /// <summary>
    /// Set at the start of Update and cleared in LateUpdate, so a doll updated early through
    /// another doll's bind handling does not run again when Unity calls its own Update. It also
    /// stops two bound dolls from calling each other's Update without end.
    /// </summary>
    protected bool mIsAlreadyUpdate = false;

    /// <summary>
    /// 更新処理
    /// </summary>
    protected override void Update() {
        if(mIsAlreadyUpdate) {
            return;
        }
        mIsAlreadyUpdate = true;

        var hasBind = false;

        // An Attach binder updates its target first, so the target's state for this frame is
        // settled before this doll copies it. Below puts this doll 1000 under the target's base
        // order and Above puts it 1000 over.
        if(IsBind && BindType == BindTypeId.Attach) {
            hasBind = true;
            BindTarget.Update();

            // フラグ無ければドール側セット(順番に注意)
            switch(BindOrder) {
                case BindOrderId.Below:
                    CurrentDollOrder = BindTarget.DollOrder - 1000;
                    break;

                case BindOrderId.Above:
                    CurrentDollOrder = BindTarget.DollOrder + 1000;
                    break;

                case BindOrderId.Same:
                    CurrentDollOrder = BindTarget.DollOrder;
                    break;
            }
        }
        if(IsBinded) {
            // For Catch the roles flip: the bound doll updates each Catch binder first and orders
            // itself against it, with Above meaning the binder is on top. A binder with order 2000
            // and Above puts this doll at 1000, and with several binders the last one in the list
            // sets the order.
            foreach(var b in BindParent) {
                if(b.BindType == BindTypeId.Catch) {
                    hasBind = true;
                    b.Update();

                    // フラグ無ければドール側セット(順番に注意)
                    switch(b.BindOrder) {
                        case BindOrderId.Below:
                            CurrentDollOrder = b.DollOrder + 1000;
                            break;

                        case BindOrderId.Above:
                            CurrentDollOrder = b.DollOrder - 1000;
                            break;

                        case BindOrderId.Same:
                            CurrentDollOrder = b.DollOrder;
                            break;
                    }
                }
            }
        }
        // With no bind in play, the order returns to the doll's base slot order.
        if(!hasBind) {
            CurrentDollOrder = DollOrder;
        }

        base.Update();

        // 描画前にパーツ基本情報を更新する
        foreach(Parts parts in mProcessList) {
            // Part base values are refreshed before the queued switch below reads the parts'
            // current values.
            parts.updateParts();
        }

        if(IsReserveChangeMotion) {
            // The reservation is consumed once and then cleared to -1, -1, 0, so the next
            // changeMotion call is accepted.
            changeMotionImpl_(mReserveMotionIdx, mReserveKeyfrmIdx, mReserveStep);
            IsReserveChangeMotion = false;
            mReserveMotionIdx = -1;
            mReserveKeyfrmIdx = -1;
            mReserveStep = 0.0f;
        }

        // 動作フレームを決定する
        IsFrameSkip = 0 != mSkipCounter;
        // A reserved forced update overrides this one skip decision and is then cleared; the
        // counter below still advances as usual.
        if(IsReservedForceUpdateFrame) {
            IsFrameSkip = false;
            IsReservedForceUpdateFrame = false;
        }

        // スキップカウンタを回す
        if(++mSkipCounter >= mSkipInterval) {
            // The counter cycles through 0..mSkipInterval-1, and the skip decision above is made
            // before it advances. With interval 3 the skip flags run false, true, true, false and
            // so on; an interval of 1 or less never skips.
            mSkipCounter = 0;
        }

        // 動作処理を行う
        moveProcess_();

        // Attach placement runs after moveProcess_, so it overrides the position set from the
        // CharaPoint. The doll goes to the target's bound part or root, and BindOffset is not
        // added here, unlike in the Catch case below. A facing of None leaves Frip as it is.
        if(IsBind) {
            Vector3 pos = Vector3.zero;

            if(BindType == BindTypeId.Attach) {
                if(BindPart != null) {
                    pos = BindPart.Position;
                } else {
                    pos = BindTarget.transform.position;
                }

                // フリップ反転処理
                switch(BindFrip) {
                    case BindFripId.Reverse:
                        Frip = -1 * BindTarget.Frip;
                        break;

                    case BindFripId.Same:
                        Frip = BindTarget.Frip;
                        break;
                }

                // Only x and y come from the target; z stays this doll's own value, which
                // moveProcess_ derived from its draw order.
                pos.z = transform.position.z;
                transform.position = pos;

                pos.z = MainCharaPoint.Position.z;
                // The CharaPoint is kept CharaPointOffset away, the reverse of moveProcess_, which
                // adds the offset back.
                MainCharaPoint.setPos(pos - CharaPointOffset);
                MainCharaPoint.IsForceStopEntry = true;
            }
        }

        // 条件に合致した紐付けドールを上書きする
        if(IsBinded) {
            // Each Catch binder contributes its bound part or root position plus its BindOffset,
            // and the sum is divided by the count, so binders at x 100 and x 200 with no offsets
            // put this doll at x 150. Facing comes from the last binder whose BindFrip is not
            // None.
            Vector3 pos = Vector3.zero;
            int counter = 0;

            foreach(var parent in BindParent) {
                if(parent.BindType == BindTypeId.Catch) {
                    counter++;

                    if(parent.BindPart != null) {
                        pos += parent.BindPart.Position;
                    } else {
                        pos += parent.transform.position;
                        // In edit mode moveProcess_ does not turn animation into movement, so the
                        // x gap between an animation-driven binder's base part and its root is
                        // added here to follow the animated part.
                        if(IsEdit && parent.IsAnimDriven) {
                            Vector3 moveOffset = Vector3.zero;
                            {
                                moveOffset = parent.getPart(parent.mAnimDrivenBaseIdx).Position - parent.transform.position;
                                pos += new Vector3(moveOffset.x, 0, 0);
                            }
                        }
                    }
                    pos += parent.BindOffset;

                    // フリップ反転処理
                    switch(parent.BindFrip) {
                        // なし
                        case BindFripId.None:
                            break;

                        case BindFripId.Reverse:
                            Frip = -1 * parent.Frip;
                            break;

                        case BindFripId.Same:
                            Frip = parent.Frip;
                            break;
                    }
                }
            }

            // Without any Catch binder, for example when only Attach binders are present, the
            // position is left as it is.
            if(0 < counter) {
                pos /= counter;

                pos.z = transform.position.z;
                transform.position = pos;

                pos.z = MainCharaPoint.Position.z;
                MainCharaPoint.setPos(pos - CharaPointOffset);
                MainCharaPoint.IsForceStopEntry = true;
            }
        }

        // 表示など更新処理
        foreach(Parts parts in mProcessList) {
            // 表示
            parts.updateStatus(!IsFrameSkip);
        }
        // As in the pass above, which passed false on skipped frames, the post pass and the
        // position pass each run over every part in parent-first order before the next pass
        // begins.
        foreach(Parts parts in mProcessList) {
            // 表示
            parts.postUpdateStatus();
        }
        foreach(Parts parts in mProcessList) {
            parts.updatePosition();
        }

        // モーション切り替え処理
        motionChangeProcess_();

        // 紐付け要求処理
        lock(mBindRequestLock) {
            // Queued adds and removals from binders are applied in order at the very end, so
            // BindParent stays fixed while this Update iterates over it. Clearing the flag ends
            // the window in which IsBinded was true only because of a pending request.
            foreach(var request in RequestOperateBindParent) {
                if(request.Value) {
                    BindParent.Add(request.Key);
                } else {
                    BindParent.Remove(request.Key);
                }
            }
            RequestOperateBindParent.Clear();

            _IsBindRequest = false;
        }
    }

    protected override void LateUpdate() {
        base.LateUpdate();
        // Clears the once-per-frame guard after every Update of the frame has run.
        mIsAlreadyUpdate = false;
    }

    /// <summary>
    /// イベントの更新処理
    /// </summary>
	protected void updateEvent() {
        // Reports no events while a motion switch is counting down or when the motion has none.
        if(IsChangingMotion) {
            CurrentMotionEvent = null;
            return;
        }
        MotionData mot = mMotionList[MotionIndex];
        if(mot.EventList.Count == 0) {
            CurrentMotionEvent = null;
            return;
        }

        List<string> labelList = new List<string>();
        foreach(EventData data in mot.EventList) {
            // Exact float equality, so an event at step 5 fires only when MotionStep is exactly 5.
            // The loop stops at the first later event, so EventList must be sorted by Step.
            if(data.Step == MotionStep) {
                labelList.Add(data.Label);
            }
            if(MotionStep < data.Step) {
                break;
            }
        }
        if(0 < labelList.Count) {
            // Several events at the same step are all returned, in a fresh list built on each
            // call.
            CurrentMotionEvent = labelList;
        } else {
            CurrentMotionEvent = null;
        }
	}

    /// <summary>
    /// image.datの読み込み
    /// </summary>
    /// <param name="path"></param>
    private void loadImages_(string path) {
        // Each line is count,centerX,centerY,relativePath: 4,32,64,body.png gives count 4 and
        // center (32, 64) under the doll folder. Entries are flagged absolute, so saving writes
        // the full path.
        FileInfo file
            = new FileInfo(path);

        try {
            using(
                StreamReader sr = new StreamReader(file.OpenRead(), Encoding.UTF8)
            ) {
                while(!sr.EndOfStream) {
                    var str = sr.ReadLine();
                    var list = str.Split(',');
                    var count = int.Parse(list[0]);
                    var center = new Vector2(float.Parse(list[1]), float.Parse(list[2]));
                    var texturePath = "data/Doll/" + DollName + "/" + list[3];
                    var texture = new MultiTexture(texturePath, count, center);
                    mTextureList.Add(texture);
                    mAbsoluteTexture.Add(true);
                }
            }
        } catch(Exception e) {
            // Any failure, such as a missing file or a malformed line, is logged and ends reading;
            // the textures read so far are kept.
            Debug.Logger.AddLog("Doll", e);
            UnityEngine.Debug.Log(e);
        }
    }

    /// <summary>
    /// 基本情報読み込み
    /// </summary>
    /// <param name="path"></param>
    private void loadBaseData_(string path) {
        // Layout is a two-byte size that is read and ignored, then tagged records until cEnd. The
        // ByteSize iteration limit only bounds the loop, since each record consumes at least its
        // tag byte.
        BinaryData data = new BinaryData(path);

        data.readUnSigned2byte();   // Size

        var bufferSize = data.ByteSize;
        for(var i = 0; i < bufferSize; ++i) {
            // A tag outside BaseKind matches no case, so no payload is read and the next byte is
            // taken as the next tag.
            BaseKind kind = (BaseKind)data.readUnSigned1byte();
            if(kind == BaseKind.cEnd) {
                break;
            }

            switch(kind) {
                // パーツ数
                case BaseKind.cPartsNum:
                    // Names are generated as Part_0, Part_1 and so on, because this loader reads
                    // no part names.
                    int partsNum = data.readUnSigned1byte();
                    for(int j = 0; j < partsNum; j++) {
                        addParts().name = "Part_" + j;
                    }
                    break;

                // HP最大値
                case BaseKind.cHPMax:
                    // HP, mask, interpolation and scale records are read only to step past their
                    // payload bytes.
                    data.readUnSigned2byte();
                    break;

                // マスクスプライト
                case BaseKind.cMaskSprite:
                    data.readUnSigned1byte();
                    break;

                // 描画補間
                case BaseKind.cDrawInterplation:
                    data.readUnSigned1byte();
                    break;

                // ドールのスケール
                case BaseKind.cDollScale:
                    data.readUnSigned2byte();
                    break;
            }
        }
    }

    /// <summary>
    /// パーツ情報読み込み
    /// </summary>
    /// <param name="path"></param>
    private void loadPartData_(string path) {
        // Needs loadBaseData_ first, because each record's second byte indexes a part it created,
        // and cSprite indexes textures added by loadImages_.
        BinaryData data = new BinaryData(path);

        data.readUnSigned2byte();   // Size

        var bufferSize = data.ByteSize;
        for(var i = 0; i < bufferSize; ++i) {
            PartKind kind = (PartKind)data.readUnSigned1byte();
            if(kind == PartKind.cEnd) {
                break;
            }

            int partsIndex = data.readUnSigned1byte();
            Parts parts = mPartsList[partsIndex];

            switch(kind) {
                // 親パーツ
                case PartKind.cParent:
                    int parentIndex = data.readUnSigned1byte();
                    parts.Parent = mPartsList[parentIndex];
                    break;

                // 画像インデックス
                case PartKind.cSprite:
                    int spriteIndex = data.readUnSigned1byte();
                    parts.Texture = mTextureList[spriteIndex];
                    break;

                // ベースドールパーツフラグ
                case PartKind.cIsBaseDoll:
                    parts.IsBaseDoll = data.readUnSigned1byte() != 0;
                    break;

                // 親とのオフセット参照度
                case PartKind.cParentOffsetRate:
                    // Stored as an integer scaled by 10000, so 7500 becomes 0.75.
                    parts.ParentOffsetRate = data.readUnSigned4byte() / 10000.0f;
                    break;

                // 親からのスケールを適用
                case PartKind.cIsApplyParentScale:
                    parts.IsApplyParentScale = data.readUnSigned1byte() != 0;
                    break;
            }
        }
    }

    /// <summary>
    /// パーツリスト更新
    /// </summary>
    private void setupProcessList_() {
        // Rebuilds the order so that each part comes after its parent; Update and initDoll walk
        // this list, so a part missing from it is not updated. Parent chains must end at a part
        // with no parent for the recursion below to finish.
        mProcessList.Clear();
        foreach(Parts parts in mPartsList) {
            setupProcessListImpl_(parts);
        }
    }

    /// <summary>
    /// 再帰的にパーツリストを構築する
    /// </summary>
    /// <param name="parts"></param>
    private void setupProcessListImpl_(Parts parts) {
        // The parent is placed first, then this part is inserted directly after it. With A the
        // root, B under A and C under B, the list becomes A, B, C whatever order mPartsList has;
        // two children of A end up reversed, as A, C, B, since each is inserted right after A.
        if(parts.Parent != null) {
            var parentParts = parts.Parent;

            setupProcessListImpl_(parentParts);

            var parentProcIndex = mProcessList.IndexOf(parentParts);
            if((mProcessList.IndexOf(parts) < 0)
                && (0 <= parentProcIndex)) {
                mProcessList.Insert(parentProcIndex + 1, parts);
            }

            return;
        }

        // Root parts are appended, and the IndexOf checks keep each part to one entry when it is
        // reached again through a child.
        if(mProcessList.IndexOf(parts) < 0) {
            mProcessList.Add(parts);
        }
    }


    /// <summary>
    /// モーション情報読み込み
    /// </summary>
    /// <param name="path"></param>
    /// <param name="template_data"></param>
    private void loadMotionData_(string path, MotionData template_data = null) {
        // Each line is a motion path relative to the doll folder. The map records the line count,
        // which matches the list index because every loaded motion is appended in the same loop.
        FileInfo file
            = new FileInfo(path);

        try {
            using(
                StreamReader sr = new StreamReader(file.OpenRead(), Encoding.UTF8)
            ) {
                int i = 0;
                while(!sr.EndOfStream) {
                    var motionPath = sr.ReadLine();
                    var motion = new MotionData();

                    motion.load("data/Doll/" + DollName + "/" + motionPath, template_data);
                    mMotionList.Add(motion);
                    mMotionDictionary[motion.Name] = i;
                    i++;
                }
            }


        } catch(Exception e) {
            // A failure stops reading: earlier motions are kept and the failing one is not added.
            Debug.Logger.AddLog("Doll", e);
            UnityEngine.Debug.Log(e);
        }
    }

    /// <summary>
    /// 共通モーション読み込み
    /// </summary>
    /// <param name="path"></param>
    void loadTemplateData_(string path) {
        // The check looks for path plus .motbase, while load receives path without an extension. A
        // missing file leaves mTemplateData as it was, which loadDoll has set to null.
        if(!System.IO.File.Exists(path + ".motbase")) {
            return;
        }

        mTemplateData = new MotionData();
        mTemplateData.load(path, null);
    }

    /// <summary>
    /// 移動処理
    /// </summary>
    private void moveProcess_() {
        // Decides where the doll stands this Update: either from animation, where the base part's
        // keyframed x offsets become horizontal speed, or by following the CharaPoint. Then z is
        // written from the draw order.
        bool isAnimDriven = IsAnimDriven;

        // 編集用のアニメーション追従は処理を行わない
        if(IsEdit) {
            // Edit mode never turns animation into movement. A doll held by a Catch binder does
            // not either, since its position comes from its binders.
            isAnimDriven = false;
        } else {
            if(IsBinded) {
                // カットイン対策、移動制御は行われないことを明確にする
                foreach(var parent in BindParent) {
                    if(parent.BindType == BindTypeId.Catch) {
                        isAnimDriven = false;
                    }
                }
            }
        }

        // 位置アップデート
        if(isAnimDriven) {
            // The base part's view x offset is zeroed while driving, and the same x travel is
            // applied to the doll as speed below.
            mPartsList[mAnimDrivenBaseIdx].Offset.ValueView.x = 0.0f;

            // 現在のモーションのオフセット差分を元にスピードを決定するが最初は参照できない
            if(0 != KeyFrameIndex) {
                // KeyFrameIndex is the key being approached, so the pair is the previous and the
                // current key. With x offsets 0 and 30 at steps 0 and 10 and interval 1, the speed
                // is 3 per Update; with interval 2 it is 6 on full Updates and 0 on skipped ones,
                // covering the same distance. At key 0 the last value is kept.
                MotionData motion = mMotionList[MotionIndex];
                var prevKeyFrmIdx = KeyFrameIndex - 1;
                var currKeyFrmIdx = KeyFrameIndex;

                var currentOffsetX = motion.getOffset(mAnimDrivenBaseIdx, currKeyFrmIdx).x;
                var prevOffsetX = motion.getOffset(mAnimDrivenBaseIdx, prevKeyFrmIdx).x;

                var offsetDelta = currentOffsetX - prevOffsetX;

                mMoveReferenceValue = 0.0f;
                var stepDelta = motion.getStep(currKeyFrmIdx) - motion.getStep(prevKeyFrmIdx);
                if((0 < stepDelta)
                    && !IsFrameSkip) {
                    mMoveReferenceValue = offsetDelta / stepDelta * mSkipInterval;
                }
            }

            // When following the physics point, horizontal movement is handed to the CharaPoint,
            // signed by facing, and the doll is placed at its position plus CharaPointOffset.
            // Otherwise only Speed.x is set, and the CharaPoint is left alone.
            if(IsFollowPhysPoint) {
                Speed = Vector3.zero;

                MainCharaPoint.MoveHorizon = Frip * mMoveReferenceValue;

                transform.position = MainCharaPoint.getPosition() + CharaPointOffset;
            } else {
                var offset = Speed;
                offset.x = Frip * mMoveReferenceValue;
                Speed = offset;
            }
        } else {
            if(IsFollowPhysPoint) {
                Speed = Vector3.zero;
                transform.position = MainCharaPoint.getPosition() + CharaPointOffset;
            }
        }

        // z encodes draw order at 0.0001 per unit, so order 3000 gives z 0.3; this runs on every
        // path.
        var pos = transform.position;
        pos.z = CurrentDollOrder * 0.0001f;
        transform.position = pos;
    }

    /// <summary>
    /// モーション切り替え
    /// </summary>
    private void motionChangeProcess_() {
        // Advances playback by one Update. While a switch counts down, nothing advances. When the
        // counter runs out, a pending switch is applied at its target key; MotionStep then moves
        // by mMotionPlaySpeed, and on reaching the approached key's step that key is applied and
        // interpolation toward the following key starts.
        IsKeyFrame = false;
        IsEndMotion = false;

        // The counter is decremented on every Update, so it goes negative between switches and
        // this branch runs on every Update that is not changing.
        if(--mChangeMotionCounter <= 0) {
            if(-1 != mChangeMotIdx) {
                applyPartsInfo_(mChangeMotIdx, mChangeKeyIdx);
                MotionIndex = mChangeMotIdx;
                KeyFrameIndex = mChangeKeyIdx;
                // MotionStep is set to the target key's step, so the += below reaches it at once
                // and interpolation starts from the switch target in this same Update.
                MotionStep = mMotionList[MotionIndex].getStep(KeyFrameIndex);

                mChangeMotIdx = -1;
                mChangeKeyIdx = -1;
                mSkipCounter = 0;
            }

            MotionStep += mMotionPlaySpeed;

            MotionData data = mMotionList[MotionIndex];
            // End is flagged one play-step before the last key's step, and only while the last key
            // is the one being approached.
            if(MotionStep >= data.getStep(KeyFrameIndex) - mMotionPlaySpeed
                && KeyFrameIndex >= (data.getKeyLength() - 1)) {
                IsEndMotion = true;
            }
            // Key reached. With keys at steps 0, 10 and 20, speed 1 and KeyFrameIndex 1,
            // MotionStep hits 10: key 1 is applied, differences toward key 2 are set over 10
            // steps, MotionStep becomes 10 and KeyFrameIndex moves to 2.
            if(MotionStep >= data.getStep(KeyFrameIndex)) {
                IsKeyFrame = true;
                int idx0 = KeyFrameIndex;
                int idx1 = KeyFrameIndex + 1;
                if(idx1 >= data.getKeyLength()) {
                    // Past the last key, a repeating motion restarts at keys 0 and 1; otherwise it
                    // holds the last key with a zero-length gap, re-entering this branch on every
                    // Update.
                    if(IsRepeat) {
                        MotionStep = 0.0f;
                        idx0 = 0;
                        idx1 = 1;
                    } else {
                        MotionStep = data.getStep(KeyFrameIndex);
                        idx1 = idx0;
                    }
                }

                float step = data.getStep(idx1) - data.getStep(idx0);
                // A zero gap, as when holding the last key or with two keys at the same step, is
                // treated as 1 so that the division below stays finite.
                if(0.0f == step) {
                    step = 1.0f;
                }
                // Dividing by the play speed gives the gap in Updates: 10 steps at speed 2 become
                // 5.
                step /= mMotionPlaySpeed;
                applyPartsInfo_(MotionIndex, idx0);
                applyPartsInfoDiff_(MotionIndex, idx0, MotionIndex, idx1, step);
                MotionStep = data.getStep(idx0);

                // The skip interval comes from the key being left, so each segment can run at its
                // own update rate.
                mSkipInterval = data.getSkip(idx0);

                KeyFrameIndex = idx1;
            }
        }
    }

    /// <summary>
    /// モーション切り替え実装
    /// </summary>
    /// <param name="mot"></param>
    /// <param name="key"></param>
    /// <param name="step"></param>
    private void changeMotionImpl_(int mot, int key, float step) {
        try {
            // A negative mot or key keeps the current motion or key, so a call can change only the
            // key or only the motion.
            if(mot < 0) {
                mot = MotionIndex;
            }
            if(key < 0) {
                key = KeyFrameIndex;
            }
            // Step 0 means switch at once: step becomes 1, giving a counter of 1 that
            // motionChangeProcess_ brings to 0 in the same Update.
            if(0.0f == step) {
                step = 1.0f;
                mChangeMotionCounter = 0;
            }
            MotionData moveMot = mMotionList[mot];
            // Only parts present in both the doll and the target motion get differences; any other
            // parts keep their old ones.
            int minPart = Mathf.Min(getPartsNum(), moveMot.getPartsNum());
            for(int i = 0; i < minPart; ++i) {
                Parts parts = mPartsList[i];
                // Each channel's difference is the gap from the part's current value to the target
                // key, divided by step: an angle going from 0 to 40 with step 4 gives 10. Order,
                // sprite index and facing are not interpolated here; they change when the switch
                // is applied.
                parts.DrawAngle.ValueDiff = (moveMot.getAngle(i, key) - parts.DrawAngle.Value) / step;
                parts.Offset.ValueDiff = (moveMot.getOffset(i, key) - parts.Offset.Value) / step;
                parts.ScaleLT.ValueDiff = (moveMot.getScaleLT(i, key) - parts.ScaleLT.Value) / step;
                parts.ScaleRT.ValueDiff = (moveMot.getScaleRT(i, key) - parts.ScaleRT.Value) / step;
                parts.ScaleLB.ValueDiff = (moveMot.getScaleLB(i, key) - parts.ScaleLB.Value) / step;
                parts.ScaleRB.ValueDiff = (moveMot.getScaleRB(i, key) - parts.ScaleRB.Value) / step;
            }

            mChangeMotIdx = mot;
            mChangeKeyIdx = key;
            // Truncated to whole Updates, so step 2.5 gives a counter of 2. With step 4, the
            // counter drops to 3 later in this same Update, and the switch lands on the fourth
            // Update counting this one.
            mChangeMotionCounter = (int)step;
        } catch(Exception e) {
            Debug.Logger.AddLog(DollName, "Error ChangeMotion : " + e.ToString());
        }
    }

    /// <summary>
    /// パーツ情報を反映する
    /// </summary>
    /// <param name="mot"></param>
    /// <param name="key"></param>
    private void applyPartsInfo_(int mot, int key) {
        // Writes one key's values straight into every part the doll and motion share. An exception
        // stops at the failing part and is logged, leaving the earlier parts written.
        try {
            MotionData motion = mMotionList[mot];
            int minPart = Mathf.Min(getPartsNum(), motion.getPartsNum());
            for(int i = 0; i < minPart; ++i) {
                Parts parts = mPartsList[i];
                parts.DrawAngle.ValueInner = motion.getAngle(i, key);
                parts.Offset.ValueInner = motion.getOffset(i, key);
                parts.ScaleLT.ValueInner = motion.getScaleLT(i, key);
                parts.ScaleRT.ValueInner = motion.getScaleRT(i, key);
                parts.ScaleLB.ValueInner = motion.getScaleLB(i, key);
                parts.ScaleRB.ValueInner = motion.getScaleRB(i, key);
                parts.Order.ValueInner = motion.getOrder(i, key);
                parts.Index.ValueInner = motion.getIndex(i, key);
                parts.Frip.ValueInner = motion.getFrip(i, key);
                parts.IsRagDoll = motion.isRagDoll(i, key);
                parts.RagDollGravDir = motion.getRagDollGravDir(i, key);
            }
        } catch(Exception e) {
            Debug.Logger.AddLog(DollName, "Error Apply PartsInfo : " + e.ToString());
        }
    }

    /// <summary>
    /// パーツ情報を差分適用する
    /// </summary>
    /// <param name="mot_from"></param>
    /// <param name="key_from"></param>
    /// <param name="mot_to"></param>
    /// <param name="key_to"></param>
    /// <param name="step"></param>
    private void applyPartsInfoDiff_(int mot_from, int key_from, int mot_to, int key_to, float step) {
        // Sets per-part differences for the segment between key_from and key_to over step. Facing,
        // order, sprite index and rag-doll state are set to their key_from values. Each part has
        // its own try, so one failing part is logged with both motions' part counts and the rest
        // still proceed.
        MotionData motionFrom = mMotionList[mot_from];
        MotionData motionTo = mMotionList[mot_to];

        int minPart = Mathf.Min(motionFrom.getPartsNum(), motionTo.getPartsNum());
        for(int i = 0; i < minPart; ++i) {
            try {
                Parts parts = mPartsList[i];
                parts.DrawAngle.ValueDiff = (motionTo.getAngle(i, key_to) - motionFrom.getAngle(i, key_from)) / step;
                parts.Offset.ValueDiff = (motionTo.getOffset(i, key_to) - motionFrom.getOffset(i, key_from)) / step;
                parts.ScaleLT.ValueDiff = (motionFrom.getScaleLT(i, key_to) - motionFrom.getScaleLT(i, key_from)) / step;
                parts.ScaleRT.ValueDiff = (motionFrom.getScaleRT(i, key_to) - motionFrom.getScaleRT(i, key_from)) / step;
                parts.ScaleLB.ValueDiff = (motionFrom.getScaleLB(i, key_to) - motionFrom.getScaleLB(i, key_from)) / step;
                parts.ScaleRB.ValueDiff = (motionFrom.getScaleRB(i, key_to) - motionFrom.getScaleRB(i, key_from)) / step;
                parts.Frip.ValueInner = motionFrom.getFrip(i, key_from);
                parts.Order.ValueInner = motionFrom.getOrder(i, key_from);
                parts.Index.ValueInner = motionFrom.getIndex(i, key_from);
                parts.IsRagDoll = motionFrom.isRagDoll(i, key_from);
                parts.RagDollGravDir = motionFrom.getRagDollGravDir(i, key_from);
            } catch(Exception e) {
                Debug.Logger.AddLog(DollName, "Error Apply PartsInfoDiff No." + i.ToString() + " (Num " + motionFrom.getPartsNum().ToString() + " vs " + motionTo.getPartsNum().ToString() + ") : " + e.ToString());
            }
        }
    }

    /// <summary>
    /// モーション切り替えリザーブ（モーション）
    /// </summary>
    int mReserveMotionIdx = -1;

    /// <summary>
    /// モーション切り替えリザーブ（キーフレーム）
    /// </summary>
    int mReserveKeyfrmIdx = -1;

    /// <summary>
    /// モーション切り替えリザーブ（ステップ）
    /// </summary>
    float mReserveStep = 0.0f;
}

}
