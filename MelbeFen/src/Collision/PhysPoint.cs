/*
 * Gives an object a Rigidbody2D that falls under gravity each physics step, takes one-shot
 * set-speed and impulse requests, and has its velocity zeroed while force-stopped. Each frame,
 * Update casts a ray downward for a non-wall Floor to set IsAir and the contact floor, and turns
 * IsForceStopEntry into a one-frame stop. LateUpdate stores positions so MoveVector and
 * PreMoveVector give motion per frame. Subclasses set up the body in initialize_, which Awake
 * calls once the rigidbody exists.
 */
using UnityEngine;
using MelbeFen.Map;

namespace MelbeFen.Collision
{
	public class PhysPoint : MonoBehaviour
	{
		public bool IsDebugDraw;
		public Color DebugDrawColor = Color.yellow;

		// 重力
		public float Gravity = 0.98f;
		/// <summary>
		/// Multiplies Gravity, so 0 turns gravity off and a negative value pulls upward.
		/// </summary>
		public float GravityFactor = 1;

		//明示的に指定する移動ベクトルは、最終適用優先で色々動作を切って対応（FPS依存なので秒間に直して入力）
		public Vector2 SetSpeedRequest = Vector2.zero;
		/// <summary>
		/// Given in per-frame units and multiplied by 30 in FixedUpdate; a zero vector means no
		/// request.
		/// </summary>
		public Vector2 ImpulseRequest = Vector2.zero;

		// 1秒あたりのフレーム数
		protected static float cFrameInSecond = 30f;

		//有用な変数の取得==========================================
		private Rigidbody2D mRigidbody;

		// 接触している床。接触していないならnullのハズ
		protected Floor mContactFloor;

		//基本群（外部に提供） ================================================
		public Rigidbody2D getRigidbody()
		{
			return mRigidbody;
		}

		public Vector2 Speed
		{
			get
			{
				return mRigidbody.velocity;
			}
		}

		public Vector3 getPosition()
		{
			return transform.position;
		}

		public Vector3 getPrePosition()
		{
			return PrePosition;
		}

		public Vector3 Position
		{
			get
			{
				return transform.position;
			}
		}

		public Vector3 MoveVector
		{
			get
			{
				return Position - PrePosition;
			}
		}

		/// <summary>
		/// Holds the MoveVector from the previous LateUpdate, so last frame's direction can be read
		/// during Update.
		/// </summary>
		public Vector3 PreMoveVector { get; private set; }

		public Vector3 PrePosition { get; private set; } = Vector3.zero;

		//処理
		public void forceSetPos(Vector2 pos)
		{

			// Writes the position directly, unlike setPos, which uses MovePosition to move the
			// body during the next physics step.
			getRigidbody().position = pos;
		}

		public void forceSetPos(Vector3 pos)
		{
			getRigidbody().position = pos;
		}

		public void setPos(Vector2 pos)
		{
			getRigidbody().MovePosition(pos);
		}

		public void setPos(Vector3 pos)
		{
			getRigidbody().MovePosition(pos);
		}

		//関連するオブジェクトの取得
		public Floor getContactFloor()
		{
			return mContactFloor;
		}

		//足元の床の取得
		public Floor findGroundFloor()
		{
			int layer_mask = Layer.GetLayerMask(Layer.LayerId.Floor);   //床のみ　
			// The ray starts at the rigidbody position and is AirCheckRayLength long, which
			// defaults to 1.
			var hit = Physics2D.Raycast(getRigidbody().position, Vector2.down, AirCheckRayLength, layer_mask);
			if (hit.collider != null)
			{
				var floor = hit.collider.gameObject.GetComponent<Floor>();
				if (floor != null)
				{
					// Walls are skipped, so a body touching only a wall still counts as in the
					// air.
					if (floor.IsWall == false)
					{
						return floor;
					}
				}
			}
			return null;
		}

		public float AirCheckRayLength { get; protected set; } = 1f;

		public bool IsAir { get; private set; }

		public bool IsPreAir { get; private set; }

		/// <summary>
		/// True only on the first frame of ground contact after being in the air.
		/// </summary>
		public bool IsContactNow { get { return !IsAir && IsPreAir; } }

		public bool IsForceStop { get { return IsForceStopToggle || IsForceStopTemporary; } }

		public bool IsForceStopToggle { get; set; }

		public bool IsForceStopEntry { get; set; }
		public bool IsForceStopTemporary { get; private set; }

		//===============================================
		private void Awake()
		{
			mRigidbody = gameObject.AddComponent<Rigidbody2D>();
			// Called after the rigidbody is added and before Start, so subclasses can configure it
			// and add colliders.
			initialize_();
		}

		protected virtual void initialize_()
		{
		}

		protected virtual void Start()
		{
			PrePosition = transform.position;
		}

		protected virtual void FixedUpdate()
		{
			// While stopped, pending set-speed and impulse requests are kept and only applied once
			// the stop ends.
			if (IsForceStop)
			{
				mRigidbody.velocity = Vector2.zero;
			}
			else
			{
				//自由落下運動
				Vector2 velo = mRigidbody.velocity + new Vector2(0, GravityFactor * -Gravity * cFrameInSecond);
				// With Gravity 0.98, GravityFactor 1 and 30 frames per second, each step lowers
				// the vertical velocity by 29.4.
				mRigidbody.velocity = velo;


				// A set speed replaces the velocity, gravity included, and an impulse is then
				// added on top; both requests are used once and cleared.
				if (SetSpeedRequest != Vector2.zero)
				{
					getRigidbody().velocity = SetSpeedRequest * cFrameInSecond;
					SetSpeedRequest = Vector2.zero;
				}
				if (ImpulseRequest != Vector2.zero)
				{
					getRigidbody().velocity += ImpulseRequest * cFrameInSecond;
					ImpulseRequest = Vector2.zero;
				}
			}

		}


		protected virtual void Update()
		{
			//衝突検出が起きない場合は当たり判定で拾いたいので、衝突してから処理する
			mContactFloor = findGroundFloor();

			// IsPreAir is saved before IsAir is refreshed; otherwise IsContactNow could never be
			// true.
			IsPreAir = IsAir;
			IsAir = mContactFloor == null;

			// IsForceStopEntry must be set again every frame; each entry holds the stop for
			// exactly the next frame.
			bool preStop = IsForceStopEntry;
			IsForceStopEntry = false;
			IsForceStopTemporary = preStop;

			//デバッグ表示
			{
				if (IsDebugDraw)
				{
					//ポイント先が本来のポジションに見えてしまう
					MelbeFen.Graphics.Primitive.PrimitiveDrawer.AddSphere(Position, 3, DebugDrawColor);
				}
			}
		}

		protected virtual void LateUpdate()
		{
			//最後にFixedUpdate相当のMaterialに合わせる
			PreMoveVector = MoveVector;

			// Set in LateUpdate so MoveVector covers this whole frame's motion.
			PrePosition = transform.position;

		}
	}
}
