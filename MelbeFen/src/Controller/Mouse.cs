/*
 * Static mouse state. Initialize must run once before Update or any query by button, because those
 * index one ClickPosInfo per button. Update runs once a frame: it shifts the current positions to
 * previous ones in game and screen space, then feeds each button's push, press and release to its
 * ClickPosInfo. ClickPosInfo keeps the drag start, the drag end and whether a drag ended this
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MelbeFen.Controller
{
	public class Mouse
	{
		/// <summary>
		/// スクリーン座標上の位置の取得 (画面左下が原点)
		/// </summary>
		public static Vector2 MousePos
		{
			get
			{
				return new Vector2(
					Input.mousePosition.x,
					Input.mousePosition.y
				);
			}
		}

		/// <summary>
		/// スクリーン座標上の位置の取得 (画面左上が原点)
		/// </summary>
		public static Vector2 MousePosScreen
		{
			get
			{
				// Flips y by the camera's pixel height; y 100 on a 1080-pixel camera gives 980.
				return new Vector2(
					Input.mousePosition.x,
					Framework.Camera.pixelHeight - Input.mousePosition.y
				);
			}
		}

		/// <summary>
		/// ゲーム空間上の位置の取得
		/// </summary>
		public static Vector2 MousePosGameSpace
		{
			get
			{
				return Framework.Camera.ScreenToWorldPoint(Input.mousePosition);
			}
		}

		/// <summary>
		/// 前フレームから現在のフレームにかけての移動量（移動単位はGameSpace）
		/// </summary>
		public static Vector3 Move
		{
			get
			{
				// Reads values stored by Update, not live input, so it spans exactly one Update.
				return Position - PrePosition;
			}
		}

		// 前フレームから現在のフレームにかけての移動量（移動単位はScreenSpace）
		public static Vector3 ScreenMove
		{
			get
			{
				return ScreenPosition - PreScreenPosition;
			}
		}

		/// <summary>
		/// ドラッグ中かどうか取得
		/// </summary>
		public static bool IsDrag(Button button, float threshold = 1)
		{
			// threshold is in game-space units.
			return mClickPosInfo[(int)button].isDrag(threshold);
		}

		/// <summary>
		/// ドラッグベクトルの取得
		/// </summary>
		public static Vector3 GetDragVector(Button button)
		{
			return mClickPosInfo[(int)button].getDragVector();
		}

		/// <summary>
		/// 前回クリック座標（今回クリック座標の遅延情報）
		/// </summary>
		public static Vector3 GetPreClickPos(Button button)
		{
			return mClickPosInfo[(int)button].PreClickPos;
		}

		/// <summary>
		/// ドラッグ開始位置の取得
		/// </summary>
		public static Util.Optional<Vector3> GetDragStartPos(Button button)
		{
			return mClickPosInfo[(int)button].DragStartPos;
		}

		/// <summary>
		/// ドラック終了位置の取得
		/// </summary>
		public static Util.Optional<Vector3> GetDragEndPos(Button button)
		{
			return mClickPosInfo[(int)button].DragEndPos;
		}

		/// <summary>
		/// フレーム中にドラッグ操作が終了したか
		/// </summary>
		public static bool IsEndDrag(Button button)
		{
			return mClickPosInfo[(int)button].IsEndDrag;
		}

		/// <summary>
		/// 押した瞬間のフレーム
		/// </summary>
		public static bool IsPushMouse(Button button)
		{
			return Input.GetMouseButtonDown((int)button);
		}

		/// <summary>
		/// 押されている間のフレーム
		/// </summary>
		public static bool IsPressMouse(Button button)
		{
			return Input.GetMouseButton((int)button);
		}

		/// <summary>
		/// 離した瞬間のフレーム
		/// </summary>
		public static bool IsReleaseMouse(Button button)
		{
			return Input.GetMouseButtonUp((int)button);
		}

		/// <summary>
		/// マウスホイール
		/// </summary>
		public static float GetWheel()
		{
			return Input.GetAxis("Mouse ScrollWheel");
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public static void Initialize()
		{
			// Indices 0 to 2 match the values of Button.
			for (var i = 0; i < 3; i++)
			{
				mClickPosInfo.Add(new ClickPosInfo());
			}
		}


		/// <summary>
		/// 更新
		/// </summary>
		public static void Update()
		{
			// The previous values are captured before the new reads, which is what Move and
			// ScreenMove rely on.
			PrePosition = Position;
			PreScreenPosition = ScreenPosition;

			Position = MousePosGameSpace;
			ScreenPosition = MousePosScreen;
			for (var i = 0; i < 3; i++)
			{
				// Cleared every frame, so IsEndDrag is true only in the frame a release ends a
				// drag.
				mClickPosInfo[i].IsEndDrag = false;

				// Push runs before press, so in the press frame start and end are equal and the
				// drag vector is zero.
				if (IsPushMouse((Button)i))
				{
					mClickPosInfo[i].push();
				}

				if (IsPressMouse((Button)i))
				{
					mClickPosInfo[i].press();
				}

				if (IsReleaseMouse((Button)i))
				{
					mClickPosInfo[i].release();
				}
			}
		}

		/// <summary>
		/// 現在位置の取得（単位はGameSpace）
		/// </summary>
		public static Vector3 Position { get; set; } = Vector3.zero;

		/// <summary>
		/// 一つ前のフレーム位置の取得（単位はGameSpace）
		/// </summary>
		public static Vector3 PrePosition { get; set; } = Vector3.zero;

		/// <summary>
		/// 現在位置の取得（単位はScreenSpace）
		/// </summary>
		public static Vector3 ScreenPosition { get; set; } = Vector3.zero;

		/// <summary>
		/// 一つ前のフレーム位置の取得（単位はScreenSpace）
		/// </summary>
		public static Vector3 PreScreenPosition { get; set; } = Vector3.zero;

		public enum Button
		{
			Left = 0,					///< 左クリック
			Right = 1,					///< 右クリック
			Middle = 2,					///< 中クリック
		}
		private static List<ClickPosInfo> mClickPosInfo = new List<ClickPosInfo>();


		private class ClickPosInfo
		{
			/// <summary>
			/// クリック中で、一度移動したかどうか
			/// </summary>
			private bool mIsDrag = false;

			/// <summary>
			/// ドラッグ操作が終了したかどうか
			/// </summary>
			public bool IsEndDrag = false;

			/// <summary>
			/// マウスが指定量以上移動したかどうか
			/// </summary>
			public bool isDrag(float threshold = 1.0f)
			{
				// Needs an active press and an end-minus-start distance of at least threshold. A
				// start of (0,0) and an end of (0.5,0) with threshold 1 is not a drag.
				if (!mIsDrag)
				{
					return false;
				}

				var vec = getDragVector();
				if (vec.magnitude < threshold)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// 移動量の取得
			/// </summary>
			public Vector3 getDragVector()
			{
				return DragEndPos.Value - DragStartPos.Value;
			}

			/// <summary>
			/// マウスクリック時の処理
			/// </summary>
			public void push()
			{
				mIsDrag = true;

				PreClickPos = Mouse.Position;

				DragStartPos.Value = Mouse.Position;
			}

			/// <summary>
			/// マウス押下中の処理
			/// </summary>
			public void press()
			{
				// Updated on every held frame, so the end position follows the cursor until
				// release.
				DragEndPos.Value = Mouse.Position;
			}

			/// <summary>
			/// マウス離した時の処理
			/// </summary>
			public void release()
			{
				// Ends the drag only when the movement reached the default threshold of 1; a
				// shorter press leaves mIsDrag set and IsEndDrag false.
				if (isDrag())
				{
					mIsDrag = false;

					IsEndDrag = true;
				}
			}

			/// <summary>
			/// 前回クリック座標（今回クリック座標の遅延情報）
			/// </summary>
			public Vector3 PreClickPos = new Vector3();

			/// <summary>
			/// ドラッグ開始位置
			/// </summary>
			public Util.Optional<Vector3> DragStartPos = new Util.Optional<Vector3>();

			/// <summary>
			/// ドラッグ終了位置
			/// </summary>
			public Util.Optional<Vector3> DragEndPos = new Util.Optional<Vector3>();
		}
	}
}
