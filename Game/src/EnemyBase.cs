/*
 * Shared enemy behaviour layered on DollBase, driven once per frame by Update. DoDamage pushes the
 * enemy sideways by the damage vector, lowers HP and raises a one-frame request flag, which Update
 * turns into a red tint on every part. Update also runs the death sequence while the "Dead" motion
 * is current, and draws a health gauge for 60 frames after any HP change. Start stores the
 * starting HP as PrevHP, so a subclass must set HP before calling base.Start. When the non-looping
 * death motion ends, OnDead emits particles, shakes the camera and destroys the object.
 */
using UnityEngine;

using MelbeFen.Object;
using MelbeFen.Collision;
using MelbeFen.Sound;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Graphics.Particle;
using static MelbeFen.Framework;
using static MelbeFen.Math;
using Debug = MelbeFen.Debug;

/// <summary>
/// エネミー用の基本のクラス( 追加・改変しても良い )
/// </summary>
public class EnemyBase : DollBase
{
    /// <summary>
    /// データを読み込むソースファイルのディレクトリ名取得
    /// </summary>
    protected override string GetDataDirName()
    {
        return "EnemyBase";
    }

    #region Basic
    /// <summary>
    /// MainCharaPointのオフセット取得
    /// </summary>
    protected override float GetCharaPointOffset()
    {
        // The same offset of 24 is returned by both subclasses.
        return 24;
    }
    #endregion

    #region Common Functions And Variables
    /// <summary>
    /// 今ダメージエフェクトが掛かっているかどうか
    /// </summary>
    private bool IsDamageEffect { get; set; }
    /// <summary>
    /// ダメージエフェクトをリクエストして掛かってるかどうか
    /// </summary>
    private bool IsRequestDamageEffect { get; set; }

    /// <summary>
    /// ゲージ表示中のカウント
    /// </summary>
    private int GaugeCount { get; set; }
    /// <summary>
    /// 以前のHP値
    /// </summary>
    private float PrevHP { get; set; }

    protected override void Start()
    {
        base.Start();

        // 体力ゲージを更新する端的 ※ 前回の値との違いで更新するため、最初の値として保持しておく
        PrevHP = HP;
    }

    /// <summary>
    /// 死亡時の処理
    /// </summary>
    protected virtual void OnDead()
    {
        // 死亡アニメーションはループしない
        IsRepeat = false;

        // OnDead is called every frame while "Dead" is current, so this branch fires on the first
        // frame the finished motion reports its end.
        if ( IsEndMotion == true )
        {
            // 死亡アニメーションが終了したら終了演出(今回は派手にするので自前で定義)

            // 情報の設定
            CreateArgs args = new CreateArgs ()
            {
                    Gravity = new MinMaxFloat ( 0.0f )
                ,    Scale = new MinMaxVector3 ( new Vector2 ( 1.0f, 1.0f ) )
                ,    Order = new MinMaxFloat ( 10000.0f )
                ,    Angle = new MinMaxFloat ( 0.0f, 360.0f )
                ,   ShaderType = ShaderMgr.ShaderTypeId.Add
                ,   ImageIndex = ParticleSystem.Type_Ring
                ,   Position = new MinMaxVector3 ( MainPosition )

                ,   Life = new MinMaxFloat ( 7.0f )
                ,    ScaleFromTo = new MinMaxFloat ( 0.5f, 0.75f )
                ,    ColorFromTo = new MinMaxColor ( new Color ( 1, 0, 0, 0.8f ), new Color ( 1, 0, 0, 0 ) )
            };

            // エミット実行
            ParticleMgr.Emit ( args, 1 );

            // The args object is reused, so Gravity, Scale, Order, Angle and ShaderType carry over
            // from the ring emit; only the listed fields change.
            args.ImageIndex = ParticleSystem.Type_Circle;
            // Spawn positions are spread over a 10 by 10 box centred on MainPosition, 5 units each
            // way on x and y.
            args.Position = new MinMaxVector3 ( MainPosition - new  Vector3 ( 5.0f, 5.0f ), MainPosition + new  Vector3 ( 5.0f, 5.0f ) );
            args.EmitSpeed = new MinMaxFloat ( -5.0f, 5.0f );
            args.Life = new MinMaxFloat ( 2.0f, 10.0f );
            args.ScaleFromTo = new MinMaxFloat ( 0.75f, 0.25f );
            args.ColorFromTo = new MinMaxColor ( new Color ( 1, 0.1f, 0.1f, 1 ), new Color ( 1, 0.1f, 0.1f, 0.1f ) );
            // エミット実行
            ParticleMgr.Emit ( args, 10 );

            // カメラ揺れ
            MelbeFen.CameraSetting.setQuake ( 5.0f, 0.5f );

            // 終了演出が発動したら消えてしまう
            Destroy ( gameObject );
        }
    }
    #endregion

