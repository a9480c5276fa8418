using UnityEngine;

using MelbeFen.Object;
using MelbeFen.Collision;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Graphics.Particle;
using Debug = MelbeFen.Debug;

/// <summary>
/// エネミーの雛形(こっちを編集・作成したほうがオブジェクト管理しやすい)
/// </summary>
class EnemyTemplate : EnemyBase
{
    /// <summary>
    /// データを読み込むソースファイルのディレクトリ名取得
    /// </summary>
    protected override string GetDataDirName()
    {
        return "EnemyTemplate";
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
        base.Start();

        // 自分は敵の仲間
        Team = TeamId.Enemy;

        // 位置補正を(キャラクター位置に対して)アタリ判定に行う
        MainCollision.Size = new Vector2 ( 32, 0 );
        // The collision sits 32 units above the character position.
        MainCollision.Offset = new Vector2 ( 0, 32 );

        // 初期モーションを立ち(アニメーションデータに無いアニメーションの名前指定はやめてくだされば)
        changeMotion ( "Stand0", 0, 0.0f, true );
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected override void Update()
    {
        // A bound partner runs this doll's update early; it runs once a frame.
        if (mIsAlreadyUpdate) return;
        // Base update handles the damage tint, death effect and gauge even while editing; only the
        // behaviour below is skipped.
        base.Update();

        // 編集時はここまで
        if ( IsEdit ) return;

        // アニメーションをループ再生させる
        IsRepeat = true;

        // イベント更新(イベント名毎ではなく状態別にやったほうが綺麗)
        updateEvent();

        // 移動
        switch ( CurrentMotionName )
        {
        // 立ちモーションの場合
        case "Stand0":
            // 止まれ
            MainCharaPoint.MoveHorizon = 0.0f;

            break;
        // 歩行モーションの場合
        case "Walk":
            // 逆向きで歩け
            MainCharaPoint.MoveHorizon = Frip * -6;
            // Frip is the facing sign, so walking moves against it at 6 units per frame.
            break;
        // 死亡モーションの場合
        case "Dead":
            // 死体は滑る
            MainCharaPoint.MoveHorizon *= 0.8f;
            // Each frame keeps 80% of the horizontal speed, so a knockback of 10 drops to about 1
            // after ten frames.
            break;
        }
    }

    /// <summary>
    /// 当たり判定受け取り
    /// </summary>
    /// <param name="arg">受け取る情報</param>
    protected override void DoDamage ( DamageArg arg )
    {
        // The base applies knockback and the HP loss before IsDead is checked here.
        base.DoDamage ( arg );

        // 死んだら
        if ( IsDead == true )
        {
            // 死亡モーションにする(たまにはループで死亡演出再生してから死亡演出を実行してもいい)
            changeOtherMotion ( "Dead", 0, 1.0f, true );
            // Returns so the stand motion below does not replace the death motion.
            return;
        }

        // 立ちモーションにする
        changeMotion ( "Stand0", 0, 1.0f, false );
    }
}
