/*
 * A flying enemy with 30 HP that ignores gravity and moves only through FlyingSpeed, which Update
 * hands to MainCharaPoint.SetSpeedRequest at the end of every frame. While waiting, it speeds up
 * horizontally toward the player when within 640 on x. It also bobs vertically depending on
 * whether there is floor within 200 below, and turns to face the player. Within 300 it has a 5 in
 * 100 chance each frame to start "Attack0". At the attack's "AttackStart" event it lunges toward
 * the player at speed 30 and spawns a child capsule hit collision. When that collision hits, it
 * shows blood and hit effects, plays one of five damage sounds, and then disables itself. Taking
 * damage leads either to "Dead", where vertical speed grows without limit, or back to "Wait".
 */
using System;
using UnityEngine;

using MelbeFen.Collision;
using static MelbeFen.Framework;
using Debug = MelbeFen.Debug;

/// <summary>
/// プレイヤーに寄って突進してくる飛行エネミー
/// </summary>
class FootBat : EnemyBase
{
    /// <summary>
    /// フライング中の速度情報
    /// </summary>
    Vector2 FlyingSpeed = Vector2.zero;

    /// <summary>
    /// データを読み込むソースファイルのディレクトリ名取得
    /// </summary>
    protected override string GetDataDirName()
    {
        return "FootBat";
    }

