/*
 * Each Floor is one straight floor segment that starts at the GameObject's position and runs along
 * a stored direction for a stored length. An EdgeCollider2D matching the segment is created in
 * Awake and rebuilt by setVector. When IsThrough is set, a one-way PlatformEffector2D is added. A
 * floor can be loaded and saved in two forms: a fixed-order binary record and a named-child node.
 * On load, both the start point and the end point are snapped through
 * MapMgr.instance.FloorMgr.adjustPoint before the vector is applied.
 */
namespace MelbeFen.Map {

	using Debug = MelbeFen.Debug.Logger;
	using XYFloat = System.Single;
	using File = MelbeFen.File;
	using FileRawData = MelbeFen.File.RawData;

	/// <summary>
	/// 床クラス
	/// </summary>
	public class Floor : UnityEngine.MonoBehaviour {

		// 定数
		private const XYFloat cFrictionDefault   = 0.9f;     // 摩擦力のデフォルト値
		private const bool    cIsThroughDefault  = false;   // すり抜けるかどうかの初期値
		/// <summary>
		/// Binary fields are stored as signed 4-byte integers scaled by this value, so 1.23456
		/// saves as 12345 and loads back as 1.2345; anything finer is truncated.
		/// </summary>
		private const XYFloat cPrecision         = 10000f;  // 保存時の精度

		// メンバー
		private UnityEngine.Vector3   mFloor        = UnityEngine.Vector3.zero;
		/// <summary>
		/// Set by setVector to the direction turned a quarter turn as (y, -x): a direction of (1,0)
		/// gives (0,-1). Its z is never assigned, so it stays 0.
		/// </summary>
		private UnityEngine.Vector3   mNormal       = UnityEngine.Vector3.zero;
		/// <summary>
		/// Length of the segment, kept apart from mFloor because setVector normalizes mFloor to
		/// unit length.
		/// </summary>
		private XYFloat               mSize         = 1.0f;
		private XYFloat               mFriction     = cFrictionDefault;
		private bool                  mIsThrough    = cIsThroughDefault;

		private UnityEngine.EdgeCollider2D     mCollider	            = null;
		/// <summary>
		/// Exists only while IsThrough is true; the IsThrough setter adds and removes it.
		/// </summary>
		private UnityEngine.PlatformEffector2D mPlatformEffector2D	= null;

		/// <summary>
		/// プロパティ
		/// </summary>
		public bool IsThrough {
			set {
				// Setting true a second time adds nothing, because the effector is created only
				// when none exists. The collider's usedByEffector flag is set in Awake, so the
				// effector takes effect on that collider.
				if (value) {
					if (null == mPlatformEffector2D) {
						mPlatformEffector2D = gameObject.AddComponent<UnityEngine.PlatformEffector2D>();
						mPlatformEffector2D.enabled = true;
						mPlatformEffector2D.useOneWay = true;
						// An arc of 180 makes the surface solid from one side only, and
						// colliderMask limits the effect to the Character layer.
						mPlatformEffector2D.surfaceArc = 180.0f;
						mPlatformEffector2D.colliderMask = Collision.Layer.GetLayerMask(Collision.Layer.LayerId.Character);
					}
				} else {
					if (null != mPlatformEffector2D) {
						mPlatformEffector2D.enabled = false;
						// Clearing the field right away lets a later true create a new effector,
						// even though Destroy only removes the component at the end of the frame.
						UnityEngine.Object.Destroy(mPlatformEffector2D);
						mPlatformEffector2D = null;
					}
				}
				mIsThrough = value;
			}
			get {
				return mIsThrough;
			}
		}

		public bool IsWall {
			get {
				// True when the direction is closer to vertical: (0.6,0.8) is a wall, (0.8,0.6) is
				// not, and at exactly 45 degrees it is not.
				return UnityEngine.Mathf.Abs(mFloor.x) < UnityEngine.Mathf.Abs(mFloor.y);
			}
		}
		
		/// <summary>
		/// データの読み込み(バイナリ)
		/// </summary>
		public void loadData(File.BinaryData data) {
			// 位置
			UnityEngine.Vector3 pos = new UnityEngine.Vector3();
			// The record holds eight signed 4-byte values (position xyz, direction xyz, size,
			// friction) and then one byte for IsThrough, in the same order that saveData writes
			// them.
			pos.x = (data.readSigned4byte() / cPrecision);
			pos.y = (data.readSigned4byte() / cPrecision);
			pos.z = (data.readSigned4byte() / cPrecision);
			MapMgr.instance.FloorMgr.adjustPoint(ref pos);
			transform.position = pos;

			// ベクター
			XYFloat vx	= (data.readSigned4byte() / cPrecision);
			XYFloat vy	= (data.readSigned4byte() / cPrecision);
			XYFloat vz	= (data.readSigned4byte() / cPrecision);
			XYFloat size = (data.readSigned4byte() / cPrecision);

			// The end point is rebuilt from the unit direction times the length, so it can be
			// snapped separately. For example, pos (10,0,0), direction (0.6,0.8,0) and size 5 give
			// an end of (13,4,0).
			var vec = pos + new UnityEngine.Vector3(vx, vy, vz) * size;
			MapMgr.instance.FloorMgr.adjustPoint(ref vec);
			// The vector is taken after both ends are snapped, so the stored length and direction
			// may differ from the values that were read.
			setVector(vec - pos);

			// 摩擦係数
			mFriction = (data.readSigned4byte() / cPrecision);

			// すり抜けるかどうか
			IsThrough = (data.readUnSigned1byte() == 1);
		}

