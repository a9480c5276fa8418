/*
 * Drives a wolf enemy doll: a close-range tackle that, on hitting a doll that is not already
 * bound, binds it and switches both into a looping bite, repeated bites that bloody a bound
 * player, and a finishing bite that releases the target. Each Update runs three switches over the
 * current motion name in a fixed order: motion events and hit spawning, then distance-based AI
 * choosing Stand, Walk, Run or Attack, then horizontal speed for that motion. Hits are
 * GameAttackCollision objects parented to the character point, and their callbacks capture the
 * player, collision and object from the frame that spawned them. Start registers the sounds played
 * by key, and DoDamage interrupts any motion with Dead or Stand.
 */
using MelbeFen;
using MelbeFen.Collision;
using MelbeFen.Doll;
using UnityEngine;

/// <summary>
/// オオカミ
/// </summary>
class Wolf : EnemyBase
{
    /// <summary>
    /// Both overrides only return constants to EnemyBase; how it uses them is up to the base class.
    /// </summary>
    protected override string GetDataDirName() { return "Wolf"; }
    protected override float GetCharaPointOffset() { return 60.0f; }

    protected override void Start()
    {
        // The base start runs first, so the team, collision box and sounds set below are what the
        // wolf ends up with.
        base.Start();

        Team = TeamId.Enemy;

        // サイズ変更
        MainCollision.Size = new Vector2(32.0f, 0.0f);
        // The body box is 32 wide with zero height, lifted 32 units above the character point.
        MainCollision.Offset = new Vector2(0.0f, 32.0f);

        // Each sound is registered under the key that playSound uses later; the five Damage_Common
        // keys are the ones the tackle picks from, and Fluid_Splash_00 plays at the finishing
        // bite.
        loadSound("Damage_Common_00", "Sound/Damage/Damage_Common_00");
        loadSound("Damage_Common_01", "Sound/Damage/Damage_Common_01");
        loadSound("Damage_Common_02", "Sound/Damage/Damage_Common_02");
        loadSound("Damage_Common_03", "Sound/Damage/Damage_Common_03");
        loadSound("Damage_Common_04", "Sound/Damage/Damage_Common_04");
        loadSound("Fluid_Splash_00", "Sound/Fluid/Fluid_Splash_00");

        // Starting in Stand matters because the AI switch acts only on Stand, Walk, Run and
        // Attack.
        changeMotion("Stand", 0, 0.0f, true);
    }

