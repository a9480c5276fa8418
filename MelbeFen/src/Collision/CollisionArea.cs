/*
 * Hit area that reports through triggers. Awake adds a kinematic Rigidbody2D on the Collision
 * layer. Setting Shape creates the matching 2D collider as a trigger, sized from Size. Each Update
 * stores PrePosition and then syncs the rigidbody to the transform, so moving the transform moves
 * the area. Trigger events pass isEndableHit_ checks through isEnableHit_ to the Enter, Stay and
 * Exit callbacks; any result other than Through goes to the other body's matching return callback.
 */
using UnityEngine;

namespace MelbeFen.Collision
{
	/// <summary>
	/// 当たり判定システムで登録すべきコンポーネント。
	/// </summary>
	public class CollisionRigidBody : MonoBehaviour
	{
		public bool IsDebugDraw = false;
		public Color DebugDrawColor = new Color(1, 0, 0, 0.25f);

		private Rigidbody2D mRigidbody;

		private Collider2D mCollider;


		//座標操作系==================================================

		public Vector3 Position
		{
			// Writes both the rigidbody and the transform, so the sync in the next Update keeps
			// the new value.
			set
			{
				mRigidbody.position = value;

				transform.position = value;
			}
			get
			{
				return mRigidbody.position;
			}
		}
		public Vector3 PrePosition { get; private set; } = Vector3.zero;

		public Vector3 Offset
		{
			// Position relative to the parent transform.
			set
			{
				transform.localPosition = value;
			}
			get
			{
				return transform.localPosition;
			}
		}



		//有効か==================
		public bool IsValid
		{
			set
			{
				// Stored even with no collider yet; Shape applies it when it creates one.
				_IsValid = value;

				if (mCollider)
				{
					mCollider.enabled = IsValid;
				}
			}
			get
			{
				return _IsValid;
			}
		}
		private bool _IsValid = true;

		public GameObject Parent { get; set; }

		//最接近点の取得
		public bool GetClosestPoint(ref Vector3 closest_pos, Vector3 base_pos)
		{
			// Returns false with a zero point when no shape has been set.
			if (mCollider != null)
			{
				closest_pos = mCollider.ClosestPoint(base_pos);
				return true;
			}
			else
			{
				closest_pos = Vector3.zero;
				return false;
			}
		}

		//====================
		//形状＆サイズ==================================================
		public ShapeId Shape
		{
			get
			{
				return _Shape;
			}
			set
			{
				//初期化
				if (mCollider)
				{
					switch (_Shape)
					{
						case ShapeId.Rect:
							Destroy(mCollider);
							break;
						case ShapeId.Capsule:
							Destroy(mCollider);
							break;
						case ShapeId.Circle:
							Destroy(mCollider);
							break;
					}

					mCollider = null;
				}

				_Shape = value;
				switch (Shape)
				{
					case ShapeId.Rect:
						mCollider = gameObject.AddComponent<BoxCollider2D>();
						break;
					case ShapeId.Capsule:
						mCollider = gameObject.AddComponent<CapsuleCollider2D>();
						break;
					case ShapeId.Circle:
						mCollider = gameObject.AddComponent<CircleCollider2D>();
						break;
				}

				if (mCollider)
				{
					// Always a trigger, so contacts arrive through OnTrigger methods instead of
					// blocking movement.
					mCollider.isTrigger = true;
					mCollider.enabled = IsValid;
					applySize_();
				}
			}
		}

		public Vector2 Size
		{
			set
			{
				// Stored even before a shape exists, and applied once Shape creates the collider.
				_Size = value;
				applySize_();
			}
			get
			{
				return _Size;
			}
		}

		private Vector2 _Size = Vector2.zero;

		private ShapeId _Shape;

		private void applySize_()
		{
			// Does nothing until a shape is set; Circle uses only Size.x as radius.
			// The current collider, not GetComponent, which can still return one pending destroy.
			switch (Shape)
			{
				case ShapeId.Rect:
					((BoxCollider2D)mCollider).size = Size;
					break;
				case ShapeId.Capsule:
					((CapsuleCollider2D)mCollider).size = Size;
					break;
				case ShapeId.Circle:
					((CircleCollider2D)mCollider).radius = Size.x;
					break;
			}
		}

		//==========================================================================================
		//Unity
		protected virtual void OnDestroy()
		{
			// Turns the collider off while the object is being destroyed.
			IsValid = false;
		}

		protected virtual void Awake()
		{
			mRigidbody = gameObject.AddComponent<Rigidbody2D>();
			mRigidbody.freezeRotation = true;//回転しない
			// Kinematic, so physics never moves it; its position comes from the transform in each
			// Update.
			mRigidbody.isKinematic = true;	//キネマチック

			gameObject.layer = (int)Layer.LayerId.Collision;
		}

