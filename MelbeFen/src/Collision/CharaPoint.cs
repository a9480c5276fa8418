/*
 * Physics point for a movable character. FixedUpdate turns MoveHorizon, ExtMoveHorizon and
 * JumpRequest into a Rigidbody2D velocity, using raycasts on the Floor layer chosen by State.
 * Update moves State between Normal, GroundMove and Jump from the air check. Speeds are distances
 * per frame; FixedUpdate multiplies them by cFrameInSecond to get a velocity, and VelocityVector
 * divides back. IsFall moves the object to the CharacterTrough layer and lets it drop through
 * floors marked IsThrough.
 */
using UnityEngine;
using MelbeFen.Map;

namespace MelbeFen.Collision
{
	/// <summary>
	/// 移動可能なキャラのポイント
	/// </summary>
	public class CharaPoint : PhysPoint
	{
		//設定==================================
		// 横移動
		public float MoveHorizon;

		// 横移動の追加値（AIと入力で別で扱い、最後に代入する）
		public float ExtMoveHorizon;

		// ジャンプ
		public float JumpRequest;

		// 落下
		public bool IsFall
		{
			// The layer change also changes which layer pairs Layer.Setup tells Physics2D to
			// ignore.
			set
			{
				if (value)
				{
					gameObject.layer =(int)Layer.LayerId.CharacterTrough;
				}
				else
				{
					gameObject.layer =(int)Layer.LayerId.Character;
				}
				mIsFall = value;
			}
			get
			{
				return mIsFall;
			}
		}
		public bool mIsFall;


		// 着陸前の判定
		public bool IsPrepareLanding = false;
		/// <summary>
		/// True while in any state but Jump, or when the Jump branch of FixedUpdate predicted a
		/// landing this step.
		/// </summary>
		public bool IsLanding
		{
			get
			{
				return IsPrepareLanding || State != StateKind.Jump;
			}
		}

		// 自由移動モード
		public bool IsFreeMove = false;

		//状態
		public enum StateKind
		{
			Normal = 0,
			GroundMove = 1,
			Jump = 2
		};

		/// <summary>
		/// True when any upward request is pending: a set speed, an impulse or a jump.
		/// </summary>
		public bool IsRequestFly
		{
			get
			{
				return 0 < SetSpeedRequest.y || 0 < ImpulseRequest.y || 0 < JumpRequest;
			}
		}

		// ステート
		public StateKind State { get; private set; }
		public StateKind CurrentStateForDebug;



		protected Collider2D mCollider;

		/// <summary>
		/// Gives the distance moved per frame, the inverse of how FixedUpdate builds the velocity.
		/// </summary>
		public Vector2 VelocityVector
		{
			get
			{
				return getRigidbody().velocity / cFrameInSecond;
			}
		}

		// 当たり判定を取る
		public RaycastHit2D checkFloorCollision(Vector2 vec, float length_extend = 0)
		{
			int layer_mask = Layer.GetLayerMask(Layer.LayerId.Floor);	//床のみ　
			// vec sets both the direction and the length of the probe; length_extend adds to that
			// length.
			var hit = Physics2D.Raycast(getPosition(), vec, vec.magnitude + length_extend, layer_mask);
			return hit;
		}

		// 指定方向へのvecの座標の最近接点を取得
		public void moveContactToFloor(Vector2 vec, float length_extend = 0)
		{
			var hit = checkFloorCollision(vec, length_extend);
			if (hit)
			{
				// The body moves only when the ray hits, and then straight to the hit point.
				getRigidbody().MovePosition(hit.point);
			}
		}

