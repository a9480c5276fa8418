/*
 * Drives one enemy doll that walks toward the main player, hops or tackles when close, latches
 * onto a victim's head, bites until the victim dies and then plays a timed blood spray. Update is
 * a two-stage state machine keyed on the motion name. The first switch picks the next motion from
 * distance and landing checks, then updateEvent is called, and the second switch applies movement
 * and reacts to motion events for whatever motion is current by then. Attacks are short-lived
 * GameAttackCollision children whose trigger callbacks bind, damage or bounce. BloodSplash carries
 * the spray strength across frames, and DoDamage overrides whatever motion is playing.
 */
using MelbeFen;
using MelbeFen.Collision;
using MelbeFen.Doll;
using System.Linq;
using UnityEngine;
using static MelbeFen.Doll.DollObject;
using static ParticleSystem;

/// <summary>
/// An EnemyBase whose behaviour state is the playing motion name; the two properties below are its
/// only state of its own.
/// </summary>
class Hopper : EnemyBase
{
    protected override string GetDataDirName() { return "Hopper"; }

    protected override float GetCharaPointOffset() { return 24f; }

    /// <summary>
    /// Per-instance scale, rolled in Start, that multiplies the jump impulse and the tackle's air
    /// speed, so separate instances jump and tackle with different strength.
    /// </summary>
    float JumpKotaisa { get; set; } = 1.0f;
    /// <summary>
    /// Strength of the finisher spray, 0 to 100. The "Finish" event sets it to 100, and it is
    /// multiplied by 0.98 on each update while BindHeadFinish plays. It starts at 0, so no spray
    /// appears before the first "Finish".
    /// </summary>
    float BloodSplash { get; set; }

    protected override void Start()
    {
        // HP is assigned before base.Start runs, while the team, collision shape and jump scale
        // are set after it.
        HP = 30f;

        base.Start();

        Team = TeamId.Enemy;

        // The main collision is sized 32 by 0 and offset 32 units up from the chara point.
        MainCollision.Size = new Vector2(32, 0);
        MainCollision.Offset = new Vector2(0, 32);

        // The float overload of Range includes both ends, so the scale lies in 0.9..1.25; for
        // example, 1.1 gives a jump impulse of 22 and a tackle air speed of 27.5.
        JumpKotaisa = Random.Range(0.9f, 1.25f);

        // The keys registered here are the names later passed to playSound; the hit callbacks pick
        // one of the five numbered variants with Random.Range(0, 5).
        loadSound("Damage_Common_00", "Sound/Damage/Damage_Common_00");
        loadSound("Damage_Common_01", "Sound/Damage/Damage_Common_01");
        loadSound("Damage_Common_02", "Sound/Damage/Damage_Common_02");
        loadSound("Damage_Common_03", "Sound/Damage/Damage_Common_03");
        loadSound("Damage_Common_04", "Sound/Damage/Damage_Common_04");

        loadSound("Fluid_Damage_00", "Sound/Fluid/Fluid_Damage_00");
        loadSound("Fluid_Damage_01", "Sound/Fluid/Fluid_Damage_01");
        loadSound("Fluid_Damage_02", "Sound/Fluid/Fluid_Damage_02");
        loadSound("Fluid_Damage_03", "Sound/Fluid/Fluid_Damage_03");
        loadSound("Fluid_Damage_04", "Sound/Fluid/Fluid_Damage_04");

        loadSound("Fluid_Splash_00", "Sound/Fluid/Fluid_Splash_00");

        loadSound("Fluid_Swallow_00", "Sound/Fluid/Fluid_Swallow_00");

        // Starting in Stand0 puts the doll into the approach branch of the first switch on its
        // first Update.
        changeMotion("Stand0", 0, 0f, true);
    }

