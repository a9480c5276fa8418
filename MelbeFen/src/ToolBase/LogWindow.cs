using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.ToolBase
{
	/// <summary>
	/// Log window, toggled by Root with Ctrl+L. Every Logger line arrives through the static AddLog,
	/// which works whether a window exists or not; the lines are kept in one static list, so a
	/// window opened later still shows what was logged before.
	/// </summary>
	public class LogWindow : ToolWindow
	{
		// 保持する行数
		private const int		LogLineMax		= 100;
		// 表示する行数
		private const int		ShowLineMax		= 20;
		// 1行の大きさ
		private static readonly Vector2	sLineSize	= new Vector2( 480.0f, 20.0f );

		private static List<string>	sLogList	= new List<string>( LogLineMax );


		public override string getName()
		{
			return "ログ";
		}


		void Start()
		{
			initialize();

			// Sized once for ShowLineMax lines: the rect set inside calcWindow would be replaced by
			// what GUI.Window returns.
			mWindowRect.width	= sLineSize.x + 20.0f;
			mWindowRect.height	= 20.0f + sLineSize.y * ShowLineMax + 10.0f;
		}


	//--------------------------------------------------
	/// @brief		ログ追加
	/// @param[in] label	ラベル
	/// @param[in] msg		メッセージ
	//--------------------------------------------------
		public static void AddLog( string label, object msg )
		{
			// Logger.AddLog forwards here, so this must not log through Logger again.
			string line = "[" + label + "] " + ( msg == null ? "null" : msg.ToString() );

			lock ( sLogList ) {
				// The oldest line goes once LogLineMax lines are kept.
				if ( sLogList.Count >= LogLineMax ) {
					sLogList.RemoveAt( 0 );
				}
				sLogList.Add( line );
			}
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ計算
	//--------------------------------------------------
		public override void calcWindow()
		{
			Vector2 pos = new Vector2( 10.0f, 20.0f );

			lock ( sLogList ) {
				// 新しい行から順に、最大 ShowLineMax 行
				for ( int i = sLogList.Count-1, shown = 0; 0 <= i && shown < ShowLineMax; --i, ++shown ) {
					GUI.Label( new Rect( pos, sLineSize ), sLogList[i] );
					pos.y += sLineSize.y;
				}
			}

			GUI.DragWindow();
		}
	};
}