		/// <summary>
		/// データの保存(バイナリ)
		/// </summary>
		public void saveData(ref File.BinaryData data) {
			// 位置
			UnityEngine.Vector3 pos = transform.position;
			// The (int) cast truncates toward zero, so -1.23456 is written as -12345.
			data.writeSigned4byte((int)(pos.x * cPrecision));
			data.writeSigned4byte((int)(pos.y * cPrecision));
			data.writeSigned4byte((int)(pos.z * cPrecision));

			// ベクター
			data.writeSigned4byte((int)(getVector().x * cPrecision));
			data.writeSigned4byte((int)(getVector().y * cPrecision));
			data.writeSigned4byte((int)(getVector().z * cPrecision));
			data.writeSigned4byte((int)(mSize * cPrecision));

			// 摩擦係数
			data.writeSigned4byte((int)(mFriction * cPrecision));

			// すり抜けるかどうか
			data.writeUnSigned1byte(IsThrough ? 1 : 0);
		}

		/// <summary>
		/// データの読み込み(ノード)
		/// </summary>
		public void loadData(FileRawData.Node node) {
			// Children with unknown names are skipped. Any missing child leaves its field
			// unchanged, which on a newly added component means the defaults and no vector set.
			foreach (var c in node.getChild()) {
				switch (c.Name) {
				case "Position":
				{
					var pos = c.getValue<UnityEngine.Vector3>();
					MapMgr.instance.FloorMgr.adjustPoint(ref pos);
					transform.position = pos;
				}
					break;

				case "Vector":
				{
					var vec = c.getValue<UnityEngine.Vector3>();
					var dir = new UnityEngine.Vector3(vec.x, vec.y, 0);
					// In this form the z of "Vector" carries the length, not a direction
					// component, so the direction is always flat in z.
					var size = vec.z;
					setVector(dir * size);
				}
					break;

				case "Friction":
					mFriction = c.getValue<XYFloat>();
					break;

				case "IsThrough":
					IsThrough = c.getValue<bool>();
					break;
				}
			}
		}

		/// <summary>
		/// データの保存(ノード)
		/// </summary>
		public void saveData(ref FileRawData.Node node) {
			// The matching loadData reads one of these "Floor" children. Only x and y of the
			// direction are written, so any z part of the direction is lost.
			var n = node.addChild("Floor");
			n.addChild("Position", transform.position);
			UnityEngine.Vector3 vec = new UnityEngine.Vector3();
			vec.x = mFloor.x;
			vec.y = mFloor.y;
			vec.z = mSize;
			n.addChild("Vector", vec);
			// Friction and IsThrough are written only when they differ from their defaults. A node
			// without them loads back to the same values.
			if ( cFrictionDefault != mFriction ){
				n.addChild("Friction",mFriction);
			}
			if ( IsThrough ){
				n.addChild("IsThrough",IsThrough);
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void init(UnityEngine.Vector3 vec) {
			// IsThrough is not reset here and keeps its current value.
			setVector(vec);
			mFriction     = cFrictionDefault;

		}

		/// <summary>
		/// ベクター
		/// </summary>
		public void setVector(UnityEngine.Vector3 vec) {
			// The collider's points are local to the GameObject, so the edge runs from its
			// position to position + vec. mCollider must already exist; Awake guarantees this.
			mCollider.points = new UnityEngine.Vector2[]{UnityEngine.Vector3.zero, vec};
			mFloor = vec;
			mSize = mFloor.magnitude;
			// A zero vector leaves mSize at 0 and the direction at zero, so the normal is zero
			// too.
			mFloor.Normalize();
			mNormal.x = mFloor.y;
			mNormal.y = -mFloor.x;
		}

		public UnityEngine.Vector3 getVector() {
			return mFloor;
		}

		public UnityEngine.Vector3 getNormal() {
			return mNormal;
		}

		public UnityEngine.Vector3 getPosition() {
			return transform.position;
		}

		public UnityEngine.Vector3 getScaledVector() {
			return getVector() * getSize();
		}

		/// <summary>
		/// サイズ
		/// </summary>
		public XYFloat getSize() {
			return mSize;
		}

		/// <summary>
		/// 摩擦係数
		/// </summary>
		public XYFloat getFriction() {
			return mFriction;
		}

		// Unityのイベント(生成時)
		private void Awake() {
			// Unity runs Awake inside AddComponent on an active GameObject. Because of this, the
			// collider exists before FloorMgr calls init or loadData on the new component.
			mCollider = gameObject.AddComponent<UnityEngine.EdgeCollider2D>();
			gameObject.layer = (int)Collision.Layer.LayerId.Floor;
			mCollider.usedByEffector = true;
		}

		// Unityのイベント(初期フレーム)
		private void Start() {
		
		}
	
		// Unityのイベント(毎フレーム)
		private void Update() {
		
		}

	}

}