    /// <summary>
    /// MainCharaPointのオフセット取得
    /// </summary>
    protected override float GetCharaPointOffset()
    {
        return 24;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Start()
    {
        // ※ 順番は守ろう。Baseの初期化で現在のHPを保持するので、HPはbase.Startより前に設定する
        HP = 30;
        // Because HP is already 30 here, PrevHP starts equal to it, so the gauge does not show for
        // 60 frames on spawn.
        base.Start();

        // 自分は敵の仲間
        Team = TeamId.Enemy;

        // 位置補正を(キャラクター位置に対して)アタリ判定に行う
        MainCollision.Size = new Vector2 ( 32, 0 );
        MainCollision.Offset = new Vector2 ( 0, 32 );

        // ダメージ音読み込み
        loadSound ( "Damage_Common_00", "Sound/Damage/Damage_Common_00" );
        // These five names are the ones the hit callback picks from at random.
        loadSound ( "Damage_Common_01", "Sound/Damage/Damage_Common_01" );
        loadSound ( "Damage_Common_02", "Sound/Damage/Damage_Common_02" );
        loadSound ( "Damage_Common_03", "Sound/Damage/Damage_Common_03" );
        loadSound ( "Damage_Common_04", "Sound/Damage/Damage_Common_04" );

        // 重力無効
        MainCharaPoint.IsFreeMove = true;
        // With free movement on and gravity at zero, all vertical motion comes from FlyingSpeed.y.
        MainCharaPoint.Gravity = 0;

        // 初期モーションを立ち(アニメーションデータに無いアニメーションの名前指定はやめてくだされば)
        changeMotion ( "Wait", 0, 0.0f, true );
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected override void Update()
    {
        // A bound partner runs this doll's update early; it runs once a frame.
        if (mIsAlreadyUpdate) return;
        // The base Update handles the damage tint, the death effect once "Dead" ends, and the
        // health gauge before the motion logic below.
        base.Update();

        // イベント更新(イベント名毎ではなく状態別にやったほうが綺麗)
        updateEvent();

        // プレイヤーとの位置関係
        Vector3 target = MainPlayer.MainCharaPoint.Position - MainCharaPoint.Position;

        // プレイヤーとのX軸での距離
        float length = Mathf.Abs ( target.x );

        // 移動
        switch ( CurrentMotionName )
        {
        // 死亡モーション
        case "Dead":
            // There is no cap here: y grows by 1 each frame, reaching 20 after 20 frames.
            // Meanwhile x keeps whatever value it had at death.
            FlyingSpeed.y += 1.0f;
            break;
        // 待つモーションの場合
        case "Wait":
        // Both wait motions share this logic; the two differ only in the vertical speed that
        // selects them further down.
        case "WaitUp":
            // プレイヤーが近付いたら
            if ( length < 640 )
            {
                // プレイヤーに寄り進む
                if ( 0 < target.x )
                {
                    // Horizontal speed changes by 0.5 per frame. From rest it reaches the cap in
                    // 20 frames, and reversing from +10 to -10 takes 40. Beyond 640, x is left
                    // unchanged rather than slowed.
                    FlyingSpeed.x += 0.5f;
                }
                else
                {
                    FlyingSpeed.x -= 0.5f;
                }

                // 制限
                if ( 10 < FlyingSpeed.x ) FlyingSpeed.x = 10;
                // Vertical speed changes by +1 when floor is found within 200 below and by -0.5
                // otherwise. Above 3 in magnitude it is scaled by 0.9, so 3.5 becomes 3.15. This
                // keeps the bat bobbing instead of drifting away.
                if ( FlyingSpeed.x < -10 ) FlyingSpeed.x = -10;
            }

            // 下方向に地面があるか
            bool is_ground = MainCharaPoint.checkFloorCollision ( Vector2.down * 200, 0 );

            // 下方向に地面があるならば
            if ( is_ground == true )
            {
                // 沈ませる
                FlyingSpeed.y += 1.0f;
            }
            // 下方向に地面がないならば
            else
            {
                // 浮かせる
                FlyingSpeed.y -= 0.5f;
            }

            // 制限
            if ( 3 < Mathf.Abs ( FlyingSpeed.y ) ) FlyingSpeed.y *= 0.9f;

            // プレイヤーとの距離が離れているなら
            if ( 96 < length )
            {
                // 向きを変える
                if ( 0 < target.x )
                {
                    changeOtherMotion ( "Wait", 0, 1.0f, false );
                    // Facing is updated only beyond 96 on x, which keeps the bat from flipping
                    // back and forth when it is almost directly over the player. Frip is -1 when
                    // the player lies on the positive-x side.
                    Frip = -1;
                }
                else
                {
                    changeOtherMotion ( "Wait", 0, 1.0f, false );
                    Frip = +1;
                }
            }

            // 縦方向の速度でモーションを切り替える
            if ( 100 < MainCharaPoint.Speed.y )
            {
                // This test reads the actual MainCharaPoint speed, not FlyingSpeed. Passing
                // KeyFrameIndex lets the animation continue at the same key frame across the
                // switch.
                changeOtherMotion ( "WaitUp", KeyFrameIndex, 1.0f, false );
            }
            else
            {
                changeOtherMotion ( "Wait", KeyFrameIndex, 1.0f, false );
            }

            // プレイヤーが近くにいたら時々攻撃する
            if ( length < 300 && UnityEngine.Random.Range ( 0, 100 ) < 5 )
            {
                // The integer Random.Range excludes 100, so 5 of its 100 values pass. Because this
                // check comes after the Wait/WaitUp choice, it overrides that choice on the frame
                // it fires.
                changeOtherMotion ( "Attack0", 0, 1.0f, false );
            }
            break;
        // 攻撃モーション
        case "Attack0":
            // 減速
            FlyingSpeed *= 0.95f;

            // キーフレーム毎にイベント
            if ( IsKeyFrame == true )
            {
                // At key frame 1 the bat faces the player again, so the lunge uses the current
                // side even if the player moved during the wind-up.
                switch ( KeyFrameIndex )
                {
                // 突進時
                case 1:
                    if ( 0 < target.x )
                    {
                        Frip = -1;
                    }
                    else
                    {
                        Frip = +1;
                    }
                    break;
                }
            }

            // モーションにキーフレームイベントがある場合
            if ( CurrentMotionEvent != null )
            {
                // 攻撃用判定開始キーフレームだったら
                if ( CurrentMotionEvent.Contains ( "AttackStart" ) == true )
                {
                    // プレイヤーに向かって突進する
                    FlyingSpeed = target.normalized * 30;

                    // 攻撃判定用オブジェクト作成
                    GameObject obj = new GameObject ( "Attack" );
                    obj.transform.position = MainCharaPoint.transform.position;
                    // Parenting to MainCharaPoint makes the hit collision travel with the lunge.
                    obj.transform.parent = MainCharaPoint.transform;

                    // 攻撃判定作成
                    var col = obj.AddComponent<GameAttackCollision> ();
                    // The team value lets the collision system tell this bat's side from its
                    // targets.
                    col.Team = (int)Team;
                    col.IsIgnoreBindedDoll = false;
                    col.Parent = gameObject;
                    col.IsAutoVector = true;
                    col.IsAutoMotion = true;
                    col.Shape = ShapeId.Capsule;
                    col.Size = new Vector2 ( 64, 0 );
                    // Each hit deals 15 damage, which DoDamage subtracts from the receiver's HP
                    // when the receiver is an EnemyBase.
                    col.Damage = 15;
                    col.Life = 10;

                    // 攻撃がヒットした場合の処理
                    col.TriggerEnterReturnCallback = ( CollisionRigidBody receiver, CollisionRigidBody.CallbackResult result ) =>
                    {
                        // 相手のゲームオブジェクトから、DollBaseクラスへのポインタを探しだす
                        DollBase Chara = receiver.Parent.GetComponent<DollBase> ();

                        // なんかへんな物体にぶつかった
                        if ( Chara == null ) { Debug.Logger.AddLog ( DollName, "なんか変なのにあたった" ); return; }

                        // 捕縛中の場合は効かない
                        if ( Chara.IsBinded == true ) return;

                        // 血のエフェクト
                        ParticleSystem.EmitBloodEffect ( new ParticleSystem.FluidArg ()
                        {
                            Position = Chara.getPartPos ( Chara.searchPartIndex ( "Head" ) )
                            ,
                            EmitAngleDiff = 40.0f
                            ,
                            EmitSpeed = 20.0f
                            ,   EmitSpeedDiff = 10.0f
                            ,   Scale = 0.05f
                            ,   ScaleDiff = 0.01f
                        } );

                        // ヒット音
                        int rnd = UnityEngine.Random.Range ( 0, 5 );
                        // The integer Random.Range(0, 5) gives 0 to 4, one value for each sound
                        // loaded in Start.
                        switch ( rnd )
                        {
                        case 0: playSound ( "Damage_Common_00" ); break;
                        case 1: playSound ( "Damage_Common_01" ); break;
                        case 2: playSound ( "Damage_Common_02" ); break;
                        case 3: playSound ( "Damage_Common_03" ); break;
                        case 4: playSound ( "Damage_Common_04" ); break;
                        }

                        // 当たったポイントを調べる
                        Vector3 point = Vector3.zero;
                        Vector3 near_point = Vector3.zero;
                        // The closest point on the receiver to the attack object is used when
                        // available; otherwise the attack object's own position is used.
                        if ( receiver.GetClosestPoint ( ref point, obj.transform.position ) == true )
                        {
                            near_point = point;
                        }
                        // 取れなかったテキトー
                        else
                        {
                            near_point = obj.transform.position;
                        }

                        // エフェクトを出す
                        ParticleSystem.EmitCommonEnemyHitEffect ( near_point );

                        // 当たったので消す
                        col.IsValid = false;
                    };
                }
            }

            // 最後の場合
            if ( IsEndMotion == true )
            {
                // 待機アニメーションに戻す
                changeOtherMotion ( "Wait", 0, 1.0f, false );
            }
            // After the attack ends, FlyingSpeed keeps its decayed value, since it has shrunk by
            // 0.95 each attack frame. The wait logic then adjusts it from there.
            break;
        }


        // 速度を設定する
        MainCharaPoint.SetSpeedRequest = FlyingSpeed;
    }

    /// <summary>
    /// 当たり判定受け取り
    /// </summary>
    /// <param name="arg">受け取る情報</param>
    protected override void DoDamage ( DamageArg arg )
    {
        // The base call lowers HP and clamps it at zero before IsDead is checked.
        base.DoDamage ( arg );

        // 死んだら
        if ( IsDead == true )
        {
            // 死亡モーションにする(たまにはループで死亡演出再生してから死亡演出を実行してもいい)
            changeOtherMotion ( "Dead", 0, 1.0f, true );
            // Returning here keeps "Dead" from being replaced by "Wait". A non-fatal hit instead
            // restarts "Wait", which also cancels an attack in progress.
            return;
        }

        // 待機モーションにする
        changeMotion ( "Wait", 0, 1.0f, false );
    }
}
