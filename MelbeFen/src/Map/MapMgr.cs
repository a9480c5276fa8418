/*
 * MapMgr is a single persistent MonoBehaviour that owns the tile, floor, wind and area-object
 * managers. It loads a map area either from a binary main file plus sibling files that differ only
 * in extension, or from one node-data file. Loading runs in a fixed order: scroll limits, floors,
 * sprite list, tiles, then editor layers, with the node path adding area objects at the end.
 * changeStage reloads an area, resets the start slots, and places the player. The other managers
 * reach it through the static instance.
 */
namespace MelbeFen.Map {
	using Debug = MelbeFen.Debug.Logger;
	using FileRawData = MelbeFen.File.RawData;
	using File = MelbeFen.File;
	using XYFloat = System.Single;
	using XYInt = System.Int32;
	using DollObject = MelbeFen.Doll.DollObject;

	public class MapMgr : UnityEngine.MonoBehaviour {

		//// メンバー変数
		public static MapMgr   instance;

		public string CurrentMapName { get; private set;}
		public string CurrentAreaName { get; private set;}

		/// <summary>
		/// 各マネージャー
		/// </summary>
		public TileMgr			TileMgr		{get;private set;}
		public FloorMgr			FloorMgr	{get;private set;}
		public WindMgr			WindMgr		{get;private set;}
		public MapAreaObjMgr	AreaObjMgr	{get;private set;}

		public Map.Tool.MapEditor Editor{get;private set;}

		/// <summary>
		/// One entry per start slot. changeStage indexes both arrays with pos_id, so pos_id must be
		/// 0 to 3.
		/// </summary>
		public System.Boolean[]		StartFrip {get;set;} = new System.Boolean[4];
		public UnityEngine.Vector3[]	StartPos  {get;set;} = new UnityEngine.Vector3[4];

		public const float cPrecision = 10000;

		/// <summary>
		/// データ検索用のキー
		/// </summary>
		public enum RootParam {
			cScrollLimit,	// スクロール限界値
		}

