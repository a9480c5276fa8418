/*
 * Defines a player character on top of PlayerBase. Start loads the sound keys that later playSound
 * calls use, and the motion predicates mark the attack motions as attacks, animation-driven and
 * unmovable. Each UpdatePlayer runs a motion state machine. A reserved attack input starts
 * Attack00, DashAttack00 or JumpAttack00, a "Swing" motion event spawns slash effects and an
 * attack collision, a "NextAttack" event chains Attack00 through Attack03, and motion end returns
 * to a stand motion. IsEnableAttackCancel lets jump and dash break out of an attack.
 */
using System;
using UnityEngine;

using MelbeFen;
using MelbeFen.Collision;
using MelbeFen.Doll;
using MelbeFen.Graphics;
using MelbeFen.Object;

class Ryoko : PlayerBase
{
	protected override string GetDataDirName()
	{
		return "Ryoko";
	}

	protected override float GetCharaPointOffset ()
	{
		return 70.0f;
	}

	protected override void Start()
	{
		base.Start();

		// Keys given here must match the playSound calls in UpdatePlayer and in the hit callback.
		loadSound( "Swing_Knife_Lite_00", "Sound/Swing/Swing_Knife_Lite_00" );
		loadSound( "Swing_Knife_Lite_01", "Sound/Swing/Swing_Knife_Lite_01" );
		loadSound( "Swing_Knife_Mid_00", "Sound/Swing/Swing_Knife_Mid_00" );

		loadSound( "Edge_00", "Sound/Edge/Edge_00" );
		loadSound( "Edge_01", "Sound/Edge/Edge_01" );
	}

	// 攻撃モーションか？
	protected override bool isAttackMotion(string name)
	{
		// JumpAttack00 counts as an attack here, but isAnimDrivenMotion and isEnableMove leave it
		// to the base class.
		if (name == "Attack00")
		{
			return true;
		}
		else if (name == "Attack01")
		{
			return true;
		}
		else if (name == "Attack02")
		{
			return true;
		}
		else if (name == "Attack03")
		{
			return true;
		}
		else if (name == "DashAttack00")
		{
			return true;
		}
		else if (name == "JumpAttack00")
		{
			return true;
		}

		return base.isAttackMotion(name);
	}

	// モーションでアニメーションをコントロールするのか？
	protected override bool isAnimDrivenMotion(string name)
	{
		// 攻撃系もとっておく
		if (name == "Attack00")
		{
			return true;
		}
		else if (name == "Attack01")
		{
			return true;
		}
		else if (name == "Attack02")
		{
			return true;
		}
		else if (name == "Attack03")
		{
			return true;
		}
		else if (name == "DashAttack00")
		{
			return true;
		}

		return base.isAnimDrivenMotion(name);
	}

	// 移動可能な状態か？
	protected override bool isEnableMove()
	{
		string name = CurrentMotionName;

		// Ground attacks lock movement until they change to another motion.
		if (name == "Attack00")
		{
			return false;
		}
		else if (name == "Attack01")
		{
			return false;
		}
		else if (name == "Attack02")
		{
			return false;
		}
		else if (name == "Attack03")
		{
			return false;
		}
		else if (name == "DashAttack00")
		{
			return false;
		}

		return base.isEnableMove();
	}

	// ジャンプ可能
	protected override bool isEnableJump()
	{
		// コンボを出来る状態なら受け取る
		if (IsEnableAttackCancel)
		{
			// Inside an attack cancel window, jumping is allowed regardless of what the base class
			// would return.
			return true;
		}

		return base.isEnableJump();
	}

	// ダッシュ可能
	protected override bool isEnableDash()
	{
		// コンボを出来る状態なら受け取る
		if (IsEnableAttackCancel)
		{
			return true;
		}

		return base.isEnableDash();
	}

	// 攻撃でモーションキャンセルが出来るか
	private bool IsEnableAttackCancel
	{
		get
		{
			// Nothing can cancel while a motion change is in progress.
			if( IsChangingMotion ) return false;

			string motionName = CurrentMotionName;
			switch (motionName)
			{
				// Attack00 to Attack02 and DashAttack00 allow a cancel only when no next attack is
				// queued, so a queued combo hit wins over jump or dash; Attack03 ends the chain
				// and always allows it.
				case "Attack00":
					if (IsReserveNextAttack)
						return false;
					return true;
				case "Attack01":
					if (IsReserveNextAttack)
						return false;
					return true;
				case "Attack02":
					if (IsReserveNextAttack)
						return false;
					return true;
				case "Attack03":
					return true;
				case "DashAttack00":
					if (IsReserveNextAttack)
						return false;
					return true;
			}
			return false;
		}
	}