    protected override void Update()
    {
        // A bound partner runs this doll's update early; it runs once a frame.
        if (mIsAlreadyUpdate) return;
        base.Update();

        // In edit mode the base update still runs, but no AI, movement or attack is applied.
        if (IsEdit)
        {
            return;
        }

        // First stage: choose the next motion from the motion now playing. The second switch reads
        // CurrentMotionName again after updateEvent, so it acts on whatever motion these calls
        // leave current.
        switch (CurrentMotionName)
        {
            case "Walk":
            case "Stand0":
                {
                    // Without a main player the doll keeps its motion; the second switch still
                    // applies Stand0's zero speed or Walk's constant speed.
                    if (MelbeFen.Framework.MainPlayer == null)
                    {
                        break;
                    }
                    // Only the horizontal gap matters. Beyond 640 units the doll stands, and
                    // inside that range the checks below run on every frame.
                    Vector3 side = MelbeFen.Framework.MainPlayer.MainCharaPoint.Position - MainCharaPoint.Position;
                    float length = Mathf.Abs(side.x);
                    if (length < 640)
                    {
                        // These rolls repeat every frame while in range. At 35% per frame, the
                        // chance of no jump over 5 frames within 100 units is about 0.65^5 ≈ 12%.
                        // The checks are not exclusive: each passing check makes its own
                        // changeOtherMotion call in this order, and the walk-or-stand call after
                        // them is made on every in-range frame.
                        if (length < 100 && Random.Range(0, 100) < 35)
                        {
                            changeOtherMotion("Jump");
                        }
                        if (length < 400 && Random.Range(0, 100) < 5)
                        {
                            changeOtherMotion("Tackle");
                        }
                        // Past 96 units the doll walks toward the player, otherwise it stands. For
                        // example, a player 200 units to the right gives side.x = 200 and Frip =
                        // -1, and Walk's MoveHorizon = Frip * -6 = +6 moves right.
                        if (96 < length)
                        {
                            if (side.x > 0)
                            {
                                changeOtherMotion("Walk");
                                Frip = -1;
                            }
                            else
                            {
                                changeOtherMotion("Walk");
                                Frip = 1;
                            }
                        }
                        else
                        {
                            changeOtherMotion("Stand0");
                        }
                    }
                    else
                    {
                        changeOtherMotion("Stand0");
                    }
                }
                break;
            case "Jump":
            case "Tackle":
                {
                    // Landing is detected two ways. After a tackle bounce the doll is in free
                    // move: it probes the floor along twice its move vector or checks IsLanding,
                    // and leaves free move when either succeeds. Otherwise it waits for the motion
                    // to end on the ground.
                    bool land = false;

                    if (MainCharaPoint.IsFreeMove)
                    {
                        if (MainCharaPoint.checkFloorCollision(MainCharaPoint.MoveVector * 2, 1) || MainCharaPoint.IsLanding)
                        {
                            MainCharaPoint.IsFreeMove = false;
                            land = true;
                        }
                    }
                    else if (IsEndMotion && IsAir == false)
                    {
                        land = true;
                    }

                    if (land)
                    {
                        changeOtherMotion("Landing");
                    }
                }
                break;
            case "Landing":
                {
                    // Landing plays to its end, then returns to Stand0 so the approach logic
                    // resumes.
                    if (IsEndMotion)
                    {
                        changeOtherMotion("Stand0", 0, 2f);
                    }
                }
                break;
            default:
                break;
        }

        // Repeating is the default each frame; the bind, jump and tackle cases below clear it for
        // the frames they run.
        IsRepeat = true;

        // Called between the two stages, so the second stage reads motion events after the motion
        // choice above.
        updateEvent();

        // Second stage: apply movement and react to CurrentMotionEvent for the motion now current.
        switch (CurrentMotionName)
        {
            case "Dead":
                {
                    // Death slides to a stop: horizontal speed keeps 80% per frame, so 10 frames
                    // leave about 11%.
                    MainCharaPoint.MoveHorizon *= 0.8f;
                }
                break;
            case "BindHeadFinish":  // ->頭部を食いちぎる準備
                {
                    IsRepeat = false;

                    // 食べる位置は首で確定

                    int pi = BindTarget.searchPartIndex("Neck");
                    // Every spray in this case comes from the bound doll's neck, and the "Drain"
                    // event also uses the neck's part index pi for blood marks.
                    Vector2 pos = BindTarget.getPartPos(pi);

                    if (CurrentMotionEvent != null)
                    {
                        // "Finish" starts the spray: BloodSplash jumps to 100, and the victim's
                        // head, two upper-body parts and the HandLIndex part each get five passes
                        // of blood marks.
                        if (CurrentMotionEvent.Contains("Finish"))
                        {
                            playSound("Fluid_Damage_00");
                            playSound("Fluid_Splash_00");

                            BloodSplash = 100;

                            PlayerBase player = BindTarget.GetComponent<PlayerBase>();
                            if (player != null)
                            {
                                player.PlayCommonLightDamageVoice();
                            }
                            
                            if (player)
                            {
                                for (int i = 0; i < 5; i++)
                                {
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HeadIndex, 0.8f);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.BodyTopIndex, 0.8f);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.BodyTop2Index, 0.8f);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HandLIndex, 0.25f, -1);
                                }
                            }
                        }