		protected virtual void Start()
		{
			// Seeds PrePosition with a real position before the first Update.
			mRigidbody.position = transform.position;


			PrePosition = Position;
		}

		protected virtual void Update()
		{
			// PrePosition must take the previous position before the rigidbody is synced from the
			// transform.
			PrePosition = Position;
			mRigidbody.position = transform.position;

			//デバッグ表示
			if (IsDebugDraw)
			{
				switch (Shape)
				{
					case ShapeId.Rect:
						Graphics.Primitive.PrimitiveDrawer.AddCube(Position, Size, DebugDrawColor);
						break;

					case ShapeId.Capsule:
						// A capsule is drawn as a sphere of radius Size.x, not its true outline.
						Graphics.Primitive.PrimitiveDrawer.AddSphere(Position, Size.x, DebugDrawColor);
						break;

					case ShapeId.Circle:
						Graphics.Primitive.PrimitiveDrawer.AddSphere(Position, Size.x, DebugDrawColor);
						break;
				}
			}
		}


		// 有効な衝突判定であるか判定/
		protected virtual bool isEnableHit_(CollisionRigidBody receiver, Collider2D other)
		{
			// The base class accepts every contact. The receiver is always this in the calls
			// below.
			return true;
		}

		protected virtual void OnTriggerEnter2D(Collider2D collider)
		{
			if (!isEnableHit_(this, collider)) return;

			// For example, a Success result sends (this, Success) to the other body's
			// TriggerEnterReturnCallback. Through stops here, as does a body with no
			// CollisionRigidBody.
			var result = TriggerEnterCallback(collider);
			if (result != CallbackResult.Through)
			{
				//自信を送った相手にも送るケース
				var other = collider.gameObject.GetComponent<CollisionRigidBody>();
				if (other)
				{
					other.TriggerEnterReturnCallback(this, result);
				}
			}
		}

		protected virtual void OnTriggerStay2D(Collider2D collider)
		{
			if (!isEnableHit_(this, collider)) return;

			var result = TriggerStayCallback(collider);
			if (result != CallbackResult.Through)
			{
				//自信を送った相手にも送るケース
				var other = collider.gameObject.GetComponent<CollisionRigidBody>();
				if (other)
				{
					other.TriggerStayReturnCallback(this, result);
				}
			}
		}

		protected virtual void OnTriggerExit2D(Collider2D collider)
		{
			if (!isEnableHit_(this, collider)) return;

			var result = TriggerExitCallback(collider);
			if (result != CallbackResult.Through)
			{
				//自信を送った相手にも送るケース
				var other = collider.gameObject.GetComponent<CollisionRigidBody>();
				if (other)
				{
					other.TriggerExitReturnCallback(this, result);
				}
			}
		}

		/// <summary>
		/// コールバック結果
		/// </summary>
		public enum CallbackResult
		{
			Success = 0,		//成功
			Failed = 1,			//失敗
			Through = 2,		//無視
		}

		/// <summary>
		/// 衝突時１コールバック（相手に送信）
		/// </summary>
		public delegate CallbackResult TriggerCallbackFunc(Collider2D collider);
		/// <summary>
		/// The defaults return Through, so nothing is sent back until a callback is set.
		/// </summary>
		public TriggerCallbackFunc TriggerEnterCallback { get; set; } = (Collider2D collider) =>
		{
			return CallbackResult.Through;
		};
		public TriggerCallbackFunc TriggerStayCallback { get; set; } = (Collider2D collider) =>
		{
			return CallbackResult.Through;
		};
		public TriggerCallbackFunc TriggerExitCallback { get; set; } = (Collider2D collider) =>
		{
			return CallbackResult.Through;
		};

		/// <summary>
		/// 衝突時２コールバック（自信に送信）
		/// </summary>
		public delegate void TriggerReturnCallbackFunc(CollisionRigidBody receiver, CallbackResult result);
		/// <summary>
		/// The return callbacks do nothing by default.
		/// </summary>
		public TriggerReturnCallbackFunc TriggerEnterReturnCallback { get; set; } = (CollisionRigidBody receiver, CallbackResult result) =>
		{
		};

		public TriggerReturnCallbackFunc TriggerStayReturnCallback { get; set; } = (CollisionRigidBody col, CallbackResult result) =>
		{

		};

		public TriggerReturnCallbackFunc TriggerExitReturnCallback { get; set; } = (CollisionRigidBody col, CallbackResult result) =>
		{

		};
	}


	/// <summary>
	/// 当たり判定の形状
	/// </summary>
	public enum ShapeId
	{
		None = 0,
		Circle = 1,					///< 円
		Capsule = 2,					///< カプセル
		Rect = 3,						///< 矩形

	};
}
