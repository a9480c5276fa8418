/*
 * FloorMgr owns the list of Floor components and the GameObjects that hold them. It creates floors
 * from the editor (entryFloor) or from binary or node data, and deletes them. While floors are
 * added, endpoints are snapped onto existing floor endpoints that lie within distance 4. Floors
 * saved into one stream come back in list order, and each one snaps only against floors loaded
 * before it. Queries then test a moving segment or a point against every floor, in list order.
 */
namespace MelbeFen.Map {
	using Debug = MelbeFen.Debug.Logger;
	using Math = MelbeFen.Math;
	using File = MelbeFen.File;
	using FileRawData = MelbeFen.File.RawData;

	public class FloorMgr {

		private System.Collections.Generic.List<Floor> mFloorList = new System.Collections.Generic.List<Floor>();

		public System.Collections.Generic.IReadOnlyList<Floor> FloorList{
			// A read-only wrapper around the live list, so later adds and removals show through
			// it.
			get{ return mFloorList.AsReadOnly();}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void initialize() {
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void update() {
		}

		/// <summary>
		/// 床の削除
		/// </summary>
		public void deleteFloor(Floor floor) {
			UnityEngine.Object.Destroy(floor.gameObject);
			// Destroy is deferred until the end of the frame, but the floor leaves the list at
			// once, so queries stop seeing it immediately.
			mFloorList.Remove(floor);
		}

		/// <summary>
		/// 床をすべて削除
		/// </summary>
		public void allDeleteFloor() {
			foreach (Floor c in mFloorList) {
				UnityEngine.Object.Destroy(c.gameObject);
			}
			mFloorList.Clear();
		}

		/// <summary>
		/// 引っかかり座標を取得
		/// ※補正座標が見つかれば真
		/// </summary>
		public bool adjustPoint(ref UnityEngine.Vector3 pos) {
			// The first floor in list order that has an endpoint strictly within 4 units wins, and
			// its start is checked before its end. Each floor's start and end form the only snap
			// targets.
			foreach (var f in mFloorList) {
				var pos1 = f.getPosition();
				var pos2 = f.getPosition() + f.getScaledVector();
				float ADJUST_MARGIN = 4.0f * 4.0f;
				// Positionチェック
				if ((pos - pos1).sqrMagnitude < ADJUST_MARGIN ) {
					pos = pos1;
					return true;
				}
				// 終点でチェック
				if ((pos - pos2).sqrMagnitude < ADJUST_MARGIN ) {
					pos = pos2;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 床の作成
		/// </summary>
		public void entryFloor(UnityEngine.Vector3 pos, UnityEngine.Vector3 vec) {
			UnityEngine.Vector3 pos2 = pos + vec;
			// This zero test runs before snapping, so a collapse caused by snapping is caught by
			// the later check.
			if (0 == vec.sqrMagnitude) {
				return;
			}
			if ( vec.sqrMagnitude < 3 * 3) {
				Debug.AddLog("MapEditor", "非常に短い床(長さ3以下)が設置されました");
				Debug.AddLog("MapEditor",pos);
			}
			// Example: pos (10,0) with vec (2,0) gives an end of (12,0). If an existing floor
			// starts at (11,0), both ends snap to (11,0) and no floor is created.
			if (adjustPoint(ref pos)) {
				Debug.AddLog("MapEditor", "点が近いので補正しました");
			}
			if (adjustPoint(ref pos2)) {
				Debug.AddLog("MapEditor", "点が近いので補正しました");
			}
			// Both ends may have snapped onto the same point.
			if (0 == (pos2 - pos).sqrMagnitude) {
				return;
			}
			// 床オブジェクトを生成してパラメータを放り込む
			UnityEngine.GameObject obj = new UnityEngine.GameObject("Floor");
			obj.transform.position  = pos; 
			Floor floor = obj.AddComponent<Floor>();
			// The vector is taken from the snapped ends, not from the vec that was passed in.
			floor.init(pos2 - pos);
			mFloorList.Add(floor);
		}

		/// <summary>
		/// データの読み込み(バイナリ)
		/// </summary>
		public void loadData(File.BinaryData data) {
			// 床をすべて削除
			allDeleteFloor();

			// 床の作成
			while (!data.IsEOF) {
				// Floor.loadData reads one full record, so the stream must hold whole records back
				// to back. A floor is added to the list only after it has loaded, so it never
				// snaps to itself.
				var floor = new UnityEngine.GameObject("Floor").AddComponent<Floor>();
				floor.loadData(data);
				mFloorList.Add(floor);
			}
		}

		/// <summary>
		/// データの保存(バイナリ)
		/// </summary>
		public void saveData(ref File.BinaryData data) {
			foreach (Floor c in FloorList) {
				c.saveData(ref data);
			}
		}

		/// <summary>
		/// データの読み込み(ノード)
		/// </summary>
		public void loadData(FileRawData data) {
			// 床をすべて削除
			allDeleteFloor();

			// Every top-level "FloorList" node is read, and each child of it becomes one floor.
			foreach (var n in data.getNode()) {
				if ("FloorList" == n.Name){
					foreach (var c in n.getChild()) {
						var floor = new UnityEngine.GameObject("Floor").AddComponent<Floor>();
						floor.loadData(c);
						mFloorList.Add(floor);
					}
				}
			}
		}
		/// <summary>
		/// データの保存(ノード)
		/// </summary>
		public void saveData(ref FileRawData data) {
			var node = new FileRawData.Node("FloorList");
			foreach (Floor c in FloorList) {
				c.saveData(ref node);
			}
			data.addNode(node);
		}

		public class HitInfo {
			public UnityEngine.Vector3 HitPosition = UnityEngine.Vector3.zero;
			/// <summary>
			/// -1 and zero are the values left in place when no hit is recorded.
			/// </summary>
			public float ContactAmount = -1.0f;
		}


		/// <summary>
		/// レイキャストで対象とする床の選び方
		/// </summary>
		public enum RayCastMode {
			cFirstHit = 0,
			cNearest = 1,
			cFarthest = 2,
		}

		/// <summary>
		/// 指定線分に引っかかった床を返却します
		/// 見つからなかったらnullを返却します
		/// </summary>
		public Floor rayCastFloor(ref HitInfo info, UnityEngine.Vector3 pos, UnityEngine.Vector3 vec, RayCastMode mode = RayCastMode.cFirstHit) {
			// In cFirstHit mode, collisionFloor writes into the caller's info object, so info must
			// not be null. The other modes replace info with a new object only for the chosen
			// floor.
			switch (mode) {
			case RayCastMode.cFirstHit:
				// リスト上で最初に引っかかったものが対象
				foreach (var floor in FloorList) {
					if (collisionFloor(ref info, floor, pos, vec)) {
						return floor;
					}
				}
				break;

			case RayCastMode.cNearest:
			{
				// 一番引っかかった床と自分の距離が近いものが対象
				Floor ret = null;
				// The strict < keeps the earliest floor in the list when two distances tie.
				var len = float.MaxValue;
				foreach (var floor in FloorList) {
					HitInfo nw_info = new HitInfo();
					if (collisionFloor(ref nw_info, floor, pos, vec)) {
						UnityEngine.Vector3 len_vec = nw_info.HitPosition - pos;
						if (len_vec.sqrMagnitude < len) {
							ret = floor;
							info = nw_info;
							len = len_vec.sqrMagnitude;
						}
					}
				}
				return ret;
			}

			case RayCastMode.cFarthest:
			{
				// 一番引っかかった床と自分の距離が遠いものが対象
				Floor ret = null;
				// Starting at 0 with a strict > means a hit at pos itself, which has distance 0,
				// is never chosen.
				float len = 0;
				foreach (var floor in FloorList) {
					HitInfo nw_info = new HitInfo();
					if (collisionFloor(ref nw_info, floor, pos, vec)) {
						UnityEngine.Vector3 len_vec = nw_info.HitPosition - pos;
						if (len_vec.sqrMagnitude > len) {
							ret = floor;
							info = nw_info;
							len = len_vec.sqrMagnitude;
						}
					}
				}
				return ret;
			}
			}
			return null;
		}

		/// <summary>
		/// 指定線分で指定床を貫通したかどうかを判定
		/// </summary>
		public bool collisionFloor(ref HitInfo info, Floor floor, UnityEngine.Vector3 pos, UnityEngine.Vector3 vec) {
			// before_op and after_op are the Math.dotProduct of each end of the moving segment,
			// taken relative to the floor's start, with the floor normal. A product below zero
			// means they have opposite signs; a value of exactly 0 at either end does not count.
			var before_pos = pos                                  - floor.getPosition();
			var after_pos  = pos + vec                            - floor.getPosition();
			var before_op  = Math.dotProduct(before_pos, floor.getNormal());
			var after_op   = Math.dotProduct(after_pos,  floor.getNormal());
			// 貫通
			if (before_op * after_op < 0) {
				// The fraction along vec where the sign changes. For example, before_op 3 and
				// after_op -1 give 3/4 = 0.75.
				var amount = UnityEngine.Mathf.Abs(before_op) / (UnityEngine.Mathf.Abs(before_op) + UnityEngine.Mathf.Abs(after_op));
				var cross_p = pos + vec * amount;
				// The crossing point projected onto the unit direction must fall within [0, size],
				// so crossings of the infinite line beyond the segment's ends are rejected.
				var c_prod = Math.dotProduct(cross_p - floor.getPosition(), floor.getVector());
				if (0 <= c_prod && c_prod <= floor.getSize()) {
					// ContactAmount is after_op, the end point's value against the normal, which
					// is past zero on the far side.
					info.ContactAmount = after_op;
					info.HitPosition = cross_p;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定座標と指定床の衝突判定
		/// </summary>
		public bool collisionFloor(Floor floor, UnityEngine.Vector3 pos, System.Single margin) {
			var before_pos = pos                        - floor.getPosition();
			var before_op  = Math.dotProduct(before_pos, floor.getNormal());
			// 床自身と衝突
			if (margin > UnityEngine.Mathf.Abs(before_op)) {
				// Accepts points within margin of the line and up to margin beyond either end. A
				// margin of 0 or less never matches, because it cannot exceed an absolute value.
				var c_prod = Math.dotProduct(before_pos, floor.getVector());
				if (-margin <= c_prod && c_prod <= floor.getSize() + margin) {
					return true;
				}
			}
			return false;
		}

	}

}