		protected override void initialize_()
		{
			base.initialize_();

			// A new material for each character, so setting bounciness does not change a material
			// shared by others.
			getRigidbody().sharedMaterial = new PhysicsMaterial2D();	//キャラだけ作成する
			getRigidbody().sharedMaterial.bounciness = 0;	//跳ねない
			getRigidbody().constraints = RigidbodyConstraints2D.FreezeRotation;
			getRigidbody().collisionDetectionMode = CollisionDetectionMode2D.Continuous;	//すり抜け判定を拡大

			// The radius below becomes 3 - 2 = 1, so the 3-unit downward checks reach 2 units past
			// the circle's edge.
			AirCheckRayLength = 3;

			var circle_collider = gameObject.AddComponent<CircleCollider2D>();
			circle_collider.radius = AirCheckRayLength - 2;
			mCollider = circle_collider;

			gameObject.layer = (int)Layer.LayerId.Character;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			// Skips all movement, leaving the velocity and pending requests as they were.
			if (IsForceStop)
			{
				return;
			}

			//特殊モードでは移動デ=たの計算をスキップする
			if (!IsFreeMove)
			{
				//移動状況の算出
				float move_speed = MoveHorizon + ExtMoveHorizon;
				// Example: MoveHorizon 0.5 plus ExtMoveHorizon 0 gives 0.5 per frame, multiplied
				// by cFrameInSecond into a velocity.
				float speed_x = move_speed * cFrameInSecond;
				float speed_y = Speed.y;


				//状態に応じて処理を切り替える
				if (move_speed != 0)
				{
					// Only Normal and GroundMove swap here; Jump is left for Update to end on
					// landing.
					if (State == StateKind.Normal)
					{
						State = StateKind.GroundMove;
					}
				}
				else
				{
					if (State == StateKind.GroundMove)
					{
						State = StateKind.Normal;
					}
				}

				// Cleared on each step; only the Jump branch below can set it again.
				IsPrepareLanding = false;
				switch (State)
				{
					// Standing still: a floor within AirCheckRayLength below stops all motion. On
					// a wall floor, the body instead gets the velocity that covers the gap to the
					// hit point in one frame.
					case StateKind.Normal:
						{
							int layer_mask = Layer.GetLayerMask(Layer.LayerId.Floor);

							var pos = getRigidbody().position;
							var hit = Physics2D.Raycast(pos, Vector2.down, AirCheckRayLength, layer_mask);
							if (hit.collider != null)
							{
								speed_x = 0;
								speed_y = 0;

								var floor = hit.collider.gameObject.GetComponent<Floor>();
								if (floor != null)
								{
									if (floor.IsWall)
									{
										Vector2 result = hit.point - getRigidbody().position;
										speed_x = result.x * cFrameInSecond;
										speed_y = result.y * cFrameInSecond;
									}
								}
							}
						}
						break;
					// Casts move_speed ahead. On a hit, it casts up from the point ahead to climb
					// the step; with no hit, it casts down from that point to follow the floor.
					// Either second hit sets the velocity that reaches that point in one frame. If
					// neither cast hits, speed_x stays and speed_y stays at Speed.y.
					case StateKind.GroundMove:
						{
							int layer_mask = Layer.GetLayerMask(Layer.LayerId.Floor);

							float length = Mathf.Abs(move_speed);
							var vec = new Vector2(move_speed, 0);
							var pos = getRigidbody().position;
							var hit = Physics2D.Raycast(pos, vec, length, layer_mask);
							if (hit.collider != null)
							{
								//進行方向に壁があった
								//登るベクトルを取る
								pos = pos + vec;
								vec = Vector2.up * Mathf.Abs(length);

								hit = Physics2D.Raycast(pos, vec, length, layer_mask);
								if (hit.collider != null)
								{
									Vector2 result = hit.point - getRigidbody().position;
									speed_x = result.x * cFrameInSecond;
									speed_y = result.y * cFrameInSecond;
								}
							}
							else
							{
								//壁はなかったが
								pos = pos + vec;
								vec = Vector2.down * Mathf.Abs(length);
								hit = Physics2D.Raycast(pos, vec, length, layer_mask);
								if (hit.collider != null)
								{
									Vector2 result = hit.point - getRigidbody().position;
									speed_x = result.x * cFrameInSecond;
									speed_y = result.y * cFrameInSecond;
								}
							}

						}
						break;
					case StateKind.Jump:
						{
							int layer_mask = Layer.GetLayerMask(Layer.LayerId.Floor);	//床のみ　//floorはwallも含んでいる

							// The probe follows this frame's expected move: its y is the current
							// fall per frame plus one step of gravity.
							Vector2 vec = new Vector2(move_speed, VelocityVector.y + (Gravity * GravityFactor));
							var pos = getRigidbody().position;
							RaycastHit2D hit = Physics2D.Raycast(pos, vec, vec.magnitude, layer_mask);
							if (hit.collider != null)
							{
								//進行方向に壁があった（当たり判定を修正して、当たり判定として使える）
								//法線方向から接触座標を算出する
								var floor = hit.collider.gameObject.GetComponent<Floor>();
								if (floor != null)
								{
									if (floor.IsWall)
									{
										// The normal is flipped whenever its y is positive.
										// cross_point starts as the next position and is
										// overwritten by Math.getCrossPoint. The velocity then
										// covers cross_point minus the previous position in one
										// frame.
										Vector3 nv = floor.getVector();
										if (0 < nv.y)
										{
											nv = nv * -1;
										}

										Vector2 pre_pos = getRigidbody().position;
										Vector2 now_pos = getRigidbody().position + VelocityVector;

										Vector3 cross_point = now_pos;
										Math.getCrossPoint(
											ref cross_point,
											now_pos,
											new Vector3(pre_pos.x, now_pos.y),
											hit.point,
											new Vector3(hit.point.x, hit.point.y) + nv * floor.getSize() * 1.5f
										);

										Vector3 result = cross_point - new Vector3(pre_pos.x, pre_pos.y);
										speed_x = result.x * cFrameInSecond;
										speed_y = result.y * cFrameInSecond;
									}
								}
							}


							// Only while falling, the ray reaches AirCheckRayLength plus twice the
							// fall per frame. For example, falling 0.5 per frame probes 3 + 1 = 4
							// units.
							if (getRigidbody().velocity.y < 0)
							{
								//来るときは衝突優退避
								float down = 2 * -getRigidbody().velocity.y / cFrameInSecond;

								hit = Physics2D.Raycast(pos, Vector2.down, AirCheckRayLength + down, layer_mask);
								if (hit.collider != null)
								{
									//着陸する直前の検出（これからの計算で地面にめり込みが起きると予想したら、次の床の位置から着陸しているまたは、通り抜け床メッセージを送付）
									var floor = hit.collider.gameObject.GetComponent<Floor>();
									if (floor != null)
									{
										if (!floor.IsWall)
										{
											IsPrepareLanding = true;
										}

										// A through floor never counts as a landing while IsFall
										// is set, so the character drops past it.
										if (floor.IsThrough && IsFall)
										{
											//床を通過する場合は、着陸させない
											IsPrepareLanding = false;
										}
									}
								}
							}


						}
						break;
				}
				//処理
				if (JumpRequest > 0)
				{
					// A jump overrides the velocity the state branch chose, enters Jump at once
					// and consumes the request.
					speed_y = JumpRequest * cFrameInSecond;
					State = StateKind.Jump;
					JumpRequest = 0;
				}

				var velo = new Vector2(speed_x, speed_y);
				getRigidbody().velocity = velo;
			}
			else
			{
				// Requests are dropped in free-move mode, so none fires when the mode ends.
				JumpRequest = 0;
			}
		}