    /// <summary>
    /// 更新
    /// </summary>
    protected override void Update()
    {
        base.Update();

        #region 無敵演出
        // ダメージ演出が掛かってる状態が違うとき
        if ( IsDamageEffect != IsRequestDamageEffect )
        {
            // ダメージ演出をリクエストしてるなら
            if ( IsRequestDamageEffect == true )
            {
                // 赤くする
                for ( int i=0; i<getPartsNum(); ++i )
                {
                    // The tint is applied only when the effect state changes, not every frame. If
                    // DoDamage sets the request, the next Update sees false against true, turns
                    // the parts red and records true. The Update after that, with no new hit, sees
                    // true against false and turns them white again.
                    getPart ( i ).Color = Color.red;
                }
            }
            // リクエストしてなかったら
            else
            {
                // 白に戻す
                for ( int i=0; i<getPartsNum(); ++i )
                {
                    getPart ( i ).Color = Color.white;
                }
            }

            // 状態を更新する
            IsDamageEffect = IsRequestDamageEffect;
        }

        // ダメージ演出リクエスト解除
        IsRequestDamageEffect = false;
        #endregion

        #region 死亡処理
        // 今のアニメーション名毎の処理
        switch ( CurrentMotionName )
        {
        // 死亡アニメになったら( 左右対称アニメじゃないと変な方向に飛ぶので注意 )
        case "Dead":
            // Destroy in OnDead leaves this GameObject alive until the end of the frame, so the
            // gauge code below still runs on that final Update.
            OnDead ();
            break;
        }
        #endregion

        #region 体力ゲージ
        // ゲージ表示中ならば
        if ( 0 < GaugeCount )
        {
            // カウントを減らす
            GaugeCount--;

            // 体力割合を出す
            float rate = ( HP / HPMax );

            // ゲージのサイズや位置の端的
            Vector3 size = new Vector3 ( 64, 2 );
            // The gauge sits 32 units from MainCharaPoint along negative y.
            Vector3 pos = MainCharaPoint.Position + Vector3.up * -32.0f;

            // サイズを調整したベクトルを作る
            Vector3 ease = size;
            // The rate scales only the width. With HP 15 and HPMax 30, the rate is 0.5 and the bar
            // is 32 wide out of 64.
            ease.x *= rate;

            // 位置は減らす比で動かさなくちゃだめ
            Vector3 adjust = pos;
            // The centre moves toward negative x by half the missing width: (64 - 32) * 0.5 = 16.
            // With both cubes placed by centre, the green bar therefore shrinks from its
            // positive-x end.
            adjust.x -= ( size.x - ease.x ) * 0.5f;

            // ゲージ描画
            PrimitiveDrawer.AddCube ( adjust, ease, Color.green ); // ゲージ本体
            // The background is drawn after the bar. It turns black once IsDead is true and is
            // dark red otherwise.
            PrimitiveDrawer.AddCube ( pos, size, IsDead?Color.black:new Color ( 0.75f, 0.0f, 0.0f ) ); // ゲージ背景
        }

        // 前回の値と違う場合はダメージを受けた事がわかるので
        if ( PrevHP != HP )
        {
            // ゲージを表示する
            GaugeCount = 60;
        }

        // HP値の更新
        PrevHP = HP;
        #endregion
    }

    /// <summary>
    /// ダメージ処理
    /// </summary>
    protected override void DoDamage ( DamageArg arg )
    {
        // 押し出し
        MainCharaPoint.MoveHorizon = arg.Vector.x;

        // ダメージを受けたのでダメージ演出
        IsRequestDamageEffect = true;

        // HPを減らす
        HP -= arg.Damage;
        // The clamp keeps HP at zero or above, so the gauge rate never goes negative.
        if ( HP < 0 ) HP = 0;
    }
}
