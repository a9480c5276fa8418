/*
 * Places a sprite tile each frame: it follows an optional parent tile at a stored distance,
 * direction and angle, sways its four corners and its angle with damped springs fed by sampled
 * wind when local wind is on, and shifts against the camera for parallax. LateUpdate updates the
 * parent first and then itself, and a flag keeps that to one pass until resetDone clears it. Start
 * likewise starts the parent first and hands out a shared, decreasing z. Settings are saved either
 * as a fixed-point binary stream or as named nodes, with parents stored as tile-list indices that
 * loadPostProcess resolves. getParam/setParam expose fields by name.
 */
using UnityEngine;

namespace MelbeFen.Map {
	public class Tile : Object.MeshObject {
		/// <summary>
		/// タイルの風の向きと揺れの対応をとる列挙子
		/// 矩形Tileの四頂点のIndex
		/// </summary>
		enum CornerId : int {
			cTL,
			cTR,
			cBL,
			cBR,
			/// <summary>
			/// cNum is the corner count, 4, which sizes WindInfo and bounds each per-corner loop;
			/// elsewhere indices 0 to 3 are used directly in the order TL, TR, BL, BR.
			/// </summary>
			cNum
		}
		enum DrawMode : int {
			cNormal,
			cAdd,
			cNum
		}
		/// <summary>
		/// Shared by all tiles: each Start subtracts 0.0001 and writes the result as z, so the
		/// first tile started gets z 0.9999 and the next 0.9998. Because a child's Start runs its
		/// parent's Start first, the parent receives the larger z of the two.
		/// </summary>
		static float sCreateOrder = 1.0f;
		/// <summary>
		/// スケール、位置用の精度保存率
		/// </summary>
		private const float cPrecision = 10000f;
		/// <summary>
		/// スクロール量用の精度保存率
		/// </summary>
		private const float cLowPrecision = 1000f;
		/// <summary>
		/// 通常の接続Tileと分けるためにオフセットする値
		/// </summary>
		public const int cTileLayerBase   = 10000;

		/// <summary>
		/// Damped spring state for one corner. add pushes velocity from a wind sample, and
		/// updateOffset and updateRotate each frame pull the value back toward zero by Restore,
		/// damp the velocity by Friction and integrate. Offset and rotation are independent, and
		/// each only moves while its Rate is positive.
		/// </summary>
		public class WindPower {
			public Vector2 Offset {
				get { return mOffset; }
			}
			public float OffsetRate { get; set; }
			public float OffsetRestore { get; set; } = 0.1f;
			public float OffsetFriction { get; set; } = 0.9f;
			public float OffsetRandom { get; set; }
			public float OffsetAnimSpeed { get; set; } = 1f;
			private Vector2 mOffsetSpeed = Vector2.zero;
			private Vector2 mOffset = Vector2.zero;
			public float Rotate {
				get { return mRotate; }
			}
			public float RotateRate { get; set; }
			public float RotateRestore { get; set; } = 0.1f;
			public float RotateFriction { get; set; } = 0.9f;
			public float RotateRandom { get; set; }
			public float RotateAnimSpeed { get; set; } = 1f;
			private float mRotateSpeed = 0f;
			private float mRotate = 0f;
			public Vector2 ToCenter { get; set; } = Vector2.zero;
			/// <summary>
			/// to_point is the corner's position relative to the tile centre. Offset speed gains
			/// the wind scaled by OffsetRate jittered by up to plus or minus OffsetRandom. For
			/// rotation, (to_point.y, -to_point.x) is the corner vector turned a quarter turn, e.g.
			/// (3,4) becomes (4,-3) and normalizes to (0.8,-0.6). The wind measured against that
			/// perpendicular by Math.dotProduct, times 100 and the jittered RotateRate, is added to
			/// the angular speed.
			/// </summary>
			public void add( Vector2 wind_vec, Vector2 to_point ) {
				mOffsetSpeed += wind_vec * ( OffsetRate + Random.Range( -OffsetRandom, OffsetRandom ) );
				var norm_wind	= Vector2.zero;
				norm_wind.x		=  to_point.y;
				norm_wind.y		= -to_point.x;
				norm_wind.Normalize();
				var dir			= Math.dotProduct( wind_vec, -norm_wind );
				mRotateSpeed	+= 100f * dir * ( RotateRate + Random.Range( -RotateRandom, RotateRandom ) );
			}
			/// <summary>
			/// Spring step, worked through: with offset 0, speed 1, Restore 0.1 and Friction 0.9,
			/// the first call gives speed 0.9 and offset 0.9, and the next gives speed (0.9 - 0.09)
			/// * 0.9 = 0.729 and offset 1.629. As the offset grows, the restoring term grows with
			/// it and pulls the offset back.
			/// </summary>
			public void updateOffset() {
				// 風により移動した座標を復元
				if( OffsetRate > 0 ) {
					mOffsetSpeed	-= mOffset * OffsetRestore;
					mOffsetSpeed	*= OffsetFriction;
					mOffset			+= mOffsetSpeed;
				}
			}
			/// <summary>
			/// Same spring as updateOffset, applied to the angle in the units that add produced.
			/// </summary>
			public void updateRotate() {
				// 風により回転した角度を復元
				if( RotateRate > 0 ) {
					mRotateSpeed	-= mRotate * RotateRestore;
					mRotateSpeed	*= RotateFriction;
					mRotate			+= mRotateSpeed;
				}
			}
		}

		/// <summary>
		/// 風の計算に使用するオブジェクトの配列
		/// 参照するのではなく、windObjectを直に生成して代入
		/// </summary>
		public WindPower[] WindInfo { get; set; } = new WindPower[ (int)CornerId.cNum ];

		/// <summary>
		/// 風により回転した角度
		/// </summary>
		private float mWindRotate = 0f;

		/// <summary>
		/// スクロール量
		/// </summary>
		public Vector2 ScrollAmount { get; set; } = Vector2.one;
		/// <summary>
		/// Camera-dependent shift added to Position when the transform is placed and to every
		/// corner getter. It is recomputed at the end of each LateUpdate, and its z stays 0.
		/// </summary>
		private Vector3 mScrollOffset = Vector3.zero;