	/// <summary>
	/// Spawns a CommonEffect slash sprite relative to the character point; pos.x and scale.x follow
	/// Frip, and pos.y is raised by GetCharaPointOffset.
	/// </summary>
	private void createWeaponEffect_( Vector3 pos, Vector3 scale, bool above = false )
	{
		var obj = new GameObject( "WeaponEffect" );
		var effect = obj.AddComponent<CommonEffect>();

		// 座標
		effect.Position = MainCharaPoint.Position + new Vector3( -Frip * pos.x, pos.y + GetCharaPointOffset() );

		// サイズ
		scale.x *= Frip;
		// Example with Frip = -1 and pos (64, 0): the offset becomes (64, 70), and scale.x flips
		// sign too, so the sprite mirrors along with the position.
		effect.Scale = scale;

		// テクスチャ
		MultiTexture tex = new MultiTexture( "data/Effect/Slash.spr", 7,  new Vector2( 64, 64 ) );
		// Each effect loads its own seven-frame 64x64 sheet, which CommonEffect steps through once
		// before destroying itself; above picks a draw order 100 over or under CurrentDollOrder.
		effect.Texture = tex;

		// 描画順
		if( above )effect.DrawOrder = CurrentDollOrder + 100;
		else effect.DrawOrder = CurrentDollOrder - 100;
	}

	/// <summary>
	/// Builds a rectangular attack collision at the same mirrored offset as the effects; Vector.x
	/// is mirrored by -Frip, and the team and owner are recorded on it.
	/// </summary>
	private void createAttackCollision_( Vector3 pos, Vector2 vec, Vector2 size, float damage )
	{
		// コリジョン
		GameObject obj = new GameObject( "Attack" );
		obj.transform.position = MainCharaPoint.Position + new Vector3( -Frip * pos.x, pos.y + GetCharaPointOffset() );

		var col = obj.AddComponent<GameAttackCollision>();
		col.Team = (int)Team;
		col.Parent = gameObject;
		col.Vector = new Vector2( -Frip * vec.x, vec.y );
		col.Shape = ShapeId.Rect;
		col.Damage = damage;
		col.Size = size;
		col.Life = 1;
		col.IsDebugDraw = false;

		// Runs on trigger enter for each receiver. It plays one of two edge sounds (Random.Range
		// with int bounds excludes 2), and it emits hit particles and shakes the camera only if
		// the receiver's parent has a DollBase.
		col.TriggerEnterReturnCallback = ( CollisionRigidBody receiver, CollisionRigidBody.CallbackResult result ) =>
		{
			// ランダムで音を出す
			switch( UnityEngine.Random.Range( 0, 2 ) )
			{
				case 0:
				playSound( "Edge_00" );
				break;
				case 1:
				playSound( "Edge_01" );
				break;
			}


			GameObject ReceiverParent = receiver.Parent;
			if( ReceiverParent )
			{
				var doll = ReceiverParent.GetComponent<DollBase>();
				if( doll )
				{
					// Particles start at the receiver's point closest to the hit box when
					// GetClosestPoint succeeds, otherwise at the hit box position.
					Vector3 hitPoint = Vector3.zero;
					Vector3 effectPos = Vector3.zero;

					// ぶつかった場所から出すか判定する
					if( receiver.GetClosestPoint( ref hitPoint, obj.transform.position ) )
					{
						effectPos = hitPoint;
					}
					else
					{
						effectPos = obj.transform.position;
					}

					// ダメージエフェクト
					ParticleSystem.EmitCommonPlayerHitEffect( effectPos );

					// 線みたいな奴
					ParticleSystem.FluidArg arg = new ParticleSystem.FluidArg();
					arg.Position = effectPos;
					// Streaks are aimed along the collision's Vector direction.
					arg.EmitAngle = MelbeFen.Math.point_direction( Vector3.zero, col.Vector );
					arg.EmitAngleDiff = 90;
					arg.EmitSpeed = 8;
					arg.EmitSpeedDiff = 5;
					arg.Scale = 0.1f;
					arg.ScaleDiff = 0.1f;
					arg.Color = new Color( 0.1f, 0.2f, 0.5f, 0.8f );
					ParticleSystem.EmitFluidEffect( arg );

					// カメラを揺らす
					if( doll.IsDead )
					{
						// A doll that is dead after the hit gets the stronger shake.
						MelbeFen.CameraSetting.setQuake( 5, 1 );
					}
					else
					{
						MelbeFen.CameraSetting.setQuake( 2, 1 );
					}

				}
			}

			// Marks the collision invalid after its first trigger callback, whatever the receiver
			// was.
			col.IsValid = false;
		};
	}

