/*
 * Runs a keyboard-driven player doll on top of DollBase. Each frame, Update reads the keys through
 * mInput and turns them into timed requests for dash, walk, fall-through and jumps, then calls
 * UpdatePlayer. UpdatePlayer sets the horizontal speed and steps a motion state machine keyed on
 * CurrentMotionName. DoDamage lowers HP and picks a hit reaction from the hit side, the impulse
 * strength and whether the head or the body is nearer. It also stamps bruise and stain sprites
 * onto per-part textures that Start creates, EditHurtTexture draws into, and OnDestroy releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelbeFen;
using MelbeFen.Collision;
using MelbeFen.Controller;
using MelbeFen.Doll;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;

public class PlayerBase : DollBase
{
	/// <summary>
	/// Part indices stay -1 until Start looks them up. They index mHurtTexture and are used for
	/// getPartPos, so anything that damages or decorates the doll must run after Start.
	/// </summary>
	public int BodyMidIndex { get; private set; } = -1;
	public int BodyTopIndex { get; private set; } = -1;
	public int BodyTop2Index { get; private set; } = -1;
	public int HeadIndex { get; private set; } = -1;
	public int HandLIndex { get; private set; } = -1;

	/// <summary>
	/// DoJump allows a jump only while mJumpNum is below this value, so a ground jump plus one air
	/// jump fits.
	/// </summary>
	protected int mJumpMax = 2;
	protected int mJumpNum;
	/// <summary>
	/// Update sets this to 6 on every landed frame and decrements it in the air. While it is
	/// positive, DoJump treats a jump as starting from the ground.
	/// </summary>
	private int mJumpInputCount;

	protected Keyboard mInput = new Keyboard();

	private Vector3 _DebugDragStartPos = Vector3.zero;

	private PlayerUI mPlayerUI;

	/// <summary>
	/// These three sprite pools are filled once by loadSubTexture_. EditHurtTexture picks one
	/// sprite at random from the pool that matches the damage type.
	/// </summary>
	private List<Image> mAzaList = new List<Image>();
	private List<Image> mBloodList = new List<Image>();
	private List<Image> mYogoreList = new List<Image>();

	/// <summary>
	/// Start adds exactly one entry per part, in part order, so a part index can be used directly
	/// as a list index. Parts without decal textures hold null.
	/// </summary>
	private List<HurtTexture> mHurtTexture = new List<HurtTexture>();
	/// <summary>
	/// Keyed by a part's HurtTexture, each list holds one stamp counter per HurtDamageType.
	/// EditHurtTexture uses it to stop stamping a type on a part once its count passes 30.
	/// </summary>
	private Dictionary<HurtTexture, List<int>> HurtCount = new Dictionary<HurtTexture, List<int>>();
	/// <summary>
	/// This is the width and height in pixels of each part's Texture2D and RenderTexture. It is
	/// also the extent of the pixel matrix used while drawing into them.
	/// </summary>
	private const int cSubTextureSize = 32;

	/// <summary>
	/// Pairs a part with two textures. The Texture2D is assigned as the part's SubTexture, and the
	/// RenderTexture accumulates the stamped decals.
	/// </summary>
	public class HurtTexture
	{
		public Parts TargetParts { get; set; }
		public Texture2D PartSubTexture { get; set; }
		public RenderTexture PartRenderTexture { get; set; }
	}

	/// <summary>
	/// Num is not a damage type. It marks the count, and EditHurtTexture uses it to size each
	/// part's counter list.
	/// </summary>
	public enum HurtDamageType
	{
		Aza,
		Blood,
		Yogore,
		Num
	}

	protected override string GetDataDirName()
	{
		return "DollBasic";
	}

	protected override float GetCharaPointOffset()
	{
		return 70.0f;
	}

	/// <summary>
	/// Front and back are relative to Frip: with Frip positive, Right is front. With Frip at 0, all
	/// four front and back properties are false. Push variants use isTrig and Press variants use
	/// isOn.
	/// </summary>
	public bool IsPushFront {
		get
		{
			return (0 < Frip && mInput.isTrig(Keyboard.Key.Right)) || (Frip < 0 && mInput.isTrig(Keyboard.Key.Left));
		}
	}

	public bool IsPressFront
	{
		get
		{
			return (0 < Frip && mInput.isOn(Keyboard.Key.Right)) || (Frip < 0 && mInput.isOn(Keyboard.Key.Left));
		}
	}

	public bool IsPushBack
	{
		get
		{
			return (Frip < 0 && mInput.isTrig(Keyboard.Key.Right)) || (0 < Frip && mInput.isTrig(Keyboard.Key.Left));
		}
	}

	public bool IsPressBack
	{
		get
		{
			return (Frip < 0 && mInput.isOn(Keyboard.Key.Right)) || (0 < Frip && mInput.isOn(Keyboard.Key.Left));
		}
	}

	public bool IsPushJump
	{
		get { return mInput.isTrig(Keyboard.Key.Z) || mInput.isTrig(Keyboard.Key.Up); }
	}

	public bool IsPressJump
	{
		get { return mInput.isOn(Keyboard.Key.Z) || mInput.isOn(Keyboard.Key.Up); }
	}

	public bool IsPushFall
	{
		get { return mInput.isTrig(Keyboard.Key.Down); }
	}

	public bool IsPressFall
	{
		get { return mInput.isOn(Keyboard.Key.Down); }
	}

	/// <summary>
	/// This is a signed window for double taps. A Right tap sets it to -10 and a Left tap sets it
	/// to +10, and Update moves it one step toward 0 each frame.
	/// </summary>
	protected int DashInputCount { get; private set; }
	public bool IsDashRequest { get; protected set; }
	public bool IsDash { get; protected set; }

	/// <summary>
	/// True only while C is held and no dash is requested, so dash takes precedence over walk.
	/// </summary>
	protected bool IsWalkRequest { get; private set; }
	public bool IsWalk { get; protected set; }

	/// <summary>
	/// Set to 10 by each Down tap and counted down each frame. A second tap while it is still
	/// positive raises IsFallRequest.
	/// </summary>
	protected int FallInputCount { get; private set; }
	public bool IsFallRequest { get; private set; }

	/// <summary>
	/// The base isAttackMotion always returns false, so Update clears this every frame before
	/// checking X. It stays true only on frames where X is triggered.
	/// </summary>
	public bool IsReserveNextAttack { get; protected set; }

	/// <summary>
	/// Drives the neck blood bursts in Wolf_BindedBiteFinish, which shrinks it by 0.98 each frame.
	/// </summary>
	public float BloodSplash { get; set; }

	/// <summary>
	/// PlayerUI lives on its own GameObject rather than a child object, so OnDestroy must destroy
	/// it explicitly.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		var playerUIObj = new GameObject("PlayerUI");
		mPlayerUI = playerUIObj.AddComponent<PlayerUI>();
		mPlayerUI.Target = this;
	}

	/// <summary>
	/// base.Start runs first so the parts exist before searchPartIndex and getPart are used. The
	/// sprite pools are loaded before the part loop builds the per-part decal textures.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		Team = TeamId.Player;

		BodyMidIndex = searchPartIndex("BodyMid");
		BodyTopIndex = searchPartIndex("BodyTop");
		BodyTop2Index = searchPartIndex("BodyTop2");
		HeadIndex = searchPartIndex("Head");
		HandLIndex = searchPartIndex("HandL1");

		loadSound("Step_Wood", "Sound/Step/Step_Wood");
		loadSound("Step_Ground", "Sound/Step/Step_Ground");

		loadSound("Down_Common_00", "Sound/Down/Down_Common_00");
		loadSound("Down_Common_01", "Sound/Down/Down_Common_01");
		loadSound("Down_Metal_00", "Sound/Down/Down_Metal_00");
		loadSound("Down_Metal_01", "Sound/Down/Down_Metal_01");

		loadSound("Voice_Damage_A_00", "Sound/Voice/" + DollName + "/v_a00_dl");
		loadSound("Voice_Damage_A_01", "Sound/Voice/" + DollName + "/v_a01_dl");
		loadSound("Voice_Damage_A_02", "Sound/Voice/" + DollName + "/v_a02_dl");
		loadSound("Voice_Damage_A_03", "Sound/Voice/" + DollName + "/v_a03_dl");
		loadSound("Voice_Damage_O_00", "Sound/Voice/" + DollName + "/v_o00_dl");
		loadSound("Voice_Damage_O_01", "Sound/Voice/" + DollName + "/v_o01_dl");
		loadSound("Voice_Damage_O_02", "Sound/Voice/" + DollName + "/v_o02_dl");
		loadSound("Voice_Damage_U_00", "Sound/Voice/" + DollName + "/v_u00_dl");
		loadSound("Voice_Damage_U_01", "Sound/Voice/" + DollName + "/v_u01_dl");
		loadSound("Voice_Damage_U_02", "Sound/Voice/" + DollName + "/v_u02_dl");
		loadSound("Voice_Damage_U_03", "Sound/Voice/" + DollName + "/v_u03_dm");
		loadSound("Voice_Damage_U_04", "Sound/Voice/" + DollName + "/v_u04_dm");

		changeMotion("Stand0", 0, 0f, true);

		loadSubTexture_();

		for(var i = 0; i < getPartsNum(); i++)
		{
			var part = getPart(i);
			switch(part.name)
			{
				case "Head":
				case "BodyTop":
				case "BodyTop2":
				case "BodyMid":
				case "HandL1":
				case "HandL2":
				case "HandL3":
					// Decal-bearing parts switch to the Add shader type. prepareSubTexture_ can
					// return null on failure, and EditHurtTexture then treats that part as having
					// no decals.
					part.ShaderType = ShaderMgr.ShaderTypeId.Add;
					// マスク用テクスチャを生成
					mHurtTexture.Add(prepareSubTexture_(part));
					break;
				default:
					mHurtTexture.Add(null);
					break;
			}
			
		}
	}

	/// <summary>
	/// The decal textures were created with new and belong to no GameObject, so they are destroyed
	/// here for each non-null entry.
	/// </summary>
	protected override void OnDestroy()
	{
		if(mPlayerUI)
		{
			Destroy(mPlayerUI.gameObject);
		}
		foreach(var hurt in mHurtTexture)
		{
			if(hurt != null)
			{
				Destroy(hurt.PartSubTexture);
				Destroy(hurt.PartRenderTexture);
			}
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Virtual so subclasses can add their own damage motions. isAnimDrivenMotion and isEnableMove
	/// both depend on this list.
	/// </summary>
	protected virtual bool isDamageMotion(string name)
	{
		switch(name)
		{
			case "DamageHead":
			case "DamageHeadHigh":
			case "DamageBody":
			case "DamageBodyHigh":
			case "DamageBodyHigh2":
			case "DamageHeadBack":
			case "DamageHeadHighBack":
			case "DamageBodyBack":
			case "DamageBodyHighBack":
			case "DamageFly":
			case "DamageFlyBack":
				return true;
		}
		return false;
	}

	protected virtual bool isDownMotion(string name)
	{
		switch(name)
		{
			case "Down":
			case "DownBack":
			case "StandUp":
			case "StandUpBack":
			case "FrontStandUp":
			case "FrontStandUpBack":
			case "BackStandUp":
			case "BackStandUpBack":
				return true;
		}
		return false;
	}

	protected virtual bool isAttackMotion(string name)
	{
		return false;
	}

	/// <summary>
	/// For these motions, UpdatePlayer anchors movement to the animation through
	/// setAnimDriven(BodyMidIndex). Horizontal damping is also skipped while IsAnimDriven stays
	/// true.
	/// </summary>
	protected virtual bool isAnimDrivenMotion(string name)
	{
		if(name == "Hopper_BindedHead" ||
			name == "Hopper_BindedHeadBack" ||
			name == "Hopper_BindedHeadFinish")
		{
			return true;
		}
		return isDamageMotion(name) ||
				isDownMotion(name);
	}

	/// <summary>
	/// Blocks steering during damage, down and bound motions, so the key handling in UpdatePlayer
	/// only damps speed.
	/// </summary>
	protected virtual bool isEnableMove()
	{
		if(isDamageMotion(CurrentMotionName) ||
			isDownMotion(CurrentMotionName))
		{
			return false;
		}
		switch(CurrentMotionName)
		{
			case "Hopper_BindedHead":
			case "Hopper_BindedHeadBack":
			case "Hopper_BindedHeadFinish":
			case "Wolf_BindedBite":
			case "Wolf_BindedBiteFinish":
				return false;
		}
		return true;
	}

	/// <summary>
	/// Dash is not listed here, unlike in isEnableJump. IsDash is only latched from idle, walk, run
	/// and jump motions.
	/// </summary>
	protected virtual bool isEnableDash()
	{
		switch(CurrentMotionName)
		{
			case "Stand0":
			case "Stand0_Damage0":
			case "Stand0_Damage1":
			case "Stand1":
			case "Stand2":
			case "Walk":
			case "Run":
			case "JumpUp":
			case "JumpDown":
				return true;
		}
		return false;
	}

	protected virtual bool isEnableJump()
	{
		switch(CurrentMotionName)
		{
			case "Stand0":
			case "Stand0_Damage0":
			case "Stand0_Damage1":
			case "Stand1":
			case "Stand2":
			case "Walk":
			case "Run":
			case "Dash":
			case "JumpUp":
			case "JumpDown":
				return true;
		}
		return false;
	}

	/// <summary>
	/// The fly motions keep the free move that DoDamage turned on. Their own landing logic in
	/// UpdatePlayer ends the flight.
	/// </summary>
	protected virtual bool isNeedFreeMoveCancel()
	{
		switch(CurrentMotionName)
		{
			case "DamageFly":
			case "DamageFlyBack":
				return false;
		}
		return true;
	}

	/// <summary>
	/// UpdatePlayer copies this into Invincible every frame, so the doll cannot be hit while
	/// standing up.
	/// </summary>
	protected virtual bool isInvincible()
	{
		switch(CurrentMotionName)
		{
			case "StandUp":
			case "StandUpBack":
			case "FrontStandUp":
			case "FrontStandUpBack":
			case "BackStandUp":
			case "BackStandUpBack":
				return true;
		}
		return false;
	}

	/// <summary>
	/// IsRepeat defaults to true each frame, and the one-shot motions below reset it to false. The
	/// steps run in a fixed order: flags, free-move cancel, jump, dash and walk latching,
	/// horizontal speed, the motion switch, then the debug keys.
	/// </summary>
	protected virtual void UpdatePlayer()
	{
		IsRepeat = true;
		Invincible = isInvincible();

		if(isAnimDrivenMotion(CurrentMotionName))
		{
			setAnimDriven(BodyMidIndex);
		}
		else if(IsAnimDriven)
		{
			resetAnimDriven();
		}

		// Free move is dropped only once a motion change has finished. The fly motions are
		// excluded by isNeedFreeMoveCancel.
		if(!IsChangingMotion && MainCharaPoint.IsFreeMove && isNeedFreeMoveCancel())
		{
			MainCharaPoint.IsFreeMove = false;
		}

		// DoJump spends a jump, so it is evaluated last. This way no jump is used up in a blocked
		// motion or on a frame without a press.
		if(isEnableJump() && IsPushJump && DoJump(30.0f))
		{
			changeOtherMotion("JumpUp", 0, 0f);
		}

		if(isEnableDash() && IsDashRequest)
		{
			IsDash = true;
		}

		// MoveHorizon is Frip times -5 for walk, -16 for run and -32 for dash. For example,
		// holding Right while dashing gives -32. Walk is checked before dash.
		if(isEnableMove())
		{
			if(IsWalkRequest)
			{
				IsWalk = true;
			}

			if(mInput.isOn(Keyboard.Key.Right))
			{
				Frip = 1;

				if(IsWalk)
				{
					MainCharaPoint.MoveHorizon = Frip * -5f;
				}
				else
				{
					if(IsDash)
					{
						MainCharaPoint.MoveHorizon = Frip * -32f;
					}
					else
					{
						MainCharaPoint.MoveHorizon = Frip * -16f;
					}
				}
			}
			else if(mInput.isOn(Keyboard.Key.Left))
			{
				Frip = -1;

				if(IsWalk)
				{
					MainCharaPoint.MoveHorizon = Frip * -5f;
				}
				else
				{
					if(IsDash)
					{
						MainCharaPoint.MoveHorizon = Frip * -32f;
					}
					else
					{
						MainCharaPoint.MoveHorizon = Frip * -16f;
					}
				}
			}
			else
			{
				// With no direction held, speed decays geometrically: -16 becomes -10.4 and then
				// -6.76.
				MainCharaPoint.MoveHorizon *= 0.65f;
			}
		}
		else if(!IsAnimDriven)
		{
			// Non-movable motions damp speed the same way, but anim-driven motions keep whatever
			// speed the animation sets.
			MainCharaPoint.MoveHorizon *= 0.65f;
		}

		switch(CurrentMotionName)
		{
			// "template" and "Empty" are treated as no real motion and fall back to idle.
			case "template":
			case "Empty":
				changeMotion("Stand0", 0, 0f, true);
				break;

			case "Stand0":
			case "Stand0_Damage0":
			case "Stand0_Damage1":
			case "Stand1":
			case "Stand2":
				if(!MainCharaPoint.IsLanding)
				{
					changeOtherMotion("JumpDown", 0, 2f);
				}
				else if(mInput.isOn(Keyboard.Key.Left) || mInput.isOn(Keyboard.Key.Right))
				{
					if(IsDash)
					{
						changeOtherMotion("Dash", 0, 0f);
					}
					else if(IsWalk)
					{
						changeOtherMotion("Walk", 0, 0f);
					}
					else
					{
						changeOtherMotion("Run", 0, 0f);
					}
				}
				break;

			case "Walk":
			case "Run":
				if(!MainCharaPoint.IsLanding)
				{
					changeOtherMotion("JumpDown", 0, 2f);
				}
				else if(!IsPressFront)
				{
					// The damaged idle pose is chosen when HP is below half of HPMax.
					if(HP / HPMax < 0.5f)
					{
						changeOtherMotion("Stand0_Damage0", 0, 2f);
					}
					else
					{
						changeOtherMotion("Stand0", 0, 2f);
					}
				}
				else
				{
					if(IsDash)
					{
						changeOtherMotion("Dash", 0, 2f);
					}
					if(IsWalk)
					{
						changeOtherMotion("Walk", 0, 2f);
					}
					else
					{
						changeOtherMotion("Run", 0, 2f);
					}
				}
				break;

			case "Dash":
				if(!MainCharaPoint.IsLanding)
				{
					changeOtherMotion("JumpDown", 0, 2f);
				}
				else if(!IsPressFront)
				{
					changeOtherMotion("Stand2", 0, 2f);
				}
				break;

			// A JumpUp whose vertical speed drops under 300 becomes JumpDown. On landing, a step
			// sound plays only if the last move went down by more than 1. The next ground motion
			// then follows the held keys.
			case "JumpUp":
			case "JumpDown":
				IsRepeat = false;
				if(MainCharaPoint.Speed.y < 300f)
				{
					changeOtherMotion("JumpDown", 0, 2f);
				}
				if(MainCharaPoint.IsLanding)
				{
					if(MainCharaPoint.PreMoveVector.y < -1f)
					{
						playSound("Step_Wood");
					}
					if(mInput.isOn(Keyboard.Key.Left) || mInput.isOn(Keyboard.Key.Right))
					{
						if(IsDash)
						{
							changeOtherMotion("Dash", 0, 0f);
						}
						else if(IsWalk)
						{
							changeOtherMotion("Walk", 0, 0f);
						}
						else
						{
							changeOtherMotion("Run", 0, 0f);
						}
					}
					else
					{
						changeMotion("Stand1", 0, 0f);
					}
				}
				break;

			case "FrontStandUp":
			case "FrontStandUpBack":
				IsRepeat = false;
				// IsRepeat is false, so IsEndMotion can become true and end the stand-up.
				if(IsEndMotion)
				{
					changeMotion("Stand1", 0, 3f);
				}
				break;

			case "BackStandUp":
			case "BackStandUpBack":
				IsRepeat = false;
				if(IsEndMotion)
				{
					if(HP / HPMax < 0.5f)
					{
						changeMotion("Stand0_Damage0", 0, 3f);
					}
					else
					{
						changeMotion("Stand0", 0, 3f);
					}
				}
				break;

			case "StandUp":
			case "StandUpBack":
				IsRepeat = false;
				if(IsEndMotion)
				{
					if(HP / HPMax < 0.5f)
					{
						changeMotion("Stand0_Damage0", 0, 3f);
					}
					else
					{
						changeMotion("Stand0", 0, 3f);
					}
				}
				break;

			case "Down":
				IsRepeat = false;
				// A downed doll that is alive rises on any held key. Front, back or neither picks
				// the stand-up variant.
				if(!IsDead && mInput.isOnAny())
				{
					if(IsPressFront)
					{
						changeOtherMotion("FrontStandUp", 0, 1f);
					}
					else if(IsPressBack)
					{
						changeOtherMotion("BackStandUp", 0, 1f);
					}
					else
					{
						changeOtherMotion("StandUp", 0, 1f);
					}
				}
				break;

			case "DownBack":
				IsRepeat = false;
				if(!IsDead && mInput.isOnAny())
				{
					if(IsPressFront)
					{
						changeOtherMotion("FrontStandUpBack", 0, 1f);
					}
					else if(IsPressBack)
					{
						changeOtherMotion("BackStandUpBack", 0, 1f);
					}
					else
					{
						changeOtherMotion("StandUpBack", 0, 1f);
					}
				}
				break;

			case "DamageHead":
			case "DamageHeadBack":
			case "DamageBodyHighBack":
				if(IsEndMotion)
				{
					changeMotion("Stand1", 0, 1f);
				}
				break;

			case "DamageHeadHigh":
			case "DamageBody":
			case "DamageBodyHigh":
			case "DamageBodyHigh2":
			case "DamageBodyBack":
				if(IsEndMotion)
				{
					if(HP / HPMax < 0.5f)
					{
						changeMotion("Stand0_Damage0", 0, 1f);
					}
					else
					{
						changeMotion("Stand0", 0, 1f);
					}
				}
				break;

			case "DamageHeadHighBack":
				if(IsEndMotion)
				{
					changeMotion("Stand2", 0, 1f);
				}
				break;

			case "DamageFly":
			case "DamageFlyBack":
				{
					IsRepeat = false;
					// Landing is checked only after the motion change settles, no fly request is
					// pending and the doll is not rising. The floor probe looks twice the current
					// move vector ahead.
					if(!IsChangingMotion && !MainCharaPoint.IsRequestFly && MainCharaPoint.MoveVector.y <= 0)
					{
						var hit2D = MainCharaPoint.checkFloorCollision(MainCharaPoint.MoveVector * 2, 1f);
						// If there is no floor ahead and the doll is still airborne, the flight
						// continues. If there is no hit but the doll is on the ground, it falls
						// through to the landing handling below.
						if(!hit2D && IsAir)
						{
							break;
						}
						if(hit2D)
						{
							MainCharaPoint.setPos(hit2D.point);
							if(hit2D.collider != null)
							{
								var floor = hit2D.collider.gameObject.GetComponent<MelbeFen.Map.Floor>();
								// A floor whose vector has a smaller x than y magnitude bounces
								// the doll back. For example, v=(60,-5) gives x=-12, clamped to
								// -10, and y=5. The fly motion then alternates.
								if(floor && Mathf.Abs(floor.getVector().x) < Mathf.Abs(floor.getVector().y))
								{
									var v = MainCharaPoint.MoveVector;
									v.x *= -0.2f;
									if (10f < Mathf.Abs(v.x))
									{
										if (v.x < 0f)
										{
											v.x = -10f;
										}
										if (0f < v.x)
										{
											v.x = 10f;
										}
									}
									if (v.y < 10f)
									{
										v.y += 10f;
									}
									MainCharaPoint.SetSpeedRequest = v;
									CameraSetting.setQuake(10.0f, 1.0f);
									switch(CurrentMotionName)
									{
										case "DamageFly":
											playSound("Down_Metal_00");
											changeMotion("DamageFlyBack", 0, 2f);
											break;
										case "DamageFlyBack":
											playSound("Down_Metal_01");
											changeMotion("DamageFly", 0, 2f);
											break;
									}
									break;
								}
							}
						}

						// A plain landing gives a lighter quake and puts the doll into Down or
						// DownBack, matching the fly direction.
						CameraSetting.setQuake(5.0f, 1.0f);
						switch(CurrentMotionName)
						{
							case "DamageFly":
								playSound("Down_Common_00");
								changeMotion("Down", 0, 2f);
								break;
							case "DamageFlyBack":
								playSound("Down_Common_01");
								changeMotion("DownBack", 0, 2f);
								break;
							default:
								if(HP / HPMax < 0.5f)
								{
									changeMotion("Stand0_Damage0", 0, 2f);
								}
								else
								{
									changeMotion("Stand0", 0, 2f);
								}
								break;
						}
					}
				}
				break;

			case "Hopper_BindedHeadFinish":
				IsRepeat = false;
				break;

			case "Hopper_BindedHead":
			case "Hopper_BindedHeadBack":
				IsRepeat = false;
				// Pressing a key within the last 4 keyframes rewinds 2 to 5 frames from the end,
				// with a blend of 2 or 3. For example, with length 20, index 16 or later jumps
				// back to 15 to 18. Mashing keeps the struggle looping.
				if(!IsDead && mInput.isTrigAny())
				{
					if(CurrentKeyFrameLength - 5 < KeyFrameIndex)
					{
						if(!IsChangingMotion)
						{
							changeMotion(-1, CurrentKeyFrameLength - UnityEngine.Random.Range(2, 6), UnityEngine.Random.Range(2, 4));
						}
					}
				}

				// Death or release from the bind drops the doll into Down.
				if(IsDead)
				{
					changeOtherMotion("Down", 0, 1f, true);
				}

				if(!IsBinded)
				{
					changeOtherMotion("Down", 0, 1f, true);
				}
				break;

			case "Wolf_BindedBite":
				if(!IsBinded)
				{
					changeOtherMotion("Down", 0, 1f, true);
				}
				break;

			case "Wolf_BindedBiteFinish":
				// Above 30 the doll gets a burst scaled by BloodSplash plus decals, and above 50 a
				// wider burst as well. Starting from 100 with the 0.98 decay, the wide burst stops
				// after about 35 frames and the rest after about 60.
				if(0 < BloodSplash)
				{
					var partsIndex = searchPartIndex("Neck");
					var neckPos = getPartPos(partsIndex);
					if(30f < BloodSplash)
					{
						ParticleSystem.EmitBloodEffect(new ParticleSystem.FluidArg() {
							Position = neckPos,
							EmitAngle = 80f,
							EmitAngleDiff = 5f,
							EmitSpeed = 30f * BloodSplash / 100f,
							EmitSpeedDiff = 5f,
							Num = (int)(10 * BloodSplash / 100)
						}
						);

						EditHurtTexture(HurtDamageType.Blood, HeadIndex, 0.25f);
						EditHurtTexture(HurtDamageType.Blood, BodyTop2Index, 0.25f);
						EditHurtTexture(HurtDamageType.Blood, HandLIndex, 0.25f);
					}
					if (50 < BloodSplash)
					{
						ParticleSystem.EmitBloodEffect(new ParticleSystem.FluidArg()
						{
							Position = neckPos,
							EmitAngle = 90f,
							EmitAngleDiff = 90f,
							EmitSpeed = 20f * BloodSplash / 100f,
							EmitSpeedDiff = 5f,
							Num = 5
						}
						);

						EditHurtTexture(HurtDamageType.Blood, HeadIndex, 0.25f);
						EditHurtTexture(HurtDamageType.Blood, BodyTop2Index, 0.25f);
						EditHurtTexture(HurtDamageType.Blood, HandLIndex, 0.25f);
					}
					BloodSplash *= 0.98f;
				}

					IsRepeat = false;
				break;
		}

		// While B is held, the left mouse button emits blood at the cursor.
		if (Input.GetKey(KeyCode.B))
		{
			if(Mouse.IsPressMouse(Mouse.Button.Left))
			{
				ParticleSystem.EmitBloodEffect(new ParticleSystem.FluidArg()
				{
					Position = Mouse.MousePosGameSpace,
					EmitAngle = 90,EmitAngleDiff = 90, EmitSpeed = 8, EmitSpeedDiff = 3, Scale = 0.35f, ScaleDiff = 0.01f
				});
			}
		}

		if (Input.GetKey(KeyCode.D))
		{
			if (Mouse.IsDrag(Mouse.Button.Left))
			{
				var StartPos = Vector2.zero;
				if (Mouse.GetDragStartPos(Mouse.Button.Left).IsValid)
				{
					StartPos.x = Mouse.GetDragStartPos(Mouse.Button.Left).Value.x;
					StartPos.y = Mouse.GetDragStartPos(Mouse.Button.Left).Value.y;
				}
				// The preview colour follows 0.1 times the drag length: over 100 is yellow and
				// over 300 is magenta, matching the 10 and 30 power thresholds in DoDamage.
				var speed = 0.1f * (Mouse.MousePosGameSpace - StartPos).magnitude;
				var col = Color.white;
				if(30f < speed)
				{
					col = Color.magenta;
				}
				else if(10f < speed)
				{
					col = Color.yellow;
				}
				PrimitiveDrawer.AddLine(StartPos, Mouse.MousePosGameSpace, col);
			}
			if(Mouse.IsEndDrag(Mouse.Button.Left))
			{
				var StartPos = Vector2.zero;
				if(Mouse.GetDragStartPos(Mouse.Button.Left).IsValid)
				{
					StartPos.x = Mouse.GetDragStartPos(Mouse.Button.Left).Value.x;
					StartPos.y = Mouse.GetDragStartPos(Mouse.Button.Left).Value.y;
				}
				// Releasing the drag deals 1 damage from the drag start. For example, a 400-unit
				// drag gives power 40, which sends the doll flying. A missing start position
				// defaults to the origin.
				var arg = new DollBase.DamageArg();
				arg.Position = StartPos;
				arg.Vector = 0.1f * (Mouse.MousePosGameSpace - StartPos);
				arg.Damage = 1;
				DoDamage(arg);
			}
		}
	}

	protected override void Update()
	{
		// A bound partner runs this doll's update early; it runs once a frame.
		if(mIsAlreadyUpdate) return;
		base.Update();

		// Input is refreshed before the IsEdit early return, so the key states stay current while
		// editing.
		mInput.update();

		if(IsEdit)
		{
			return;
		}

		// A double tap on Down within 10 frames raises IsFallRequest. Holding Down then sets
		// IsFall, and releasing Down clears both.
		if(IsPushFall)
		{
			if(0 < FallInputCount)
			{
				IsFallRequest = true;
			}
			FallInputCount = 10;
		}
		if(0 < FallInputCount)
		{
			--FallInputCount;
		}

		if(IsPressFall)
		{
			if(IsFallRequest)
			{
				MainCharaPoint.IsFall = true;
			}
		}
		else
		{
			IsFallRequest = false;
			MainCharaPoint.IsFall = false;
		}

		// GravityFactor is reset each frame. Rising without holding jump raises it to 1.75, which
		// cuts the jump short.
		MainCharaPoint.GravityFactor = 1.0f;
		if(MainCharaPoint.IsLanding)
		{
			mJumpInputCount = 6;
			mJumpNum = 0;
		}
		else
		{
			--mJumpInputCount;
			if(0 < MainCharaPoint.VelocityVector.y && !IsPressJump)
			{
				MainCharaPoint.GravityFactor = 1.75f;
			}
		}

		if(!IsDead)
		{
			if(IsBinded)
			{
				if(mInput.isTrigAny())
				{
					// Each key press while bound adds max(1, 3·HP/HPMax), truncated to int. Full
					// HP adds 3, and half HP adds 1 because 1.5 truncates to 1.
					BindCount += (int)Mathf.Max(1f, 3f * HP / HPMax);
				}
			}
			else
			{
				BindCount = 0;
			}

			// Two taps of the same direction inside 10 frames request a dash. The sign of
			// DashInputCount remembers which key was tapped, so alternating Right and Left never
			// dashes.
			if(mInput.isTrig(Keyboard.Key.Right))
			{
				if(DashInputCount < 0)
				{
					IsDashRequest = true;
				}
				DashInputCount = -10;
			}
			else if(mInput.isTrig(Keyboard.Key.Left))
			{
				if(0 < DashInputCount)
				{
					IsDashRequest = true;
				}
				DashInputCount = 10;
			}

			// Releasing both direction keys cancels the dash request, so a dash lasts only while a
			// direction is held.
			if(!mInput.isOn(Keyboard.Key.Right) && !mInput.isOn(Keyboard.Key.Left))
			{
				IsDashRequest = false;
			}

			if(0 < DashInputCount)
			{
				DashInputCount--;
			}
			if(DashInputCount < 0)
			{
				DashInputCount++;
			}
			if(mInput.isOn(Keyboard.Key.C) && !IsDashRequest)
			{
				IsWalkRequest = true;
			}
			else
			{
				IsWalkRequest = false;
			}
		}

		updateEvent();

		UpdatePlayer();

		if(!isAttackMotion(CurrentMotionName))
		{
			IsReserveNextAttack = false;
		}
		if(!IsDead && mInput.isTrig(Keyboard.Key.X))
		{
			IsReserveNextAttack = true;
		}
		// The latches are cleared after UpdatePlayer once their requests end. Walk and dash
		// therefore last exactly as long as the C key or the dash request.
		if(!IsWalkRequest)
		{
			IsWalk = false;
		}
		if(!IsDashRequest)
		{
			IsDash = false;
		}
	}

	public virtual void PlayCommonLightDamageVoice()
	{
		// Random.Range with ints excludes the upper bound, so this yields 0 to 12. The value 12
		// matches no case and plays nothing, making 1 call in 13 silent.
		switch(UnityEngine.Random.Range(0, 13))
		{
			case 0:
				playSound("Voice_Damage_A_00");
				break;
			case 1:
				playSound("Voice_Damage_A_01");
				break;
			case 2:
				playSound("Voice_Damage_A_02");
				break;
			case 3:
				playSound("Voice_Damage_A_03");
				break;

			case 4:
				playSound("Voice_Damage_O_00");
				break;
			case 5:
				playSound("Voice_Damage_O_01");
				break;
			case 6:
				playSound("Voice_Damage_O_02");
				break;

			case 7:
				playSound("Voice_Damage_U_00");
				break;
			case 8:
				playSound("Voice_Damage_U_01");
				break;
			case 9:
				playSound("Voice_Damage_U_02");
				break;
			case 10:
				playSound("Voice_Damage_U_03");
				break;
			case 11:
				playSound("Voice_Damage_U_04");
				break;
		}
	}

	protected override void DoDamage(DamageArg arg)
	{
		HP -= arg.Damage;
		if(HP < 0)
		{
			HP = 0f;
		}

		// The hit counts as from behind when its x lies on the side the doll faces away from, as
		// given by Frip.
		var isHurtBack = false;
		if (0 < Frip)
		{
			if (MainCharaPoint.Position.x < arg.Position.x)
			{
				isHurtBack = true;
			}
		}
		else
		{
			if (arg.Position.x < MainCharaPoint.Position.x)
			{
				isHurtBack = true;
			}
		}

		// HP is already reduced at this point. Without IsAutoMotion, no voice, quake, decal or
		// motion follows.
		if (!arg.IsAutoMotion)
		{
			return;
		}

		if (arg.IsAutoVoice && !IsDead)
		{
			PlayCommonLightDamageVoice();
		}

		var headDist = arg.Position - getPartPos(HeadIndex);
		var bodyDist = arg.Position - getPartPos(BodyMidIndex);
		var power = arg.Vector.magnitude;

		// A dead doll, or a hit with power over 30, is launched with free move and the hit vector
		// as an impulse. A bound doll gets no fly motion, and when dead it gets no impulse either.
		if (IsDead)
		{
			MainCharaPoint.IsFreeMove = true;
			if (!IsBinded)
			{
				MainCharaPoint.ImpulseRequest = arg.Vector;
				CameraSetting.setQuake(10.0f, 2.0f);
				if (isHurtBack)
				{
					changeMotion("DamageFlyBack", 0, 2f, true);
				}
				else
				{
					changeMotion("DamageFly", 0, 2f, true);
				}
			}
		}
		else if (30 < power)
		{
			CameraSetting.setQuake(10.0f, 2.0f);
			MainCharaPoint.IsFreeMove = true;
			MainCharaPoint.ImpulseRequest = arg.Vector;
			if (!IsBinded)
			{
				if (isHurtBack)
				{
					changeMotion("DamageFlyBack", 0, 2f, true);
				}
				else
				{
					changeMotion("DamageFly", 0, 2f, true);
				}
			}
		}
		else
		{
			// A hit nearer the head than BodyMid counts as a head hit, compared by squared
			// distance. Power over 10 picks the heavy variant: for example, a vector of (20,10)
			// has magnitude about 22.4.
			if(headDist.sqrMagnitude < bodyDist.sqrMagnitude)
			{
				EditHurtTexture(HurtDamageType.Aza, HeadIndex, 0.25f);
				EditHurtTexture(HurtDamageType.Aza, HandLIndex, 0.25f);

				EditHurtTexture(HurtDamageType.Yogore, HeadIndex, 0.25f);

				if (10 < power)
				{
					CameraSetting.setQuake(10.0f, 2.0f);
					if (isHurtBack)
					{
						if (!IsBinded)
						{
							changeMotion("DamageHeadHighBack", 0, 1f, true);
						}
					}
					else
					{
						ParticleSystem.EmitBloodEffect(new ParticleSystem.FluidArg() {
							Position = getPartPos(HeadIndex),
							EmitAngle = 80,
							EmitAngleDiff = 10,
							EmitSpeed = 20,
							EmitSpeedDiff = 15,
							Scale = 0.025f,
							ScaleDiff = 0.01f,
						});

						if (!IsBinded)
						{
							changeMotion("DamageHeadHigh", 0, 1f, true);
						}
					}
				}
				else
				{
					CameraSetting.setQuake(5.0f, 1.0f);
					if (!IsBinded) {
						if (isHurtBack)
						{
							changeMotion("DamageHeadBack", 0, 1f, true);
						}
						else
						{
							changeMotion("DamageHead", 0, 1f, true);
						}
					}
				}
			}
			else
			{
				// Random.Range(0,3) gives 0, 1 or 2, spreading body decals over three torso parts.
				switch(UnityEngine.Random.Range(0, 3))
				{
					case 0:
						EditHurtTexture(HurtDamageType.Aza, BodyMidIndex, 0.25f);
						EditHurtTexture(HurtDamageType.Yogore, BodyMidIndex, 0.25f);
						break;
					case 1:
						EditHurtTexture(HurtDamageType.Aza, BodyTopIndex, 0.25f);
						EditHurtTexture(HurtDamageType.Yogore, BodyTopIndex, 0.25f);
						break;
					case 2:
						EditHurtTexture(HurtDamageType.Aza, BodyTop2Index, 0.25f);
						EditHurtTexture(HurtDamageType.Yogore, BodyTop2Index, 0.25f);
						break;
				}

				if (10 < power)
				{
					CameraSetting.setQuake(10.0f, 2.0f);
					if (isHurtBack)
					{
						if (!IsBinded)
						{
							changeMotion("DamageBodyHighBack", 0, 1f, true);
						}
					}
					else
					{
						ParticleSystem.EmitFluidEffect(new ParticleSystem.FluidArg()
						{
							Num = 5,
							Position = getPartPos(HeadIndex),
							EmitAngle = (Frip == -1 ? 60 : 120),
							EmitAngleDiff = 20,
							EmitSpeed = 10,
							EmitSpeedDiff = 5,
							Scale = 0.025f,
							ScaleDiff = 0.01f,
						});
						if (!IsBinded)
						{
							switch (UnityEngine.Random.Range(0, 2))
							{
								case 0:
									changeMotion("DamageBodyHigh", 0, 1f, true);
									break;
								case 1:
									changeMotion("DamageBodyHigh2", 0, 1f, true);
									break;
								default:
									changeMotion("DamageBodyHigh", 0, 1f, true);
									break;
							}
						}
					}
				}
				else
				{
					CameraSetting.setQuake(5.0f, 1.0f);
					if (!IsBinded)
					{
						if (isHurtBack)
						{
							changeMotion("DamageBodyBack", 0, 1f, true);
						}
						else
						{
							changeMotion("DamageBody", 0, 1f, true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Inside the ground window the jump counter restarts from 0. Otherwise a first jump counts as
	/// already spent. Walking off a ledge and jumping after the window gives mJumpNum=1, so one
	/// jump is allowed. The method returns true only when it posts a JumpRequest.
	/// </summary>
	public bool DoJump(float vspeed)
	{
		if(0 < mJumpInputCount)
		{
			mJumpNum = 0;
		}
		else if(mJumpNum == 0)
		{
			mJumpNum = 1;
		}

		if(mJumpNum < mJumpMax)
		{
			++mJumpNum;
			MainCharaPoint.JumpRequest = vspeed;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Loads 3 Aza, 11 Blood and 7 Yogore sprites. The lists only grow, so this is meant to run
	/// once, as Start does.
	/// </summary>
	private void loadSubTexture_()
	{
		Image image = null;

		image = new Image();
		image.load("data/System/Hurt/Aza_0.spr");
		mAzaList.Add(image);

		image = new Image();
		image.load("data/System/Hurt/Aza_1.spr");
		mAzaList.Add(image);

		image = new Image();
		image.load("data/System/Hurt/Aza_2.spr");
		mAzaList.Add(image);

		image = new Image();
		image.load("data/System/Hurt/Blood_0.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_1.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_2.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_3.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_4.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_5.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_6.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_7.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_8.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_9.spr");
		mBloodList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Blood_10.spr");
		mBloodList.Add(image);

		image = new Image();
		image.load("data/System/Hurt/Yogore_0.spr");
		mYogoreList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Yogore_1.spr");
		mYogoreList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Yogore_2.spr");
		mYogoreList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Yogore_3.spr");
		mYogoreList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Yogore_4.spr");
		mYogoreList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Yogore_5.spr");
		mYogoreList.Add(image);
		image = new Image();
		image.load("data/System/Hurt/Yogore_6.spr");
		mYogoreList.Add(image);
	}

	/// <summary>
	/// Both textures start all white so decals stamp onto a blank base. The RenderTexture is
	/// cleared by drawing white over it in pixel space. Any exception is logged and null is
	/// returned.
	/// </summary>
	private HurtTexture prepareSubTexture_(Parts part)
	{
		try
		{
			// パーツに合わせたテクスチャを生成 (テクスチャ幅：cSubTextureSize, 高さ:cSubTextureSize)
			Texture2D tex = new Texture2D(cSubTextureSize, cSubTextureSize);
			for(int x = 0; x < tex.width; x++)
			{
				for(int y = 0; y < tex.height; y++)
				{
					tex.SetPixel(x, y, Color.white);
				}
			}
			tex.Apply();
			part.SubTexture = tex;

			var rt = new RenderTexture(cSubTextureSize, cSubTextureSize, 0);
			RenderTexture.active = rt;
			GL.PushMatrix();
			GL.LoadPixelMatrix(0, cSubTextureSize, cSubTextureSize, 0);
			Graphics.DrawTexture(new Rect(0f, 0f, rt.width, rt.height), Texture2D.whiteTexture);
			GL.PopMatrix();
			if(!rt.IsCreated())
			{
				rt.Create();
			}

			return new HurtTexture {
				TargetParts = part,
				PartRenderTexture = rt,
				PartSubTexture = tex,
			};
		}
		catch(Exception e)
		{
			Debug.Log(e);
		}
		return null;
	}

	public void EditHurtTexture(HurtDamageType type, int index, float alpha = 0.25f, float scale = -1.0f)
	{
		// index must be a valid part index. Parts without decal textures return here.
		var HurtInfo = mHurtTexture[index];
		if(HurtInfo == null)
		{
			return;
		}

		lock(HurtCount)
		{
			if(!HurtCount.ContainsKey(HurtInfo))
			{
				var list = new List<int>();
				for(var i  = HurtDamageType.Aza; i < HurtDamageType.Num; i++)
				{
					list.Add(0);
				}
				HurtCount.Add(HurtInfo, list);
			}
			var counts = HurtCount[HurtInfo];
			// The post-increment compares the count before this call, so stamping continues while
			// it is 30 or less. That allows 31 stamps per type on each part.
			if(30 < counts[(int)type]++)
			{
				return;
			}
		}
		RenderTexture.active = HurtInfo.PartRenderTexture;
		GL.PushMatrix();
		GL.LoadPixelMatrix(0, cSubTextureSize, cSubTextureSize, 0);


		Texture2D damageTexture = null;
		switch(type)
		{
			case HurtDamageType.Aza:
				damageTexture = mAzaList[UnityEngine.Random.Range(0, mAzaList.Count)].Texture;
				// A negative scale means a random one per type: Aza 0.05 to 0.25, Blood 0.05 to
				// 0.5, Yogore 0.05 to 0.15.
				if (scale < 0f)
				{
					scale = UnityEngine.Random.Range(0.05f, 0.25f);
				}
				break;
			case HurtDamageType.Blood:
				damageTexture = mBloodList[UnityEngine.Random.Range(0, mBloodList.Count)].Texture;
				if (scale < 0f)
				{
					scale = UnityEngine.Random.Range(0.05f, 0.5f);
				}
				break;
			case HurtDamageType.Yogore:
				damageTexture = mYogoreList[UnityEngine.Random.Range(0, mYogoreList.Count)].Texture;
				if (scale < 0f)
				{
					scale = UnityEngine.Random.Range(0.05f, 0.15f);
				}
				break;
		}

		var width = scale * damageTexture.width;
		var height = scale * damageTexture.height;

		// The sprite is centred on a random integer pixel from 0 to 31 and may overhang the edges.
		// For example, a 64-pixel sprite at 0.25 scale is 16 pixels, and centre 10 gives a left
		// edge of 2.
		var randX = UnityEngine.Random.Range(0, cSubTextureSize) - width * 0.5f;
		var randY = UnityEngine.Random.Range(0, cSubTextureSize) - height * 0.5f;


		var to = new Rect(randX, randY, width, height);

		var fm = new Rect(0f, 0f, 1.0f, 1.0f);

		// The alpha tint makes repeated stamps build up gradually in the RenderTexture, which
		// keeps every earlier decal.
		UnityEngine.Graphics.DrawTexture(to, damageTexture, fm, 0, 0, 0, 0, new Color(1f, 1f, 1f, alpha));

		GL.PopMatrix();

		// ReadPixels copies from the active RenderTexture into the part's SubTexture, and Apply
		// uploads the copy. Clearing RenderTexture.active afterwards stops later drawing from
		// landing in this texture.
		HurtInfo.PartSubTexture.ReadPixels(new Rect(0f, 0f, HurtInfo.PartRenderTexture.width, HurtInfo.PartRenderTexture.height), 0, 0);
		HurtInfo.PartSubTexture.Apply();
		RenderTexture.active = null;
	}
}
