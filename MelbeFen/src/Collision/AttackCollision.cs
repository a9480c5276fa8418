/*
 * Hit area for attacks built on CollisionRigidBody. Each instance takes an Id from a static
 * counter shared by all instances, so the first Id is 1. It can also expire after Life frames and
 * derive Vector from its movement each frame.
 */
using UnityEngine;

namespace MelbeFen.Collision
{
	public class AttackCollision : CollisionRigidBody
	{
		protected override void Awake()
		{
			base.Awake();

			Id = System.Threading.Interlocked.Increment(ref sCollisionId);
		}

		protected override void Update()
		{
			// This must run before base.Update, which copies Position into PrePosition.
			if (IsAutoVector)
			{
				Vector = Position - PrePosition;
			}

			base.Update();

			// For example, Life 3 destroys the object on the third Update. A Life of -1 or 0 never
			// counts down.
			if (0 < Life)
			{
				--Life;

				if (Life == 0)
				{
					Destroy(gameObject);
				}
			}

			if (IsDebugDraw)
			{
				Graphics.Primitive.PrimitiveDrawer.AddLine(Position, Position + new Vector3(Vector.x, Vector.y), Color.yellow);
			}
		}

		// 寿命。0以下で無効
		public int Life { get; set; } = -1;

		// ユニークなID
		public int Id { get; private set; } = -1;

		public int Team { get; set; } = -1;

		// 攻撃力
		public float Damage { get; set; }

		// ベクトル
		public Vector2 Vector { get; set; } = Vector2.zero;
		public bool IsAutoVector { get; set; }

		// カウンター
		private static int sCollisionId = 0;
	}
}