    protected override void Update()
    {
        // A bound partner runs this doll's update early; it runs once a frame.
        if (mIsAlreadyUpdate) return;
        base.Update();
        // Player minus wolf: with the player at x = 500 and the wolf at x = 200, diffMove.x = 300
        // and absX = 300, so the player is to the right.
        var diffMove = MelbeFen.Framework.MainPlayer.MainCharaPoint.Position - MainCharaPoint.Position;
        var absX = Mathf.Abs(diffMove.x);

        // In edit mode only base.Update runs: no events, AI or movement.
        if (IsEdit) { return; }
        // updateEvent runs twice per Update: here, before the event switch reads
        // CurrentMotionEvent, and again after the AI may have changed the motion.
        updateEvent();

        // モーションイベント
        switch (CurrentMotionName)
        {
            // 噛みつき
            case "Bite":
                // Decays sliding speed each frame, e.g. 30, 24, 19.2, so the wolf comes to rest
                // while biting.
                MainCharaPoint.MoveHorizon *= 0.8f;
                resetAnimDriven();
                // Without a bind the wolf drops back to Stand, and the break skips the hit code
                // below, which reads BindTarget.
                if (!IsBind) { changeOtherMotion("Stand"); break; }

                // 攻撃当たり
                if (CurrentMotionEvent != null)
                {
                    // 噛みつく
                    if (CurrentMotionEvent.Contains("Bite") || CurrentMotionEvent.Contains("LightBite"))
                    {
                        // player is null when the bound doll is not a PlayerBase; the blood and
                        // voice are skipped then, but the hit object is still spawned.
                        var player = BindTarget.GetComponent<PlayerBase>();

                        // 破損表現
                        if (player)
                        {
                            // The same amount of blood goes on the head, upper body and left hand.
                            player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HeadIndex, 0.25f);
                            player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.BodyTop2Index, 0.25f);
                            player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HandLIndex, 0.25f);
                        }

                        // 攻撃
                        var obj = new GameObject("Attack");
                        obj.transform.position = MainCharaPoint.transform.position;
                        // Parenting to the character point makes the hit box follow the wolf while
                        // it exists.
                        obj.transform.parent = MainCharaPoint.transform;
                        var col = obj.AddComponent<GameAttackCollision>();
                        col.Team = (int)Team;
                        col.IsIgnoreBindedDoll = false;
                        col.Parent = gameObject;
                        col.IsAutoVector = true;
                        col.IsAutoMotion = false;
                        col.Shape = ShapeId.Rect;
                        col.Size = new Vector2(64.0f, 0.0f);
                        col.Damage = 2.0f;
                        col.Life = 1;
                        // The callback runs later than this frame; it uses the captured player,
                        // obj and col, but reads CurrentMotionEvent as it stands at call time.
                        col.TriggerEnterReturnCallback = (receiver, result) =>
                        {
                            var target = receiver.Parent.GetComponent<DollBase>();
                            if (target == null) { return; }

                            // ダメージボイス
                            if (!target.IsDead && player != null && CurrentMotionEvent.Contains("Bite"))
                            {
                                player.PlayCommonLightDamageVoice();
                            }
                            CameraSetting.setQuake(10, 2);

                            // 死亡判定
                            if (target.IsDead)
                            {
                                changeMotion("BiteFinish");
                                target.changeMotion("Wolf_BindedBiteFinish");
                            }

                            // 血しぶき
                            {
                                // Two bursts come from the wolf's head. The second reuses the same
                                // arg, so it keeps the position and the 80 degree angle but widens
                                // the spread to 40 with smaller drops of scale 0.05 ± 0.01.
                                var fluidArg = new ParticleSystem.FluidArg();
                                fluidArg.Position = getPartPos(searchPartIndex("Head0"));
                                fluidArg.EmitAngle = 80.0f;
                                fluidArg.EmitAngleDiff = 10.0f;
                                fluidArg.EmitSpeed = 20.0f;
                                fluidArg.EmitSpeedDiff = 15.0f;
                                ParticleSystem.EmitBloodEffect(fluidArg);

                                fluidArg.EmitAngleDiff = 40.0f;
                                fluidArg.EmitSpeed = 20.0f;
                                fluidArg.EmitSpeedDiff = 10.0f;
                                fluidArg.Scale = 0.05f;
                                fluidArg.ScaleDiff = 0.01f;
                                ParticleSystem.EmitBloodEffect(fluidArg);
                            }

                            // The integer Random.Range excludes its max, so 0 to 4 picks one of
                            // five sounds with equal chance.
                            switch (Random.Range(0, 5))
                            {
                                case 0:
                                    playSound("Fluid_Damage_00");
                                    break;
                                case 1:
                                    playSound("Fluid_Damage_01");
                                    break;
                                case 2:
                                    playSound("Fluid_Damage_02");
                                    break;
                                case 3:
                                    playSound("Fluid_Damage_03");
                                    break;
                                case 4:
                                    playSound("Fluid_Damage_04");
                                    break;
                            }
                            var hitPos = Vector3.zero;
                            var nearestPos = Vector3.zero;
                            // The hit effect sits at the point on the receiver closest to the
                            // attack object; if no closest point is found, the attack object's own
                            // position is used.
                            if (receiver.GetClosestPoint(ref nearestPos, obj.transform.position))
                            {
                                hitPos = nearestPos;
                            }
                            else
                            {
                                hitPos = obj.transform.position;
                            }
                            ParticleSystem.EmitCommonEnemyHitEffect(hitPos);

                            // Reached only after a receiver with a DollBase was handled; a
                            // receiver without one returns early and leaves the collision valid.
                            col.IsValid = false;
                        };
                    }
                }

                // When the bite motion ends it restarts at a random frame, and the bound target
                // gets the same frame index so both animations stay aligned.
                if (IsEndMotion)
                {
                    // 攻撃終了
                    var frame = Random.Range(0, CurrentKeyFrameLength);
                    changeMotion(-1, frame);
                    if (BindTarget) { BindTarget.changeMotion(-1, frame); }
                }
                break;
            case "BiteFinish":
                MainCharaPoint.MoveHorizon *= 0.8f;
                resetAnimDriven();
                // Set on every frame because IsRepeat is set to true again near the end of each
                // Update; it stops BiteFinish from looping so IsEndMotion can be reached.
                IsRepeat = false;
                // The return skips the AI and movement switches for the frame in which BiteFinish
                // ends.
                if (IsEndMotion) { changeMotion("Stand"); return; }

                if (BindTarget)
                {
                    var player = BindTarget.GetComponent<PlayerBase>();

                    // 噛みつく
                    if (CurrentMotionEvent != null)
                    {
                        // "FinishBite" also contains "Bite", so a finishing event runs both this
                        // block and the next one.
                        if (CurrentMotionEvent.Contains("Bite"))
                        {
                            {
                                var fluidArg = new ParticleSystem.FluidArg();
                                fluidArg.Position = getPartPos(searchPartIndex("Head0"));
                                fluidArg.EmitAngle = 80.0f;
                                fluidArg.EmitAngleDiff = 10.0f;
                                fluidArg.EmitSpeed = 10.0f;
                                fluidArg.EmitSpeedDiff = 15.0f;
                                ParticleSystem.EmitBloodEffect(fluidArg);

                                if (player != null) { player.PlayCommonLightDamageVoice(); }
                            }

                            switch (Random.Range(0, 5))
                            {
                                case 0:
                                    playSound("Fluid_Damage_00");
                                    break;
                                case 1:
                                    playSound("Fluid_Damage_01");
                                    break;
                                case 2:
                                    playSound("Fluid_Damage_02");
                                    break;
                                case 3:
                                    playSound("Fluid_Damage_03");
                                    break;
                                case 4:
                                    playSound("Fluid_Damage_04");
                                    break;
                            }
                        }

                        // 止め噛みつき
                        if (CurrentMotionEvent.Contains("FinishBite"))
                        {
                            if (player)
                            {
                                // The finishing bite adds a BloodSplash value and the same three
                                // blood marks as a normal bite.
                                player.BloodSplash = 100.0f;
                                player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HeadIndex, 0.25f);
                                player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.BodyTop2Index, 0.25f);
                                player.EditHurtTexture(PlayerBase.HurtDamageType.Blood, player.HandLIndex, 0.25f);
                            }
                            CameraSetting.setQuake(20, 1);

                            // 血しぶき
                            {
                                var fluidArg = new ParticleSystem.FluidArg();
                                fluidArg.Position = getPartPos(searchPartIndex("Head0"));
                                fluidArg.EmitAngle = 80.0f;
                                fluidArg.EmitAngleDiff = 10.0f;
                                fluidArg.EmitSpeed = 30.0f;
                                fluidArg.EmitSpeedDiff = 15.0f;
                                ParticleSystem.EmitBloodEffect(fluidArg);

                                fluidArg.EmitAngleDiff = 40.0f;
                                fluidArg.EmitSpeed = 20.0f;
                                fluidArg.EmitSpeedDiff = 10.0f;
                                fluidArg.Scale = 0.05f;
                                fluidArg.ScaleDiff = 0.03f;
                                ParticleSystem.EmitBloodEffect(fluidArg);
                            }

                            if (player != null) { player.PlayCommonLightDamageVoice(); }
                            // The finishing bite plays the splash and one random damage sound on
                            // top of the voice.
                            playSound("Fluid_Splash_00");
                            switch (Random.Range(0, 5))
                            {
                                case 0:
                                    playSound("Fluid_Damage_00");
                                    break;
                                case 1:
                                    playSound("Fluid_Damage_01");
                                    break;
                                case 2:
                                    playSound("Fluid_Damage_02");
                                    break;
                                case 3:
                                    playSound("Fluid_Damage_03");
                                    break;
                                case 4:
                                    playSound("Fluid_Damage_04");
                                    break;
                            }

                            // The release comes last, so BindTarget and player are still usable
                            // for the effects above.
                            unbindDoll(BindTarget);
                        }
                    }
                }
                break;
            // 攻撃（体当たり）
            case "Attack":
                // 攻撃当たり
                if (CurrentMotionEvent != null)
                {
                    // 攻撃
                    if (CurrentMotionEvent.Contains("Tackle"))
                    {
                        var obj = new GameObject("Tackle");
                        obj.transform.position = MainCharaPoint.transform.position;
                        obj.transform.parent = MainCharaPoint.transform;
                        var col = obj.AddComponent<GameAttackCollision>();
                        col.Team = (int)Team;
                        col.Parent = gameObject;
                        col.IsAutoVector = false;
                        // Direction follows Frip. With Frip = -1 (player to the right), Vector is
                        // (48, 10) and Offset is (32, 0), so the box sits on and pushes toward the
                        // right.
                        col.Vector = new Vector2(Frip * -48, 10.0f);
                        col.Shape = ShapeId.Rect;
                        col.Size = new Vector2(32.0f, 0.0f);
                        col.Offset = new Vector2(Frip * -32, 0.0f);
                        col.Damage = 20.0f;
                        col.Life = 7;
                        col.TriggerEnterReturnCallback = (receiver, result) =>
                        {
                            var target = receiver.Parent.GetComponent<DollBase>();
                            // A hit on an object without a DollBase is logged and ignored.
                            if (target == null)
                            {
                                MelbeFen.Debug.Logger.AddLog(DollName, "なんか変なのにあたった");
                                return;
                            }
                            // A target that is already bound is skipped, and col stays valid, so
                            // the tackle can still catch another doll.
                            if (target.IsBinded) { return; }

                            switch (Random.Range(0, 5))
                            {
                                case 0:
                                    playSound("Damage_Common_00");
                                    break;
                                case 1:
                                    playSound("Damage_Common_01");
                                    break;
                                case 2:
                                    playSound("Damage_Common_02");
                                    break;
                                case 3:
                                    playSound("Damage_Common_03");
                                    break;
                                case 4:
                                    playSound("Damage_Common_04");
                                    break;
                            }

                            var player = target.GetComponent<PlayerBase>();
                            if (player != null) { player.PlayCommonLightDamageVoice(); }

                            if (Random.Range(0, 100) < 100)
                            {
                                var arg = new DollBase.BindArg();
                                arg.BindType = DollBase.BindTypeId.Catch;
                                arg.BindOrder = DollBase.BindOrderId.Above;
                                arg.BindFrip = DollBase.BindFripId.Reverse;
                                arg.BindParts = null;
                                // Only a successful bind sets the quake, the release count and the
                                // paired bite motions from frame 0. On failure no motion changes,
                                // but col is still invalidated below.
                                if (bindDoll(target, arg))
                                {
                                    CameraSetting.setQuake(30, 5);

                                    BindReleaseCount = 30;
                                    changeMotion("Bite", 0, 0.0f, true);
                                    target.changeMotion("Wolf_BindedBite", 0, 0.0f, true);
                                }
                            }
                            else
                            {
                                var hitPos = Vector3.zero;
                                var nearestPos = Vector3.zero;
                                if (receiver.GetClosestPoint(ref nearestPos, obj.transform.position))
                                {
                                    hitPos = nearestPos;
                                }
                                else
                                {
                                    hitPos = obj.transform.position;
                                }
                                ParticleSystem.EmitCommonEnemyHitEffect(hitPos);
                            }

                            col.IsValid = false;
                        };
                    }
                }

                // モーションリセット
                if (!IsAnimDriven) { setAnimDriven(3); }
                break;
            // アニメ駆動終了
            default:
                if (IsAnimDriven) { resetAnimDriven(); }
                break;
        }

        // AI
        // 移動
        switch (CurrentMotionName)
        {
            // 歩く、走る系
            case "Stand":
            case "Walk":
            case "Run":
                // Distance bands: absX ≤ 128 gives Stand, 128 to 200 gives Attack, over 200 and
                // under 600 gives Run, 600 to under 1280 gives Walk, and 1280 or more gives Stand.
                // For example, absX = 150 gives Attack, 400 gives Run and 700 gives Walk.
                if (absX < 1280)
                {
                    if (128 < absX)
                    {
                        if (200 < absX && absX < 600)
                        {
                            // Player to the right (diffMove.x > 0) sets Frip = -1, and Run speed
                            // Frip * -30 then becomes +30, moving toward the player.
                            if (diffMove.x > 0)
                            {
                                changeOtherMotion("Run", 0, 4.0f, false);
                                Frip = -1;
                            }
                            else
                            {
                                changeOtherMotion("Run", 0, 4.0f, false);
                                Frip = 1;
                            }
                        }
                        else
                        {
                            // This branch is reached only for absX ≤ 200 or absX ≥ 600, so in
                            // practice absX < 400 here means the Attack band.
                            if (absX < 400)
                            {
                                // Attack keeps the current Frip, so the tackle faces wherever the
                                // last Walk or Run turned the wolf.
                                changeOtherMotion("Attack", 0, 1.0f, false);
                            }
                            else
                            {
                                if (diffMove.x > 0)
                                {
                                    changeOtherMotion("Walk", 0, 2.0f, false);
                                    Frip = -1;
                                }
                                else
                                {
                                    changeOtherMotion("Walk", 0, 2.0f, false);
                                    Frip = 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        changeOtherMotion("Stand", 0, 2.0f, false);
                    }
                }
                else
                {
                    changeOtherMotion("Stand", 0, 2.0f, false);
                }
                break;
            // 攻撃
            case "Attack":
                // While attacking, the AI waits for the motion to finish and then returns to
                // Stand.
                if (IsEndMotion)
                {
                    changeOtherMotion("Stand", 0, 2.0f, false);
                }
                break;
        }

        // Every motion repeats by default from here on; BiteFinish turns this off again in its own
        // case.
        IsRepeat = true;
        updateEvent();
        switch (CurrentMotionName)
        {
            // 死亡
            case "Dead":
                // Dead slides to a stop, Stand halts, and Walk and Run move at 10 and 30 opposite
                // to Frip. Motions not listed keep their current speed, except the bite motions,
                // which decay it in the first switch.
                MainCharaPoint.MoveHorizon *= 0.8f;
                break;
            // 止まる系
            case "Stand":
                MainCharaPoint.MoveHorizon = 0.0f;
                break;
            // 歩く系
            case "Walk":
                MainCharaPoint.MoveHorizon = Frip * -10;
                break;
            // 走る系
            case "Run":
                MainCharaPoint.MoveHorizon = Frip * -30;
                break;
        }
    }

    protected override void DoDamage(DamageArg arg)
    {
        // The base handles the damage first, so IsDead below already includes this hit.
        base.DoDamage(arg);

        if (IsDead)
        {
            changeOtherMotion("Dead");
        }
        else
        {
            // Any hit the wolf survives restarts Stand from frame 0, which cuts off Attack or a
            // bite without calling unbindDoll here; the AI chooses again on the next Update.
            changeMotion("Stand", 0, 1.0f, false);
        }
    }
}