	// 更新
	protected override void UpdatePlayer()
	{
		base.UpdatePlayer();

		// モーション毎に遷移を置いておく
		switch (CurrentMotionName)
		{
			// Damage by attack: 30 for Attack00 to Attack02, 50 for Attack03, and 70 for
			// DashAttack00 and JumpAttack00.
			case "JumpAttack00":
				{
					// 攻撃イベント
					if ( CurrentMotionEvent != null && CurrentMotionEvent.Contains("Swing"))
					{
						// 効果音
						playSound("Swing_Knife_Mid_00");

						// エフェクト	
						createWeaponEffect_( new Vector3(  32, 32 ), new Vector3( 0.7f, -1.0f ), true );
						// The two slash effects are mirrored in both position and scale, and the
						// hit box is a 200x200 square.
						createWeaponEffect_( new Vector3( -32, -32 ), new Vector3( -0.7f, 1.0f ), true );

						// 攻撃判定をつくる
						createAttackCollision_( new Vector3( 16, -32 ), new Vector2( 30, 0 ), new Vector2( 200, 200 ), 70.0f );
					}

					// The jump attack ends when its animation finishes or on landing, whichever
					// comes first.
					if( ( IsEndMotion || MainCharaPoint.IsLanding ) )
					{
						changeMotion( "Stand0", 0, 1, false );
					}
				}
				break;
			case "JumpUp":
			case "JumpDown":
				{
					// Clearing the reserve flag before changing motion consumes the input, so it
					// starts only one attack.
					if( IsReserveNextAttack )
					{
						IsReserveNextAttack = false;
						changeMotion( "JumpAttack00", 0, 1, false );
					}
				}
				break;
			case "Stand0":
			case "Stand0_Damage0":
			case "Stand1":
			case "Stand2":
			case "Walk":
			case "Run":
			case "Dash":
				{
					if( IsReserveNextAttack )
					{
						IsReserveNextAttack = false;

						// A reserved attack while dashing becomes DashAttack00 and also drops the
						// pending dash request.
						if( IsDash )
						{
							IsDashRequest = false;
							changeMotion( "DashAttack00", 0, 1, false );
						}
						else
						{
							changeMotion( "Attack00", 0, 1, false );
						}
					}
				}
				break;

			// ダッシュ攻撃
			case "DashAttack00":
				{
					// IsRepeat is cleared on every update of an attack motion, not just on entry.
					IsRepeat = false;

					// イベント取得
					if( CurrentMotionEvent != null )
					{
						// 剣の当たり判定作成
						if(CurrentMotionEvent.Contains( "Swing" ))
						{
							// 効果音
							playSound("Swing_Knife_Mid_00");

							createWeaponEffect_( new Vector3( 0, -16 ), new Vector3( 2.5f, 0.05f ), true );
							createAttackCollision_( new Vector3( 48, -16 ), new Vector2( 30, 0 ), new Vector2( 180, 96 ), 70.0f );
						}

						// A NextAttack event with a queued input chains the dash attack into
						// Attack00; without input, the motion plays out to Stand0.
						if( CurrentMotionEvent.Contains( "NextAttack" ) )
						{
							if( IsReserveNextAttack )
							{
								IsReserveNextAttack = false;
								changeMotion( "Attack00", 0, 1.0f, false );
							}
						}
					}

					// モーション終わり
					if( IsEndMotion )
					{
						changeMotion( "Stand0", 0, 1, false );
					}
				}
				break;

			// 通常攻撃
			case "Attack00":
				{
					IsRepeat = false;
					
					// While dashing, Dash is also passed to changeOtherMotion on each update of
					// the attack.
					if( IsDash )
					{
						changeOtherMotion( "Dash", 0, 2, false );
					}

					// イベント取得
					if( CurrentMotionEvent != null )
					{
						// 剣の当たり判定作成
						if(CurrentMotionEvent.Contains( "Swing" ))
						{
							// 効果音
							playSound( "Swing_Knife_Lite_00" );

							createWeaponEffect_( new Vector3( 64, 0 ), new Vector3( 1, -0.5f ), true );
							createAttackCollision_( new Vector3( 64, -16 ), new Vector2( 20, 0 ), new Vector2( 128, 96 ), 30.0f );
						}

						if( CurrentMotionEvent.Contains( "NextAttack" ) )
						{
							if( IsReserveNextAttack )
							{
								IsReserveNextAttack = false;
								changeMotion( "Attack01", 0, 1.0f, false );
							}
						}
					}

					// モーション終わり
					if( IsEndMotion )
					{
						// Each attack returns to a different stand: Attack00 to Stand1, Attack01
						// to Stand2, and Attack02 and Attack03 to Stand0.
						changeMotion( "Stand1", 0, 1, false );
					}
				}
				break;

			// 通常攻撃2
			case "Attack01":
				{
					IsRepeat = false;
					
					if( IsDash )
					{
						changeOtherMotion( "Dash", 0, 2, false );
					}

					// イベント取得
					if( CurrentMotionEvent != null )
					{
						// 剣の当たり判定作成
						if(CurrentMotionEvent.Contains( "Swing" ))
						{
							// 効果音
							playSound( "Swing_Knife_Lite_01" );

							createWeaponEffect_( new Vector3( 64, 0 ), new Vector3( 1, 0.25f ) );
							createAttackCollision_( new Vector3( 64, -16 ), new Vector2( 20, 0 ), new Vector2( 128, 96 ), 30.0f );
						}

						if( CurrentMotionEvent.Contains( "NextAttack" ) )
						{
							if( IsReserveNextAttack )
							{
								IsReserveNextAttack = false;
								changeMotion( "Attack02", 0, 1.0f, false );
							}
						}
					}

					// モーション終わり
					if( IsEndMotion )
					{
						changeMotion( "Stand2", 0, 1, false );
					}
				}
				break;

			// 通常攻撃3
			case "Attack02":
				{
					IsRepeat = false;
					
					if( IsDash )
					{
						changeOtherMotion( "Dash", 0, 2, false );
					}

					// イベント取得
					if( CurrentMotionEvent != null )
					{
						// 剣の当たり判定作成
						if(CurrentMotionEvent.Contains( "Swing" ))
						{
							// 効果音
							playSound( "Swing_Knife_Lite_00" );

							createWeaponEffect_( new Vector3( 64, 0 ), new Vector3( 1, 0.5f ), true );
							createAttackCollision_( new Vector3( 64, -16 ), new Vector2( 20, 0 ), new Vector2( 128, 96 ), 30.0f );
						}

						if( CurrentMotionEvent.Contains( "NextAttack" ) )
						{
							if( IsReserveNextAttack )
							{
								IsReserveNextAttack = false;
								changeMotion( "Attack03", 0, 1.0f, false );
							}
						}
					}

					// モーション終わり
					if( IsEndMotion )
					{
						changeMotion( "Stand0", 0, 1, false );
					}
				}
				break;

			case "Attack03":
				{
					IsRepeat = false;
					
					if( IsDash )
					{
						changeOtherMotion( "Dash", 0, 2, false );
					}

					// The finisher clears any queued input on every update, so presses during it
					// do not start Attack00 once it returns to Stand0.
					IsReserveNextAttack = false;

					// イベント取得
					if( CurrentMotionEvent != null )
					{
						// 剣の当たり判定作成
						if(CurrentMotionEvent.Contains( "Swing" ))
						{
							// 効果音
							playSound( "Swing_Knife_Mid_00" );

							createWeaponEffect_( new Vector3( 96, 0 ), new Vector3( 0.75f, -0.75f ) );
							createAttackCollision_( new Vector3( 64, -16 ), new Vector2( 20, 0 ), new Vector2( 128, 96 ), 50.0f );
						}
					}

					// モーション終わり
					if( IsEndMotion )
					{
						changeMotion( "Stand0", 0, 1, false );
					}
				}
				break;

		}
	}
}