		// Unityのイベント(生成時)
		private void Awake() {
			// The first instance keeps itself and survives scene loads. Any later MapMgr destroys
			// its own GameObject, so only the first set of managers exists.
			if (instance == null) {
				instance = this;
				initialize_();
				DontDestroyOnLoad(gameObject);
			} else {
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// ステージのデータをファイルから読み込み
		/// </summary>
		public void loadData(string file_path) {
			Debug.AddLog("MapMgr", "Load:" + file_path);
			using (new Util.ScopedStopWatch("MapLoad")) {
				// Backslashes are converted first so that Windows-style paths still pass the
				// "data/Map/" check.
				string path = file_path.Replace("\\", "/");
				if (path.IndexOf("data/Map/") < 0) {
					Debug.AddLog("MapMgr", "Load Error");
					return;
				}
				File.BinaryData scroll_data = new File.BinaryData(path);

				// スクロール限界値の読み込み
				while (!scroll_data.IsEOF) {
					// The main file is a sequence of 1-byte keys. Only key 0 (cScrollLimit) reads
					// data. Any other key reads nothing, so its next byte is taken as the next
					// key.
					XYInt param = scroll_data.readUnSigned1byte();
					switch(param) {
					// Four 4-byte values follow, in the order max x, max y, min x, min y, each
					// divided by cPrecision. For example, 12800000 becomes 1280.
					case (int)RootParam.cScrollLimit:
						CameraSetting.ScrollMax.x = scroll_data.readUnSigned4byte() / cPrecision;
						CameraSetting.ScrollMax.y = scroll_data.readUnSigned4byte() / cPrecision;
						CameraSetting.ScrollMin.x = scroll_data.readUnSigned4byte() / cPrecision;
						CameraSetting.ScrollMin.y = scroll_data.readUnSigned4byte() / cPrecision;
				    	break;
					}
				}

				// 床の読み込み
				using (new Util.ScopedStopWatch("FloorLoad")) {
					File.BinaryData floor_data = new File.BinaryData(System.IO.Path.ChangeExtension(path, ".floor"));
					// An empty floor file skips the load, and because clearing happens inside
					// FloorMgr.loadData, floors from the previous map remain.
					if (0 < floor_data.ByteSize){
						instance.FloorMgr.loadData(floor_data);
					}
				}

				// スプライトの読み込み
				using (new Util.ScopedStopWatch("SpriteLoad")) {
					instance.TileMgr.loadSpriteList(System.IO.Path.ChangeExtension(path, ".sprlist"));
				}

				// タイルのデータ
				using (new Util.ScopedStopWatch("TileLoad")) {
					File.BinaryData tile_data = new File.BinaryData(System.IO.Path.ChangeExtension(path, ".tile"));
					if (0 < tile_data.ByteSize){
						instance.TileMgr.loadTileData(tile_data);
					}
				}

				// レイヤーの読み込み
				if (null != Tool.TileLayerWindow.instance) {
					// Layer data loads only when the editor's layer window exists; in normal play
					// the .layer file is not read.
					using (new Util.ScopedStopWatch("LayerLoad")) {
						File.BinaryData layer_data = new File.BinaryData(System.IO.Path.ChangeExtension(path, ".layer"));
						if (0 < layer_data.ByteSize) {
							Tool.TileLayerWindow.instance.loadData(layer_data);
						}
					}
				}
			}
			Debug.AddLog("MapMgr", "Stage Data Loaded.");
		}

		public void loadRawData(string file_path) {
			using (new Util.ScopedStopWatch("MapLoad")) {
				Debug.AddLog("MapMgr", "Load:" + file_path);
				string path = file_path.Replace("\\", "/");
				if (path.IndexOf("data/Map/") < 0) {
					Debug.AddLog("MapMgr", "Load Error");
					return;
				}
				FileRawData rawdata = new FileRawData();
				// A load failure is logged and returns before any manager is touched, so the
				// previous map's state stays in place.
				try {
					rawdata.load(path);
				} catch (System.Exception ex) {
					Debug.AddLog("MapLoad",ex.ToString());
					return;
				}

				using (new Util.ScopedStopWatch("MapMainLoad")) {
					Debug.AddLog("MapMainLoad", "Start");
					foreach (var node in rawdata.getNode()) {
						switch(node.Name){
						case "ScrollLimit":
							foreach (var n in node.getChild()) {
								switch(n.Name){
								case "ScrollMax":
									CameraSetting.ScrollMax = n.getValue<UnityEngine.Vector2>();
									break;
								case "ScrollMin":
									CameraSetting.ScrollMin = n.getValue<UnityEngine.Vector2>();
									break;
								}
							}
							break;
						}
					}
				}
				using (new Util.ScopedStopWatch("FloorLoad")) {
					Debug.AddLog("FloorLoad", "Start");
					// Floors load before the tile and area steps that come after them in this
					// method.
					instance.FloorMgr.loadData(rawdata);
				}
				using (new Util.ScopedStopWatch("SpriteLoad")) {
					Debug.AddLog("SpriteLoad", "Start");
					instance.TileMgr.loadSpriteList(rawdata, path);
				}

				using (new Util.ScopedStopWatch("TileLoad")) {
					Debug.AddLog("TileLoad", "Start");
					instance.TileMgr.loadTileData(rawdata);
				}

				// レイヤーの読み込み
				if (null != Tool.TileLayerWindow.instance) {
					using (new Util.ScopedStopWatch("LayerLoad")) {
						Debug.AddLog("LayerLoad", "Start");
						Tool.TileLayerWindow.instance.loadData(rawdata);
					}
				}
				using (new Util.ScopedStopWatch("AreaLoad")) {
					AreaObjMgr.loadData(rawdata);
				}
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void initialize_() {
			FloorMgr = new FloorMgr();
			FloorMgr.initialize();
			TileMgr  = new TileMgr();
			TileMgr.initialize();
			WindMgr  = new WindMgr();
			WindMgr.initialize();
			AreaObjMgr = new MapAreaObjMgr();
			AreaObjMgr.initialize();

			CurrentMapName  = "";
			CurrentAreaName = "";

			// This loop and the one in changeStage reset every start slot to the origin, facing
			// not flipped.
			for (int i = 0; i < StartPos.Length; ++i) {
				StartPos [i] = UnityEngine.Vector3.zero;
				StartFrip[i] = false;
			}
		}

		//// マップエディター
		public void OnMapEditor() {
			UnityEngine.GameObject obj = new UnityEngine.GameObject("MapEditor");
			Editor = obj.AddComponent<Tool.MapEditor>();
		}

		public void resetStage()
		{
			// The flag forces changeStage to reload even when the area and the start slot are
			// unchanged.
			mIsResetStage = true;
			changeStage(CurrentMapName,CurrentAreaName,mLastStartPosIndex);
		}

		private int		mLastStartPosIndex	= 0;
		private bool	mIsResetStage		= false;
		/// <summary>
		/// ステージをチェンジ
		/// </summary>
		public void changeStage(string map_name,string area_name,int pos_id = 0) {
			// マップ名が変化した場合、キャッシュとしてあるメモリをすべてクリアする
			if (CurrentMapName != map_name) {
				instance.TileMgr.clearSpriteCache();
			}
			else {
				// 更新チェックフラグによる
				if (!mIsResetStage){
					// Only when the map is the same and no reset was asked for does a repeat of
					// the same area and slot return without reloading.
					if (CurrentAreaName == area_name && mLastStartPosIndex == pos_id) return;
				}
				mIsResetStage = false;
			}
			// The names are updated before loading, so they change even if loadRawData fails and
			// returns early.
			mLastStartPosIndex = pos_id;
			CurrentMapName	 = map_name;
			CurrentAreaName  = area_name;
			loadRawData("data/Map/" + CurrentMapName + "/" + CurrentAreaName + ".xml");
			AreaObjMgr.initialize();

			// The start slots are zeroed after loading and before prepare. Any slot still unset
			// afterwards puts the player at the origin.
			for ( int i = 0;i < StartPos.Length;++i) {
				StartPos[i] = UnityEngine.Vector3.zero;
				StartFrip[i] = false;
			}
			AreaObjMgr.prepare();

			// プレイヤーの位置を設定
			DollObject player = Framework.MainPlayer;
			if (player) {
				// pos_id outside 0 to 3 throws here.
				UnityEngine.Vector3 pos = StartPos[pos_id];
				if(player.MainCharaPoint) player.MainCharaPoint.transform.position = pos;
				player.transform.position = pos;
				// A flipped start gives Frip -1 and an unflipped start gives 1.
				player.Frip = StartFrip[pos_id] ? -1 : 1;
			}
		}

		// 更新
		private void Update() {
			// AreaObjMgr is not ticked in this loop.
			FloorMgr.update();
			TileMgr.update();
			WindMgr.update();
		}

	}

}