		/// <summary>
		/// Tileオブジェクトのプレハブを生成して返す
		/// </summary>
		public static GameObject Create() {
			// Each call makes a new instance of the cached prefab and returns the GameObject, not
			// the Tile component.
			return UnityEngine.Object.Instantiate<GameObject>( Object.PrefabCache.load( "MelbeFen/Prefabs/Tile" ) );
		}

		protected override void Awake() {
			base.Awake();

			// モーションベクトルはカメラの動きから生成する
			MeshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
		}

		/// <summary>
		/// プロパティ除くパラメータコピー
		/// </summary>
		/// <param name="src_tile">コピー元</param>
		public void paramCopy( Tile src_tile ) {
			// The sprite is resolved through TileMgr from the source's path hash rather than taken
			// from the source's Texture, so the copy gets the table's texture for that hash. Color
			// is not among the copied values.
			var index			= MapMgr.instance.TileMgr.getSpriteIndex( src_tile.mPathHash );
			var info			= MapMgr.instance.TileMgr.getTileSpriteInfo()[ index ];
			mPathHash			= info.PathHash;
			this.Texture		= info.Texture;
			this.Position		= src_tile.Position;
			this.DrawOrder		= src_tile.DrawOrder;
			this.Angle			= src_tile.Angle;
			this.Scale			= src_tile.Scale;
			ScrollAmount		= src_tile.ScrollAmount;
			// Parent fields are copied as raw values, bypassing the Parent setter, so the copy
			// keeps the source's distance, direction and angle to the same parent instead of
			// offsets computed from its own position.
			mParent				= src_tile.mParent;
			mParentIndex		= src_tile.mParentIndex;
			mParentDistance		= src_tile.mParentDistance;
			mParentDir			= src_tile.mParentDir;
			mParentAngle		= src_tile.mParentAngle;
			IsApplyLocalWind	= src_tile.IsApplyLocalWind;
			IsApplyGlobalWind	= src_tile.IsApplyGlobalWind;
			// Tuning values are copied into this tile's own WindPower objects rather than sharing
			// the source's instances, so the two tiles swing independently. The current swing
			// state and mWindRotate are left as they were.
			for( var corner = CornerId.cTL; corner < CornerId.cNum; corner++ ) {
				var src_info = src_tile.WindInfo[(int)corner];
				var dst_info = this.WindInfo[(int)corner];
				dst_info.OffsetRate			= src_info.OffsetRate;
				dst_info.OffsetRestore		= src_info.OffsetRestore;
				dst_info.OffsetFriction		= src_info.OffsetFriction;
				dst_info.OffsetRandom		= src_info.OffsetRandom;
				dst_info.OffsetAnimSpeed	= src_info.OffsetAnimSpeed;

				dst_info.RotateRate			= src_info.RotateRate;
				dst_info.RotateRestore		= src_info.RotateRestore;
				dst_info.RotateFriction		= src_info.RotateFriction;
				dst_info.RotateRandom		= src_info.RotateRandom;
				dst_info.RotateAnimSpeed	= src_info.RotateAnimSpeed;

			}
			mTileSpeed			= src_tile.mTileSpeed;
			mElastic			= src_tile.mElastic;
			mDrawMode			= src_tile.mDrawMode;
		}

		/// <summary>
		/// バイナリでロードするタイルは親が存在するのだが順序はロード時点で確定していないため、
		/// ロード後に参照を取得する
		/// </summary>
		public void loadPostProcess() {
			// mParent is set directly rather than through the Parent setter, so the loaded
			// distance, direction and angle are kept instead of being recomputed from current
			// positions. An index of -1 means no parent.
			if( mParentIndex > -1) {
				mParent	= MapMgr.instance.TileMgr.getTileList()[ mParentIndex ];
			}
		}


//////////////////////////////////////////////////////////////////
// プロパティ
//////////////////////////////////////////////////////////////////
		/// <summary>
		/// 演出のレイヤー
		/// </summary>
		public int Layer {
			// Layer and DrawOrder are two views of one value; for example, DrawOrder 10003 reads
			// as Layer 3 (see convOrderToLayer_).
			get { return convOrderToLayer_( DrawOrder ); }
			set { DrawOrder = convLayerToOrder_( value ); }
		}
		/// <summary>
		/// 上下関係
		/// </summary>
		private int mParentIndex = -1;
		private Tile mParent = null;
		public Tile Parent {
			get { return mParent; }
			set {
				// Assigning the tile to itself is ignored. A non-null parent captures the current
				// relation: the distance between the two positions, the direction to this tile
				// relative to the parent's angle, and the angle difference. Later LateUpdate calls
				// use these to keep the tile at that spot as the parent moves or turns. Null
				// clears all three and the index.
				if( this == value ) {
					return;
				}
				if( value == null ) {
					mParentDistance	= 0f;
					mParentDir		= 0f;
					mParentAngle	= 0f;
					mParent			= value;
					mParentIndex	= -1;
					return;
				}
				mParent	= value;
				var pos		= new Vector2( Position.x, Position.y );
				var ppos	= new Vector2( value.Position.x, value.Position.y );

				mParentDistance	= ( ppos - pos ).magnitude;
				mParentDir		= Math.point_direction( ppos, pos ) - value.Angle;
				// Example: a parent at angle 30 and this tile at angle 45 give mParentAngle 15, so
				// the tile stays 15 degrees ahead of the parent however the parent turns.
				mParentAngle	= Angle - value.Angle;
				// The cached index is what both saveData methods write, so it has to match the
				// parent's place in TileMgr's list at save time.
				mParentIndex	= MapMgr.instance.TileMgr.getTileIndex( mParent );
			}
		}
		private float	mParentDistance	= 0f;
		private float	mParentDir		= 0f;
		private float	mParentAngle	= 0f;
		/// <summary>
		/// Example with A → B → C → B, starting at A. passed starts as {A}; B is reached and C is
		/// added, then B is added, then C is reached again and the add fails. C's parent is cleared
		/// through the setter, which zeroes its offsets and index, and C is returned.
		/// </summary>
		public Tile Root {
			get {
				var parent = Parent;
				if( parent == null ) {
					return this;
				}
				// This walks up the parent chain. If the walk comes back to this tile or to a tile
				// it has passed, the chain is a cycle. The cycle is broken by clearing the parent
				// of the tile it came back to, and that tile then becomes the root.
				var passed	= new System.Collections.Generic.HashSet<Tile>{ this };
				do {
					var current	= parent;
					parent		= parent.Parent;
					if( parent == null ) {
						return current;
					}
				}while( passed.Add( parent ) );
				Debug.Logger.AddLog( "Tile", "親子関係の循環を検知したため回避します" );
				parent.Parent = null;
				return parent;
			}
		}

