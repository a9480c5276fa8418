/*
 * Draws the player's HUD from the Target player's state. Awake loads the sprite sheets, and Update
 * advances the lever animation and the game-over fade. OnGUI draws on Repaint only: a bind gauge
 * near the bound character, the life gauge with a trailing red bar, and a fade plus restart text
 * after death.
 */
using UnityEngine;

using MelbeFen;
using MelbeFen.Graphics;
using MelbeFen.Collision;
using MelbeFen.Doll;

/// <summary>
/// プレイヤーのUI
/// </summary>
public class PlayerUI : MonoBehaviour 
{
	public PlayerBase Target
	{
		get;
		set;
	}

	private MultiTexture MainGauge { get; set; }
	private MultiTexture MainGaugeVal { get; set; }

	private MultiTexture StaminaGauge { get; set; }
	private MultiTexture StaminaGaugeVal { get; set; }
	private MultiTexture BindGauge { get; set; }
	private MultiTexture BindGaugeVal { get; set; }
	private MultiTexture RebaGacha { get; set; }

	private float GameOverFadeAlpha { get; set; } = 0;
	private MultiTexture GameOverFade { get; set; }
	private MultiTexture GameOverText { get; set; }

	void Awake()
	{
		MainGauge = new MultiTexture("data/System/LifeGauge.spr", 1);
		MainGaugeVal = new MultiTexture("data/System/GaugeInner.spr", 1);
		BindGauge = new MultiTexture("data/System/BindGauge.spr", 1);
		BindGaugeVal = new MultiTexture("data/System/BindGaugeInner.spr", 1);
		RebaGacha = new MultiTexture("data/System/Rebagacha.spr", 3);
		GameOverFade = new MultiTexture("data/System/GameOverFade.spr", 1);
		GameOverText = new MultiTexture("data/System/RestartText.spr", 1);
	}
	/// <summary>
	/// Red bar fraction that eases toward the HP fraction, so recent damage stays visible briefly.
	/// </summary>
	float mChaseRate = 1.0f;
	float RebaIndex { get; set; }
	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		this.RebaIndex += 0.5f;
		
		if( Target.IsDead)
		{
			// Ramps by 0.05 per Update and reaches full opacity after 20 updates; any update while
			// alive snaps it back to 0.
			this.GameOverFadeAlpha += 0.05f;
			if( 1 < GameOverFadeAlpha )
			{
				GameOverFadeAlpha = 1;
			}
		}
		else
		{
			GameOverFadeAlpha = 0;
		}
	}

	void OnGUI()
	{
		if (Target == null) return;

		// Only Repaint draws, which also keeps mChaseRate easing once per frame instead of once
		// per GUI event.
		if (UnityEngine.Event.current.type == EventType.Repaint)
		{
			// 拘束
			if (!Target.IsDead)
				if (Target.IsBinded)
				{
					// 対象となる座標を指す
					Vector3 pos = Framework.ConvertToScreenPosFromWorldPos(Target.MainCharaPoint.Position - Vector3.up * 32.0f);

					// 解放できる数
					float ReleaseCount = 0;

					// Sums BindReleaseCount over binding objects that are DollBase; other
					// DollObject entries add nothing.
					foreach (DollObject doll in Target.BindParent)
					{
						// ドールなら解放数を加算する
						var bindDoll = doll as DollBase;
						if (bindDoll)
						{
							ReleaseCount += bindDoll.BindReleaseCount;
						}
					}
					// The group is offset left by half the bind gauge width, and drawing inside it
					// uses group-local coordinates.
					GUI.BeginGroup(new Rect(pos.x - BindGauge.Width * 0.5f, pos.y, RebaGacha.Width + BindGauge.Width, RebaGacha.Height));
					{
						Vector2 p = Vector2.zero;

						// リバガチャ
						GUI.DrawTexture(new Rect(p, RebaGacha.Size), RebaGacha.getImage(RebaIndex));

						p.x += RebaGacha.Width;
						p.y += RebaGacha.Height * 0.5f;

						// 背景
						GUI.DrawTexture(new Rect(p, BindGauge.Size), BindGauge.getImage(0));

						// 内容
						float BindGaugeRate = Target.BindCount / ReleaseCount;

						p += Vector2.one * 2;

						// The inner bar is inset 2 px and its width scales by
						// BindCount/ReleaseCount; for example, 3 of 10 fills 30%.
						GUI.DrawTexture(new Rect(p.x, p.y, BindGaugeVal.Width * BindGaugeRate, BindGaugeVal.Height), BindGaugeVal.getImage(0));
					}
					GUI.EndGroup();

				}
			// 自身
			{
				GUI.BeginGroup(new Rect(new Vector2(16.0f, 16.0f), MainGauge.Size));
				{
					GUI.DrawTexture(new Rect(Vector2.zero, MainGauge.Size), MainGauge.getImage(0));

					// 座標を決める
					Vector2 p = new Vector2(4.0f, 16.0f);
					{
						// 体力を百分率出す
						float Hp = Target.HP / Target.HPMax;

						// Each bar draws a full-size texture inside a group narrowed to the
						// fraction, so the group clips it instead of stretching it; the red chase
						// bar goes first and the green HP bar over it.
						GUI.BeginGroup(new Rect(p.x, p.y, MainGaugeVal.Width * mChaseRate, MainGaugeVal.Height));
						{
							GUI.DrawTexture(new Rect(Vector2.zero, MainGaugeVal.Size), MainGaugeVal.getImage(0), ScaleMode.ScaleAndCrop, true, 0, new Color(.75f, 0, 0), Vector4.zero, 0);
						}
						GUI.EndGroup();


						GUI.BeginGroup(new Rect(p.x, p.y, MainGaugeVal.Width * Hp, MainGaugeVal.Height));
						{
							// ゲージ本体
							GUI.DrawTexture(new Rect(Vector2.zero, MainGaugeVal.Size), MainGaugeVal.getImage(0), ScaleMode.ScaleAndCrop, true, 0, Color.green, Vector4.zero, 0);
						}
						GUI.EndGroup();
						// Eases the chase by 5% of the gap per repaint: HP falling from 1.0 to 0.5
						// moves it to 0.975, then 0.95125.
						mChaseRate += (Hp - mChaseRate) * 0.05f;
					}
					GUI.EndGroup();

					// ゲームオーバー
					if( Target.IsDead )
					{
						// GUI.depth and GUI.color are global GUI state, so both are restored
						// afterwards to leave later drawing unaffected.
						int depth = GUI.depth;
						GUI.depth = -9;
						GUI.color = new Color( 1.0f, 1.0f, 1.0f, GameOverFadeAlpha );
						GUI.DrawTexture( new Rect( new Vector2( 0.0f, 0.0f ), new Vector2( Screen.width, Screen.height ) ) , GameOverFade.getImage(0) );

						GUI.DrawTexture( new Rect( 
                            new Vector2( Screen.width - GameOverText.Size.x, Screen.height - GameOverText.Size.y - 16 ) ,
							GameOverText.Size), GameOverText.getImage(0) );
						GUI.color = Color.white;

						GUI.depth = depth;
					}
				}
			}
		}
	}
}