		protected override void Update()
		{
			// Normal and GroundMove become Jump when IsAir is set. Jump ends only on the ground
			// with no upward PreMoveVector.
			base.Update();

			//移動ベクトルに応じてキャラのステータスを更新
			switch (State)
			{
				case StateKind.Normal:
				case StateKind.GroundMove:
					// Input smaller than 1 is zeroed on the ground, so 0.4 becomes 0.
					// ExtMoveHorizon is left as it is.
					if (Mathf.Abs(MoveHorizon) < 1)
					{
						MoveHorizon = 0;
					}

					if (IsAir)
					{
						//床につかんでいない
						State = StateKind.Jump;
					}

					break;
				case StateKind.Jump:
					if (!IsAir && PreMoveVector.y <= 0)
					{
						//床についた
						if (MoveHorizon + ExtMoveHorizon != 0)
						{
							State = StateKind.GroundMove;
						}
						else
						{
							State = StateKind.Normal;
						}
					}
					break;
			}

			//特殊ケースとして、MoveVectorの対象外で床と触れてしまっている場合（生成したフレームのみ）は、ここで解決する
			if (mContactFloor && IsFall && mContactFloor.IsThrough)
			{
				State = StateKind.Jump;
				// Clearing the floor stops this check from firing again on the next frame.
				mContactFloor = null;
			}
			CurrentStateForDebug = State;
		}
	}
}