		private Tile.DrawMode mDrawMode	= Tile.DrawMode.cNormal;
		/// <summary>
		/// Guards Start so it runs once, even though children call their parent's Start directly as
		/// well as Unity calling it.
		/// </summary>
		private bool mIsInitialized		= false;
		/// <summary>
		/// Set at the end of LateUpdate and cleared only by resetDone. It lets children call the
		/// parent's LateUpdate first without the parent running twice in a frame.
		/// </summary>
		private bool mIsAlreadyCalc		= false;
		private float mElastic			= 0.0f;
		private Vector3 mTileSpeed		= Vector3.zero;

		/// <summary>
		/// Hash of the image path set by loadImage; TileMgr maps it to the sprite index used by
		/// save and paramCopy.
		/// </summary>
		private byte[] mPathHash		= null;


		/// <summary>
		/// ローカルの風の計算を使用するか
		/// </summary>
		public bool IsApplyLocalWind { get; set; }
		/// <summary>
		/// グローバルの風の計算を使用するか
		/// </summary>
		public bool IsApplyGlobalWind { get; set; }

//////////////////////////////////////////////////////////////////
// メンバ関数
//////////////////////////////////////////////////////////////////
		public Tile() {
			// Each corner gets its own WindPower so that paramCopy and the loaders can write into
			// them directly. Layer 0 stores DrawOrder 10000.
			for( var corner = CornerId.cTL; corner < CornerId.cNum; corner++ ) {
				WindInfo[(int)corner] = new WindPower();
			}
			Layer	= 0;
		}
		protected override void Start() {
			if( mIsInitialized ) {
				return;
			}
			// The parent is started first so it takes its z from sCreateOrder before this tile
			// does.
			if( mParent ) {
				mParent.Start();
			}
			base.Start();

			//バグの要因防止のため、各タイルの描画の際、親に先に描画を行わせるように描画に厳密な順序を与える
			sCreateOrder -= 0.0001f;
			// Only z is replaced; x and y keep any loaded position.
			Position = new Vector3( Position.x, Position.y, sCreateOrder);

			mIsInitialized = true;
		}
		/// <summary>
		/// 計算済みフラグを解除する
		/// </summary>
		public void resetDone() {
			// Call this on each tile before its next LateUpdate; without it, the tile keeps last
			// frame's transform.
			mIsAlreadyCalc = false;
		}
		protected override void LateUpdate(){
			if( mIsAlreadyCalc ) {
				return;
			}

			/**
			 * 座標、角度の親子関係伝播処理*/
			//親が登録されている場合、平行移動幅と角度を足す処理を追加
			if(mParent){
				// Bringing the parent up to date first means this frame's parent position, angle
				// and wind rotation are used. The angle includes the parent's wind rotation, so
				// children sway with it. The position is the parent's plus a polar offset of
				// mParentDistance at that angle plus mParentDir, and the angle is that angle plus
				// mParentAngle.
				mParent.LateUpdate();
				var angle	= mParent.Angle + mParent.mWindRotate;
				var px		= mParent.Position.x + Math.lengthdir_x( mParentDistance, angle + mParentDir );
				var py		= mParent.Position.y + Math.lengthdir_y( mParentDistance, angle + mParentDir );
				// z is kept so the creation-order depth is not disturbed.
				this.Position = new Vector3( px, py, Position.z );
				Angle = mParentAngle + angle;
			}

			// Without a texture no wind is applied, and mWindRotate keeps its previous value.
			if( Texture != null ) {
				Vector2 wind = Vector2.zero;
				// Wind is multiplied by half the reciprocal of the frame-0 image size, e.g. 0.5 /
				// 200 = 0.0025 for a 200-pixel-wide image, so larger images get a smaller factor.
				var x_offset_rate	= 0.5f / Texture.getImage( 0f ).width;
				var y_offset_rate	= 0.5f / Texture.getImage( 0f ).height;

				// ローカルの風の計算の場合、オフセットを設定
				if( IsApplyLocalWind ) {
					Vector2 to_point= Vector2.zero;
					var my_pos		= new Vector2( Position.x, Position.y );

					// The corner getters add mScrollOffset, which at this point still holds the
					// previous LateUpdate's value, so each sample point includes last frame's
					// scroll shift. WindInfo indices 0 to 3 follow CornerId: TL, TR, BL, BR.
					to_point		= getTL();
					wind			= MapMgr.instance.WindMgr.getWindVector( to_point );
					WindInfo[0].add( new Vector2( wind.x * x_offset_rate, wind.y * y_offset_rate ), to_point - my_pos );

					to_point		= getTR();
					wind			= MapMgr.instance.WindMgr.getWindVector( to_point );
					WindInfo[1].add( new Vector2( wind.x * x_offset_rate, wind.y * y_offset_rate ), to_point - my_pos );

					to_point		= getBL();
					wind			= MapMgr.instance.WindMgr.getWindVector( to_point );
					WindInfo[2].add( new Vector2( wind.x * x_offset_rate, wind.y * y_offset_rate ), to_point - my_pos );

					to_point		= getBR();
					wind			= MapMgr.instance.WindMgr.getWindVector( to_point );
					WindInfo[3].add( new Vector2( wind.x * x_offset_rate, wind.y * y_offset_rate ), to_point - my_pos );
				}

				// All four springs advance every frame while a texture is set, even when no wind
				// was added above.
				for( int id = 0; id < (int)CornerId.cNum; id++ ) {
					WindInfo[id].updateOffset();
					WindInfo[id].updateRotate();
				}

				if( IsApplyLocalWind ) {
					// The vertex setters put the horizontal side first: index 0 goes to LT, 1 to
					// RT, 2 to LB and 3 to RB.
					VtxOffsetLT	= WindInfo[0].Offset;
					VtxOffsetRT	= WindInfo[1].Offset;
					VtxOffsetLB	= WindInfo[2].Offset;
					VtxOffsetRB	= WindInfo[3].Offset;

					float rt = 0;
					float lt = 0;
					// The tile angle combines the largest positive and the most negative corner
					// rotation. Rotations 3, -1, 2, -4 give 3 + (-4) = -1, and 1, 2, 0, 0 give 2 +
					// 0 = 2. Starting both at 0 keeps rt at or above 0 and lt at or below 0.
					rt	= Mathf.Max( rt, WindInfo[0].Rotate );
					rt	= Mathf.Max( rt, WindInfo[1].Rotate );
					rt	= Mathf.Max( rt, WindInfo[2].Rotate );
					rt	= Mathf.Max( rt, WindInfo[3].Rotate );

					lt	= Mathf.Min( lt, WindInfo[0].Rotate );
					lt	= Mathf.Min( lt, WindInfo[1].Rotate );
					lt	= Mathf.Min( lt, WindInfo[2].Rotate );
					lt	= Mathf.Min( lt, WindInfo[3].Rotate );

					mWindRotate	= rt + lt;
				}
			}

			/**
			 * 座標、角度、スケール共に親からの伝播対応済み
			 * スクロール処理は別途行うのでジオメトリックと描画の対応座標計算を担当*/
			base.LateUpdate();

			// These assignments come after base.LateUpdate, so they are what the transform holds
			// for this frame. The rotation adds the wind angle about the z axis.
			transform.rotation	= Quaternion.AngleAxis( Angle + mWindRotate, RotateReversal * Vector3.forward );
			var camera_pos		= CameraSetting.GetPosition();
			// Parallax: the transform sits at Position + camera * (1 - ScrollAmount), which
			// relative to the camera is Position - ScrollAmount * camera. ScrollAmount 1 gives no
			// shift and 0 keeps the tile fixed on screen. With 0.5 and the camera at x = 100, the
			// shift is 50, so the tile moves at half the camera's speed.
			mScrollOffset.x = camera_pos.x * ( 1.0f - ScrollAmount.x );
			mScrollOffset.y	= camera_pos.y * ( 1.0f - ScrollAmount.y );
			transform.position	= Position + mScrollOffset;
			mIsAlreadyCalc		= true;
		}
		/// <summary>
		/// Returns 1, so rotation is about +z.
		/// </summary>
		protected float RotateReversal {
			get {
				return ( 1.0f );
			}
		}

//////////////////////////////////////////////////////////////////
// 描画関連
//////////////////////////////////////////////////////////////////
		/// <summary>
		/// TLの座標取得
		/// Tileの回転はスクロールに影響を与えない
		/// </summary>
		/// <returns> 左上の座標 </returns>
		public override Vector2 getTL(){
			// Corner positions include the scroll shift so that wind sampling uses the shifted
			// position. The shift has no rotation, which matches the note that tile rotation does
			// not affect scrolling.
			return base.getTL() + new Vector2( mScrollOffset.x, mScrollOffset.y );
		}