                        // "Drain" adds a wide, slow, small-droplet spray at the neck and three
                        // passes of blood marks that include the neck index found above.
                        if (CurrentMotionEvent.Contains("Drain"))
                        {
                            playSound("Fluid_Swallow_00");

                            EmitBloodEffect(new FluidArg() { Position = pos, EmitAngle = 90, EmitAngleDiff = 90, EmitSpeed = 8, EmitSpeedDiff = 3f, Scale = 0.05f, ScaleDiff = 0.01f });

                            PlayerBase player = BindTarget.GetComponent<PlayerBase>();
                            if (player)
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, pi, 0.25f, -1);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HeadIndex, 0.25f, -1);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.BodyTop2Index, 0.25f, -1);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HandLIndex, 0.25f, -1);
                                }
                            }
                        }

                    }

                    // Spray strength follows BloodSplash. At 100 the jet is 80°±5 at speed 30 with
                    // 10 drops, plus a second 90°±90 spray at speed 20 with 5 drops. At 70 the jet
                    // falls to speed 21 and 7 drops. The wide spray stops about 35 updates after
                    // "Finish", once the value is no longer above 50, and the jet stops after
                    // about 60.
                    if (BloodSplash > 30)
                    {
                        EmitBloodEffect(new FluidArg() { Position = pos, EmitAngle = 80, EmitAngleDiff = 5, EmitSpeed = 30 * BloodSplash / 100, EmitSpeedDiff = 5f, Num = (int)(10 * BloodSplash / 100) });
                    }

                    if (BloodSplash > 50)
                    {
                        EmitBloodEffect(new FluidArg() { Position = pos, EmitAngle = 90, EmitAngleDiff = 90, EmitSpeed = 20 * BloodSplash / 100, EmitSpeedDiff = 5f, Num = 5 });
                    }

                    // Decay is 2% per update while this motion plays; the thresholds above, not
                    // this check, are what end the spray.
                    if (BloodSplash > 0)
                    {
                        BloodSplash *= 0.98f;
                    }

                    // At the motion end, both dolls are sent to the same key frame, five before
                    // the end, with the same r in 1..14 (the int overload excludes 15). This keeps
                    // victim and Hopper in step over the last frames.
                    if (IsEndMotion)
                    {
                        int r = Random.Range(1, 15);
                        if (BindTarget)
                        {
                            BindTarget.changeMotion(-1, BindTarget.CurrentKeyFrameLength - 5, r);
                        }
                        changeMotion(-1, CurrentKeyFrameLength - 5, r);
                    }
                }
                break;
            case "BindHead":    // ->頭部に食いついた
                {
                    // If the bind has been released, the doll drops back to Stand0 instead of
                    // biting.
                    if (IsBind == false)
                    {
                        changeOtherMotion("Stand0", 0, 1, true);
                    }
                    else
                    {

                        IsRepeat = false;
                        if (CurrentMotionEvent != null)
                        {
                            // Each "Attack" event marks the victim and spawns a bite box on the
                            // chara point with Life 1 and damage 10. Unlike the jump and tackle
                            // boxes, it sets IsIgnoreBindedDoll to false.
                            if (CurrentMotionEvent.Contains("Attack"))
                            {
                                PlayerBase player = BindTarget.GetComponent<PlayerBase>();
                                if (player)
                                {
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HeadIndex, 0.25f, -1);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.BodyTop2Index, 0.25f, -1);
                                    player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HandLIndex, 0.25f, -1);
                                }

                                GameObject obj = new GameObject("Attack");
                                obj.transform.position = MainCharaPoint.transform.position;
                                obj.transform.parent = MainCharaPoint.transform;
                                var col = obj.AddComponent<GameAttackCollision>();
                                col.Team = (int)Team;
                                col.IsIgnoreBindedDoll = false;
                                col.Parent = gameObject;
                                col.IsAutoVector = true;
                                col.IsAutoMotion = false;
                                col.Shape = ShapeId.Rect;
                                col.Size = new Vector2(64, 0);
                                col.Damage = 10f;
                                col.Life = 1;
                                // On a bite hit, a living target is moved to 2..5 key frames
                                // before its motion end (a dead one to 3), and the camera shakes.
                                // A dead target switches both dolls into the finisher pair. player
                                // is the victim captured when the box was made, and it is null for
                                // a non-player doll.
                                col.TriggerEnterReturnCallback = (CollisionRigidBody receiver, CollisionRigidBody.CallbackResult result) =>
                                {
                                    DollBase doll = receiver.Parent.GetComponent<DollBase>();
                                    if (doll == null)
                                    {
                                        return;
                                    }

                                    if (doll.IsDead == false)
                                    {
                                        if (player != null)
                                        {
                                            player.PlayCommonLightDamageVoice();
                                        }

                                        doll.changeMotion(-1, doll.CurrentKeyFrameLength - Random.Range(2, 6), 1f);
                                    }
                                    else
                                    {
                                        doll.changeMotion(-1, doll.CurrentKeyFrameLength - 3, 1f);
                                    }
                                    
                                    CameraSetting.setQuake(10, 2);

                                    if (doll.IsDead)
                                    {
                                        changeMotion("BindHeadFinish", 0, 1f, true);
                                        doll.changeMotion("Hopper_BindedHeadFinish", 0, 1f, true);
                                    }

                                    // Two sprays come from this Hopper's own head part: a narrow
                                    // one at speed 20±15, then the same argument widened to 80°±40
                                    // at 20±10 with smaller droplets.
                                    FluidArg arg = new FluidArg() { Position = getPartPos(searchPartIndex("Head")), EmitAngle = 80, EmitAngleDiff = 10, EmitSpeed = 20, EmitSpeedDiff = 15f };
                                    ParticleSystem.EmitBloodEffect(arg);
                                    arg.EmitAngleDiff = 40;
                                    arg.EmitSpeed = 20;
                                    arg.EmitSpeedDiff = 10f;
                                    arg.Scale = 0.05f;
                                    arg.ScaleDiff = 0.01f;
                                    ParticleSystem.EmitBloodEffect(arg);

                                    switch (Random.Range(0, 5))
                                    {
                                        case 0: playSound("Fluid_Damage_00"); break;
                                        case 1: playSound("Fluid_Damage_01"); break;
                                        case 2: playSound("Fluid_Damage_02"); break;
                                        case 3: playSound("Fluid_Damage_03"); break;
                                        case 4: playSound("Fluid_Damage_04"); break;
                                    }

                                    // The hit effect goes to the receiver point closest to the
                                    // box; if GetClosestPoint reports failure, the box's own
                                    // position is used.
                                    Vector3 aPos = Vector3.zero;
                                    Vector3 hPos = Vector3.zero;
                                    if (receiver.GetClosestPoint(ref aPos, col.transform.position))
                                    {
                                        hPos = aPos;
                                    }
                                    else
                                    {
                                        hPos = col.transform.position;
                                    }

                                    EmitCommonEnemyHitEffect(hPos);

                                    // The box is marked invalid after the contact it handled.
                                    col.IsValid = false;
                                };
                            }
                        }

                        if (IsEndMotion)
                        {
                            // Without a kill, the bite loops back to key frame 8 or 9 with a
                            // random 1..4 as the last argument; both int upper bounds are
                            // exclusive.
                            changeMotion(-1, Random.Range(8, 10), Random.Range(1, 5));
                        }
                    }
                }
                break;
            case "Stand0":
                {
                    MainCharaPoint.MoveHorizon = 0;
                }
                break;
            case "Walk":
                {
                    // Walk moves 6 units per frame in the direction opposite Frip's sign, matching
                    // the facing chosen in the first stage.
                    MainCharaPoint.MoveHorizon = Frip * -6;
                }
                break;
            // On the ground, jump speed decays 20% per frame; airborne, the doll moves 5 units
            // opposite Frip's sign, toward the side Walk chose.
            case "Jump":
                {
                    IsRepeat = false;
                    if (!MainCharaPoint.IsAir)
                    {
                        MainCharaPoint.MoveHorizon *= 0.8f;
                    }
                    else
                    {
                        MainCharaPoint.MoveHorizon = Frip * -5;
                    }
                    if (CurrentMotionEvent != null)
                    {
                        // The "Jump" event spawns a grab box 16 units ahead (Frip * -16) with
                        // damage 2 and Life 25. The jump request of 20 * JumpKotaisa ranges from
                        // 18 to 25.
                        if (CurrentMotionEvent.Contains("Jump"))
                        {
                            GameObject obj = new GameObject("Jump");
                            obj.transform.position = MainCharaPoint.transform.position;
                            obj.transform.parent = MainCharaPoint.transform;
                            var col = obj.AddComponent<GameAttackCollision>();
                            col.Team = (int)Team;
                            col.Parent = gameObject;
                            col.IsAutoVector = true;
                            col.IsAutoMotion = false;
                            col.Shape = ShapeId.Rect;
                            col.Size = new Vector2(16, 0);
                            col.Offset = new Vector2(Frip * -16, 0);
                            col.Damage = 2f;
                            col.Life = 25;
                            col.TriggerEnterReturnCallback = (CollisionRigidBody receiver, CollisionRigidBody.CallbackResult result) =>
                            {
                                // Receivers that are not dolls are only logged. A doll already
                                // bound is skipped without invalidating the box. A successful
                                // bindDoll attaches this doll below the victim's Head part.
                                DollBase db = receiver.Parent.GetComponent<DollBase>();
                                if (db == null)
                                {
                                    MelbeFen.Debug.Logger.AddLog(DollName, "なんか変なのにあたった");
                                    return;
                                }

                                if (db.IsBinded)
                                {
                                    return;
                                }

                                {
                                    PlayerBase player = db.GetComponent<PlayerBase>();
                                    if (player != null)
                                    {
                                        player.PlayCommonLightDamageVoice();
                                    }
                                }

                                DollObject.BindArg arg = new DollObject.BindArg();
                                arg.BindType = BindTypeId.Attach;
                                arg.BindOrder = BindOrderId.Below;
                                arg.BindFrip = BindFripId.None;
                                Parts p = db.tryGetPart("Head");
                                arg.BindParts = p;
                                if (bindDoll(db, arg))
                                {
                                    CameraSetting.setQuake(30, 5);
                                    BindReleaseCount = 30;
                                    changeMotion("BindHead", 0, 0f, true);
                                    // Relative facing picks the pairing: the same Frip uses Below
                                    // with the victim's "Back" motion, and the opposite Frip uses
                                    // Above with the plain one.
                                    if (Frip == db.Frip)
                                    {
                                        BindOrder = BindOrderId.Below;
                                        db.changeMotion("Hopper_BindedHeadBack", 0, 0f, true);
                                    }
                                    else
                                    {
                                        BindOrder = BindOrderId.Above;
                                        db.changeMotion("Hopper_BindedHead", 0, 0f, true);
                                    }

                                    switch (Random.Range(0, 5))
                                    {
                                        case 0: playSound("Damage_Common_00"); break;
                                        case 1: playSound("Damage_Common_01"); break;
                                        case 2: playSound("Damage_Common_02"); break;
                                        case 3: playSound("Damage_Common_03"); break;
                                        case 4: playSound("Damage_Common_04"); break;
                                    }

                                    {
                                        Vector3 aPos = Vector3.zero;
                                        Vector3 hPos = Vector3.zero;
                                        if (receiver.GetClosestPoint(ref aPos, col.transform.position))
                                        {
                                            hPos = aPos;
                                        }
                                        else
                                        {
                                            hPos = col.transform.position;
                                        }

                                        EmitCommonEnemyHitEffect(hPos);
                                    }
                                }

                                // Reached after every bind attempt, successful or not; only the
                                // early returns above skip it.
                                col.IsValid = false;
                            };
                            MainCharaPoint.JumpRequest = 20 * JumpKotaisa;
                        }
                    }
                }
                break;
            case "Tackle":
                {
                    IsRepeat = false;
                    if (!MainCharaPoint.IsAir)
                    {
                        MainCharaPoint.MoveHorizon *= 0.8f;
                    }
                    else
                    {
                        // Air speed here is 25 * JumpKotaisa, for example 22.5 at 0.9 and 31.25 at
                        // 1.25, far faster than Walk's 6.
                        MainCharaPoint.MoveHorizon = Frip * -25 * JumpKotaisa;
                    }
                    if (CurrentMotionEvent != null)
                    {
                        // Tackle reacts to the same "Jump" event name. Its box does 10 damage with
                        // Life 15, and the jump request of 15 * JumpKotaisa ranges from 13.5 to
                        // 18.75.
                        if (CurrentMotionEvent.Contains("Jump"))
                        {
                            GameObject obj = new GameObject("Tackle");
                            obj.transform.position = MainCharaPoint.transform.position;
                            obj.transform.parent = MainCharaPoint.transform;
                            var col = obj.AddComponent<GameAttackCollision>();
                            col.Team = (int)Team;
                            col.Parent = gameObject;
                            col.IsAutoVector = true;
                            col.Shape = ShapeId.Rect;
                            col.Size = new Vector2(16, 0);
                            col.Offset = new Vector2(Frip * -16, 0);
                            col.Damage = 10f;
                            col.Life = 15;
                            col.TriggerEnterReturnCallback = (CollisionRigidBody receiver, CollisionRigidBody.CallbackResult result) =>
                            {
                                switch (Random.Range(0, 5))
                                {
                                    case 0: playSound("Damage_Common_00"); break;
                                    case 1: playSound("Damage_Common_01"); break;
                                    case 2: playSound("Damage_Common_02"); break;
                                    case 3: playSound("Damage_Common_03"); break;
                                    case 4: playSound("Damage_Common_04"); break;
                                }

                                // On a tackle hit, the doll bounces: x velocity is reversed and
                                // halved, and 5 is added to y, so (20, -3) becomes (-10, 2). The
                                // doll snaps to the receiver's closest point, enters free move
                                // with that speed, and restarts Jump from key frame 5, so the
                                // first stage's free-move landing check ends the bounce.
                                Vector3 tmp = MainCharaPoint.MoveVector;
                                tmp.x *= -0.5f;
                                tmp.y += 5;

                                Vector3 pos = Vector3.zero;
                                if (receiver.GetClosestPoint(ref pos, MainCharaPoint.Position))
                                {
                                    MainCharaPoint.setPos(pos);
                                }

                                MainCharaPoint.IsFreeMove = true;
                                MainCharaPoint.SetSpeedRequest = tmp;
                                MainCharaPoint.MoveHorizon = 0;
                                changeMotion("Jump", 5, 1f, false);

                                {
                                    Vector3 aPos = Vector3.zero;
                                    Vector3 hPos = Vector3.zero;
                                    if (receiver.GetClosestPoint(ref aPos, col.transform.position))
                                    {
                                        hPos = aPos;
                                    }
                                    else
                                    {
                                        hPos = col.transform.position;
                                    }

                                    EmitCommonEnemyHitEffect(hPos);
                                }

                                col.IsValid = false;
                            };
                            MainCharaPoint.JumpRequest = 15 * JumpKotaisa;
                        }
                    }
                }
                break;
            case "Landing":
                {
                    // Landing slides to a stop at 80% speed per frame, like Dead.
                    MainCharaPoint.MoveHorizon *= 0.8f;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The base applies the damage first, and IsDead is read after it. A lethal hit plays Dead, and
    /// any other hit restarts Stand0 from frame 0, cutting off whatever was playing, including a
    /// jump, tackle or bite.
    /// </summary>
    protected override void DoDamage(DamageArg arg)
    {
        base.DoDamage(arg);
        if (IsDead)
        {
            changeOtherMotion("Dead", 0, 1f, true);
        }
        else
        {
            changeMotion("Stand0", 0, 1f, false);
        }
    }
}