		/// <summary>
		/// TRの座標取得
		/// </summary>
		/// <returns> 右上の座標 </returns>
		public override Vector2 getTR(){
			return base.getTR() + new Vector2( mScrollOffset.x, mScrollOffset.y );
		}

		/// <summary>
		/// BLの座標取得
		/// </summary>
		/// <returns> 左下の座標 </returns>
		public override Vector2 getBL(){
			return base.getBL() + new Vector2( mScrollOffset.x, mScrollOffset.y );
		}

		/// <summary>
		/// BRの座標取得
		/// </summary>
		/// <returns> 右下の座標 </returns>
		public override Vector2 getBR(){
			return base.getBR() + new Vector2( mScrollOffset.x, mScrollOffset.y );
		}

		/// <summary>
		/// 任意の点の色を取得する（未使用）
		/// </summary>
		/// <param name="pos">調査する座標</param>
		/// <returns>探査座標の色</returns>
		public Color getPointColor( Vector3 pos ) {
			//タイルの左上からの座標が算出される
			var culc_pos = pos - new Vector3( getTL().x, getTL().y, 0 );
			//タイルの回転前の平面世界での座標を算出し、回転前の座標で比較
			var img = Quaternion.Inverse(transform.rotation) * culc_pos;
			// Dividing by Scale maps the unrotated offset onto the image; with Scale (2,2), an
			// offset of (10,6) reads pixel (5,3).
			img.x = img.x / Scale.x;
			img.y = img.y / Scale.y;
			Texture2D t = Texture.getImage(0f);
			Vector2 p = img;
			// Floor rounds negatives downward, so an offset of -0.5 gives pixel -1 rather than 0.
			// GetPixel then handles out-of-range coordinates according to the texture's wrap mode.
			int x = (int) Mathf.Floor (p.x);
			int y = (int) Mathf.Floor (p.y);
			// Fully transparent pixels are reported as Color.clear regardless of their RGB values.
			if (t.GetPixel (x, y).a == 0) {
				return Color.clear;
			}
			return t.GetPixel (x, y);
		}
		public override void loadImage( string path, int num, Vector2 center ) {
			base.loadImage( path, num, center );

			// Keeping the hash lets TileMgr find this tile's sprite by path without storing the
			// string.
			mPathHash = Util.Crypt.getHash( path );
		}


//////////////////////////////////////////////////////////////////
// IO関連
//////////////////////////////////////////////////////////////////
		/// <summary>
		/// バイナリからのタイルデータ復元
		/// </summary>
		public void loadData( File.BinaryData data ) {
			//パスの復元
			var index	= data.readUnSigned2byte();
			// An index missing from the sprite table is logged, and the tile keeps its previous
			// texture and hash. Reading continues so the rest of the record is still consumed in
			// order.
			try{
				var info	= MapMgr.instance.TileMgr.getTileSpriteInfo()[ index ];
				mPathHash	= info.PathHash;
				Texture		= info.Texture;
			}catch{
				Debug.Logger.AddLog( "Tile", index );
			}
			//座標の復元
			var px = data.readSigned4byte() / cPrecision;
			var py = data.readSigned4byte() / cPrecision;
			var pz = sCreateOrder;
			Position = new Vector3( px, py, pz );
			//レイヤーの復元
			Layer = data.readSigned2byte();
			//アングルの復元
			Angle = data.readSigned4byte() / cPrecision;
			//スケールの復元
			var sx = data.readSigned4byte() / cPrecision;
			var sy = data.readSigned4byte() / cPrecision;
			Scale = new Vector2( sx, sy );
			//スクロール量の復元
			ScrollAmount	= new Vector2( data.readSigned2byte() / cLowPrecision, data.readSigned2byte() / cLowPrecision );
			//親の子を考慮してIndexを保存しているのでPost処理で置き換える
			if( data.readUnSigned1byte() == 1 ) {
				// Only the index is read here; loadPostProcess turns it into a reference once the
				// whole list exists. A flag byte other than 1 means no parent, and none of these
				// fields are read.
				mParentIndex		= data.readUnSigned2byte();
				mParentDistance		= data.readSigned4byte() / cPrecision;
				mParentDir			= data.readSigned4byte() / cPrecision;
				mParentAngle		= data.readSigned4byte() / cPrecision;
			}

			//風の計算を適応するかどうか
			IsApplyGlobalWind	= data.readUnSigned1byte() == 1;
			// Global comes before local, matching saveData's write order.
			IsApplyLocalWind	= data.readUnSigned1byte() == 1;
			//風情報の復元
			for( var corner = CornerId.cTL; corner < CornerId.cNum; corner++ ) {
				var info = WindInfo[(int)corner];
				// Rates are stored in thousandths, so 0.25 is stored as 250. The four follow-on
				// values are present only when the rate is positive, so the reader's test must
				// stay the same as the writer's.
				info.OffsetRate		= data.readSigned2byte() / cLowPrecision;
				if( info.OffsetRate > 0 ) {
					info.OffsetRestore		= data.readSigned2byte() / cLowPrecision;
					info.OffsetFriction		= data.readSigned2byte() / cLowPrecision;
					info.OffsetRandom		= data.readSigned2byte() / cLowPrecision;
					info.OffsetAnimSpeed	= data.readSigned2byte() / cLowPrecision;
				}

				info.RotateRate		= data.readSigned2byte() / cLowPrecision;
				if( info.RotateRate > 0 ) {
					info.RotateRestore		= data.readSigned2byte() / cLowPrecision;
					info.RotateFriction		= data.readSigned2byte() / cLowPrecision;
					info.RotateRandom		= data.readSigned2byte() / cLowPrecision;
					info.RotateAnimSpeed	= data.readSigned2byte() / cLowPrecision;
				}
			}
			mTileSpeed.x	= data.readSigned2byte() / cLowPrecision;
			mTileSpeed.y	= data.readSigned2byte() / cLowPrecision;
			mElastic		= data.readSigned2byte() / cLowPrecision;
			mDrawMode		= (Tile.DrawMode)data.readUnSigned1byte();
		}
		/// <summary>
		/// バイナリへのデータ書き込み
		/// </summary>
		public void saveData( ref File.BinaryData data ) {
			// The field order and widths here define the binary format and must match
			// loadData(BinaryData) exactly. Casting to int truncates toward zero: Position.x
			// 1.23456789 is written as 12345 and reads back as 1.2345.
			data.writeUnSigned2byte( getSpriteIndex() );
			data.writeSigned4byte( (int)( Position.x * cPrecision ) );
			data.writeSigned4byte( (int)( Position.y * cPrecision ) );
			data.writeSigned2byte( Layer );
			data.writeSigned4byte( (int)( Angle * cPrecision ) );
			data.writeSigned4byte( (int)( Scale.x * cPrecision ) );
			data.writeSigned4byte( (int)( Scale.y * cPrecision ) );
			// Two-byte values are in thousandths, so ScrollAmount 1 is written as 1000.
			data.writeSigned2byte( (int)( ScrollAmount.x * cLowPrecision ) );
			data.writeSigned2byte( (int)( ScrollAmount.y * cLowPrecision ) );

			//親の子を考慮してIndexを保存しているのでPost処理で置き換える
			if( Parent != null ) {
				data.writeUnSigned1byte( 1 );
				// Presence is tested on Parent, but the index written is the one cached when the
				// parent was assigned or loaded.
				data.writeUnSigned2byte( mParentIndex );
				data.writeSigned4byte( (int)( mParentDistance * cPrecision ) );
				data.writeSigned4byte( (int)( mParentDir * cPrecision ) );
				data.writeSigned4byte( (int)( mParentAngle * cPrecision ) );
			}else {
				data.writeUnSigned1byte( 0 );
			}

			//風の計算を適応するかどうか
			data.writeUnSigned1byte( IsApplyGlobalWind ? 1 : 0 );
			data.writeUnSigned1byte( IsApplyLocalWind ? 1 : 0 );

			for( var corner = CornerId.cTL; corner < CornerId.cNum; corner++ ) {
				var info = WindInfo[(int)corner];
				data.writeSigned2byte( (int)( info.OffsetRate * cLowPrecision ) );
				if( info.OffsetRate > 0 ) {
					data.writeSigned2byte( (int)( info.OffsetRestore * cLowPrecision ) );
					data.writeSigned2byte( (int)( info.OffsetFriction * cLowPrecision ) );
					data.writeSigned2byte( (int)( info.OffsetRandom * cLowPrecision ) );
					data.writeSigned2byte( (int)( info.OffsetAnimSpeed * cLowPrecision ) );
				}

				data.writeSigned2byte( (int)( info.RotateRate * cLowPrecision ) );
				if( info.RotateRate > 0 ) {
					data.writeSigned2byte( (int)( info.RotateRestore * cLowPrecision ) );
					data.writeSigned2byte( (int)( info.RotateFriction * cLowPrecision ) );
					data.writeSigned2byte( (int)( info.RotateRandom * cLowPrecision ) );
					data.writeSigned2byte( (int)( info.RotateAnimSpeed * cLowPrecision ) );
				}
			}
			data.writeSigned2byte( (int)( mTileSpeed.x * cLowPrecision ) );
			data.writeSigned2byte( (int)( mTileSpeed.y * cLowPrecision ) );
			data.writeSigned2byte( (int)( mElastic * cLowPrecision ) );
			data.writeUnSigned1byte( (int)mDrawMode );
		}

//////////////////////////////////////////////////////////////////
// IO関連 version 1.00
//////////////////////////////////////////////////////////////////
		public void loadData( File.RawData.Node node ) {
			// Children are matched by name, so their order does not matter. Unknown names are
			// ignored, and absent ones leave the current value in place, which is how the defaults
			// that saveData(Node) omits come back.
			foreach( var dat in node.getChild() ) {
				switch( dat.Name ) {
					case "SpriteIndex" : {
						var index	= dat.getValue<int>();
						var info	= MapMgr.instance.TileMgr.getTileSpriteInfo()[ index ];
						mPathHash	= info.PathHash;
						Texture		= info.Texture;
					}break;
					case "Position" : {
						// The stored z is used as is; Start replaces it only if the tile has not
						// started yet.
						Position	= dat.getValue<Vector3>();
					}break;
					case "Layer" : {
						Layer		= dat.getValue<int>();
					}break;
					case "Angle" : {
						Angle		= dat.getValue<float>();
					}break;
					case "Scale" : {
						Scale		= dat.getValue<Vector3>();
					}break;
					case "ScrollAmount" : {
						ScrollAmount	= dat.getValue<Vector2>();
					}break;
					case "Color" : {
						Color	= dat.getValue<Color>();
					}break;
					case "Parent" : {
						// Only the index is kept as the parent key here; loadPostProcess must run
						// afterwards to set the parent reference.
						foreach( var parent_data in dat.getChild() ) {
							switch( parent_data.Name ) {
								case "Index" : {
									mParentIndex	= parent_data.getValue<int>();
								}break;
								case "Distance" : {
									mParentDistance	= parent_data.getValue<float>();
								}break;
								case "Dir" : {
									mParentDir		= parent_data.getValue<float>();
								}break;
								case "Angle" : {
									mParentAngle	= parent_data.getValue<float>();
								}break;
							}
						}
					}break;
					case "TileSpeed" : {
						mTileSpeed	= dat.getValue<Vector3>();
					}break;
					case "Elastic" : {
						mElastic	= dat.getValue<float>();
					}break;
					case "DrawMode" : {
						mDrawMode	= dat.getValue<Tile.DrawMode>();
					}break;
					case "Wind" : {
						foreach( var wind_data in dat.getChild() ) {
							switch( wind_data.Name ) {
								case "IsApplyGlobalWind" : {
									IsApplyGlobalWind	= wind_data.getValue<bool>();
								}break;
								case "IsApplyLocalWind" : {
									IsApplyLocalWind	= wind_data.getValue<bool>();
								}break;
								case "Info" : {
									var corner = CornerId.cBL;
									// saveData writes Index first in each Info block, so it
									// selects the corner before the values that follow in that
									// block.
									foreach( var info_dat in wind_data.getChild() ) {
										switch( info_dat.Name ) {
											case "Index" : {
												corner	= info_dat.getValue<CornerId>();
											}break;
											case "OffsetRate" : {
												WindInfo[(int)corner].OffsetRate	= info_dat.getValue<float>();
											}break;
											case "OffsetRestore" : {
												WindInfo[(int)corner].OffsetRestore	= info_dat.getValue<float>();
											}break;
											case "OffsetFriction" : {
												WindInfo[(int)corner].OffsetFriction	= info_dat.getValue<float>();
											}break;
											case "OffsetRandom" : {
												WindInfo[(int)corner].OffsetRandom	= info_dat.getValue<float>();
											}break;
											case "OffsetAnimSpeed" : {
												WindInfo[(int)corner].OffsetAnimSpeed	= info_dat.getValue<float>();
											}break;
											case "RotateRate" : {
												WindInfo[(int)corner].RotateRate	= info_dat.getValue<float>();
											}break;
											case "RotateRestore" : {
												WindInfo[(int)corner].RotateRestore	= info_dat.getValue<float>();
											}break;
											case "RotateFriction" : {
												WindInfo[(int)corner].RotateFriction	= info_dat.getValue<float>();
											}break;
											case "RotateRandom" : {
												WindInfo[(int)corner].RotateRandom	= info_dat.getValue<float>();
											}break;
											case "RotateAnimSpeed" : {
												WindInfo[(int)corner].RotateAnimSpeed	= info_dat.getValue<float>();
											}break;
										}
									}
								}break;
							}
						}
					}break;
				}
			}
		}
		/// <summary>
		/// Entries equal to their defaults are omitted: ScrollAmount one, white color, no parent,
		/// zero speed and elastic, and normal draw mode. The loader leaves those fields untouched,
		/// so a freshly created tile gets the defaults back.
		/// </summary>
		public void saveData( ref File.RawData.Node node ) {
			var tile_child = node.addChild( "Tile" );

			tile_child.addChild<int>( "Index", MapMgr.instance.TileMgr.getTileIndex( this ) );
			tile_child.addChild<int>( "SpriteIndex", getSpriteIndex() );
			tile_child.addChild<Vector3>( "Position", Position );
			tile_child.addChild<int>( "Layer", Layer );
			tile_child.addChild<float>( "Angle", Angle );
			tile_child.addChild<Vector3>( "Scale", Scale );
			if( ScrollAmount != Vector2.one ) {
				tile_child.addChild<Vector2>( "ScrollAmount", ScrollAmount );
			}
			if( Color != Color.white ) {
				tile_child.addChild<Color>( "Color", Color );
			}
			if( Parent != null ) {
				var parent_child = tile_child.addChild( "Parent" );

				parent_child.addChild<int>( "Index", mParentIndex );
				parent_child.addChild<float>( "Distance", mParentDistance );
				parent_child.addChild<float>( "Dir", mParentDir );
				parent_child.addChild<float>( "Angle", mParentAngle );
			}
			if( mTileSpeed != Vector3.zero ) {
				tile_child.addChild<Vector3>( "TileSpeed", mTileSpeed );
			}
			if( mElastic != 0f ) {
				tile_child.addChild<float>( "Elastic", mElastic );
			}
			if( mDrawMode != DrawMode.cNormal ) {
				tile_child.addChild<int>( "DrawMode", (int)mDrawMode );
			}

			// Per-corner wind values are written only when a wind flag is set, so tuning on a tile
			// with both flags off is not saved.
			if( IsApplyGlobalWind || IsApplyLocalWind ) {
				var wind_child = tile_child.addChild( "Wind" );

				wind_child.addChild<bool>( "IsApplyGlobalWind", IsApplyGlobalWind );
				wind_child.addChild<bool>( "IsApplyLocalWind", IsApplyLocalWind );

				for( var corner = CornerId.cTL; corner < CornerId.cNum; corner++ ) {
					var info = WindInfo[(int)corner];
					var info_child = wind_child.addChild( "Info" );

					// Index comes first so the loader knows the corner before it reads the values.
					info_child.addChild<int>( "Index", (int)corner );
					info_child.addChild<float>( "OffsetRate", info.OffsetRate );
					if( info.OffsetRate > 0 ) {
						info_child.addChild<float>( "OffsetRestore", info.OffsetRestore );
						info_child.addChild<float>( "OffsetFriction", info.OffsetFriction );
						info_child.addChild<float>( "OffsetRandom", info.OffsetRandom );
						info_child.addChild<float>( "OffsetAnimSpeed", info.OffsetAnimSpeed );
					}
					info_child.addChild<float>( "RotateRate", info.RotateRate );
					if( info.RotateRate > 0 ) {
						info_child.addChild<float>( "RotateRestore", info.RotateRestore );
						info_child.addChild<float>( "RotateFriction", info.RotateFriction );
						info_child.addChild<float>( "RotateRandom", info.RotateRandom );
						info_child.addChild<float>( "RotateAnimSpeed", info.RotateAnimSpeed );
					}
				}
			}
		}


//////////////////////////////////////////////////////////////////
// 演出レイヤー限定処理
//////////////////////////////////////////////////////////////////
		/// <summary>
		/// 一般レイヤーと演出レイヤーを描画上のDrawOrderに変換
		/// </summary>
		private int convOrderToLayer_( int order ) {
			// Removes the 10000 base on the side of the sign: 10003 gives 3, -10002 gives -2 and
			// 10000 gives 0.
			var sign = (int)Mathf.Sign( order );
			if( sign == 0 ) {
				sign = 1;
			}
			return order - sign * Tile.cTileLayerBase;
		}
		/// <summary>
		/// Inverse of convOrderToLayer_: layer 3 gives 10003, -2 gives -10002 and 0 gives 10000.
		/// Tile draw orders therefore stay at least 10000 away from zero.
		/// </summary>
		private int convLayerToOrder_( int layer ) {
			var sign = (int)Mathf.Sign( layer );
			if( sign == 0 ) {
				sign = 1;
			}
			return sign * Tile.cTileLayerBase + layer;
		}


//////////////////////////////////////////////////////////////////
// 汎用変数アクセサ
//////////////////////////////////////////////////////////////////
		/// <summary>
		/// どのスプライトを参照しているか知るためのアクセサ
		/// </summary>
		public int getSpriteIndex() {
			// The result depends on TileMgr's table; the tile itself stores only the hash.
			return MapMgr.instance.TileMgr.getSpriteIndex( mPathHash );
		}


//////////////////////////////////////////////////////////////////
// 汎用変数アクセサ
//////////////////////////////////////////////////////////////////
		public Util.Param setParam( string param, Util.Param set_val ) {
			// Setting is the same call as getting with a value: the name is looked up, the value
			// is applied when non-null, and the resulting current value is returned.
			return getParam( param, set_val );
		}
		public Util.Param getParam( string param, Util.Param set_val = null ) {
			// Names ending in _0 to _3 address corners TL, TR, BL and BR. Passing null reads
			// without writing, and an unknown name changes nothing and returns an empty Param.
			switch( param ) {
				//描画順
				case "DrawOrder" : {
					if( set_val != null ) {
						// This writes DrawOrder directly, and Layer reads it back through the
						// 10000 offset, so DrawOrder 10005 shows as Layer 5.
						DrawOrder = set_val.IntValue;
					}
					return new Util.Param( DrawOrder );
				}
				//レイヤー
				case "Layer" : {
					if( set_val != null ) {
						Layer	= set_val.IntValue;
					}
					return new Util.Param( Layer );
				}
				//描画角度
				case "DrawAngle" : {
					if( set_val != null ) {
						Angle = set_val.FloatValue;
					}
					return new Util.Param( Angle );
				}

				/***************************************
				 * 風計算用の値*/
					case "OffsetRate_0" : {
						if( set_val != null ) {
							WindInfo[0].OffsetRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].OffsetRate );
					}
					case "OffsetRate_1" : {
						if( set_val != null ) {
							WindInfo[1].OffsetRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].OffsetRate );
					}
					case "OffsetRate_2" : {
						if( set_val != null ) {
							WindInfo[2].OffsetRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].OffsetRate );
					}
					case "OffsetRate_3" : {
						if( set_val != null ) {
							WindInfo[3].OffsetRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].OffsetRate );
					}

					case "OffsetFriction_0" : {
						if( set_val != null ) {
							WindInfo[0].OffsetFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].OffsetFriction );
					}
					case "OffsetFriction_1" : {
						if( set_val != null ) {
							WindInfo[1].OffsetFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].OffsetFriction );
					}
					case "OffsetFriction_2" : {
						if( set_val != null ) {
							WindInfo[2].OffsetFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].OffsetFriction );
					}
					case "OffsetFriction_3" : {
						if( set_val != null ) {
							WindInfo[3].OffsetFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].OffsetFriction );
					}

					case "OffsetRestore_0" : {
						if( set_val != null ) {
							WindInfo[0].OffsetRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].OffsetRestore );
					}
					case "OffsetRestore_1" : {
						if( set_val != null ) {
							WindInfo[1].OffsetRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].OffsetRestore );
					}
					case "OffsetRestore_2" : {
						if( set_val != null ) {
							WindInfo[2].OffsetRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].OffsetRestore );
					}
					case "OffsetRestore_3" : {
						if( set_val != null ) {
							WindInfo[3].OffsetRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].OffsetRestore );
					}

					case "OffsetRandom_0" : {
						if( set_val != null ) {
							WindInfo[0].OffsetRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].OffsetRandom );
					}
					case "OffsetRandom_1" : {
						if( set_val != null ) {
							WindInfo[1].OffsetRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].OffsetRandom );
					}
					case "OffsetRandom_2" : {
						if( set_val != null ) {
							WindInfo[2].OffsetRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].OffsetRandom );
					}
					case "OffsetRandom_3" : {
						if( set_val != null ) {
							WindInfo[3].OffsetRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].OffsetRandom );
					}

					case "OffsetAnimSpeed_0" : {
						if( set_val != null ) {
							WindInfo[0].OffsetAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].OffsetAnimSpeed );
					}
					case "OffsetAnimSpeed_1" : {
						if( set_val != null ) {
							WindInfo[1].OffsetAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].OffsetAnimSpeed );
					}
					case "OffsetAnimSpeed_2" : {
						if( set_val != null ) {
							WindInfo[2].OffsetAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].OffsetAnimSpeed );
					}
					case "OffsetAnimSpeed_3" : {
						if( set_val != null ) {
							WindInfo[3].OffsetAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].OffsetAnimSpeed );
					}

				/***************************************
				 * 揺れに関する値*/
					case "RotateRate_0" : {
						if( set_val != null ) {
							WindInfo[0].RotateRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].RotateRate );
					}
					case "RotateRate_1" : {
						if( set_val != null ) {
							WindInfo[1].RotateRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].RotateRate );
					}
					case "RotateRate_2" : {
						if( set_val != null ) {
							WindInfo[2].RotateRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].RotateRate );
					}
					case "RotateRate_3" : {
						if( set_val != null ) {
							WindInfo[3].RotateRate = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].RotateRate );
					}

					case "RotateFriction_0" : {
						if( set_val != null ) {
							WindInfo[0].RotateFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].RotateFriction );
					}
					case "RotateFriction_1" : {
						if( set_val != null ) {
							WindInfo[1].RotateFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].RotateFriction );
					}
					case "RotateFriction_2" : {
						if( set_val != null ) {
							WindInfo[2].RotateFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].RotateFriction );
					}
					case "RotateFriction_3" : {
						if( set_val != null ) {
							WindInfo[3].RotateFriction = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].RotateFriction );
					}

					case "RotateRestore_0" : {
						if( set_val != null ) {
							WindInfo[0].RotateRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].RotateRestore );
					}
					case "RotateRestore_1" : {
						if( set_val != null ) {
							WindInfo[1].RotateRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].RotateRestore );
					}
					case "RotateRestore_2" : {
						if( set_val != null ) {
							WindInfo[2].RotateRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].RotateRestore );
					}
					case "RotateRestore_3" : {
						if( set_val != null ) {
							WindInfo[3].RotateRestore = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].RotateRestore );
					}

					case "RotateRandom_0" : {
						if( set_val != null ) {
							WindInfo[0].RotateRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].RotateRandom );
					}
					case "RotateRandom_1" : {
						if( set_val != null ) {
							WindInfo[1].RotateRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].RotateRandom );
					}
					case "RotateRandom_2" : {
						if( set_val != null ) {
							WindInfo[2].RotateRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].RotateRandom );
					}
					case "RotateRandom_3" : {
						if( set_val != null ) {
							WindInfo[3].RotateRandom = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].RotateRandom );
					}

					case "RotateAnimSpeed_0" : {
						if( set_val != null ) {
							WindInfo[0].RotateAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[0].RotateAnimSpeed );
					}
					case "RotateAnimSpeed_1" : {
						if( set_val != null ) {
							WindInfo[1].RotateAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[1].RotateAnimSpeed );
					}
					case "RotateAnimSpeed_2" : {
						if( set_val != null ) {
							WindInfo[2].RotateAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[2].RotateAnimSpeed );
					}
					case "RotateAnimSpeed_3" : {
						if( set_val != null ) {
							WindInfo[3].RotateAnimSpeed = set_val.FloatValue;
						}
						return new Util.Param( WindInfo[3].RotateAnimSpeed );
					}

					case "IsApplyLocalWind" : {
						if( set_val != null ) {
							// While local wind is off, LateUpdate no longer rewrites the vertex
							// offsets or mWindRotate, so the values last written stay in effect.
							IsApplyLocalWind	= set_val.BoolValue;
						}
						return new Util.Param( IsApplyLocalWind );
					}

					case "IsApplyGlobalWind" : {
						if( set_val != null ) {
							IsApplyGlobalWind	= set_val.BoolValue;
						}
						return new Util.Param( IsApplyGlobalWind );
					}
			////////////////////////////////////////////////////
				//座標
				case "Position" : {
					if( set_val != null ) {
						Position	= set_val.Vector2Value;
					}
					return new Util.Param( new Vector2( Position.x, Position.y ) );
				}
				//スケール
				case "DrawScale" : {
					if( set_val != null ) {
						Scale = set_val.Vector2Value;
					}
					return new Util.Param( new Vector2( Scale.x, Scale.y ) );
				}
				//スクロール量
				case "ScrollAmount" : {
					if( set_val != null ) {
						ScrollAmount	= set_val.Vector2Value;
					}
					return new Util.Param( ScrollAmount );
				}
				//表示色
				case "Color" : {
					if( set_val != null ) {
						Color	= set_val.ColorValue;
					}
					return new Util.Param( new Color( Color.r, Color.g, Color.b, Color.a ) );
				}
			}
			return new Util.Param();
		}
	}
}
