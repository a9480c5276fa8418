using UnityEngine;
using MelbeFen.Util;
using MelbeFen.File;
using MelbeFen.Controller;
using MelbeFen.Debug;

namespace MelbeFen.ToolBase
{
	/// <summary>
	/// Base of the debug windows: holds the window rect, gives each window an id, and saves and
	/// loads its position.
	/// </summary>
	public abstract class ToolWindow : MonoBehaviour
	{
		private static int		sWindowId	= 0;
		private int				mWindowId	= -1;
		private Rect			mSizeCalcRect;

		protected Rect			mWindowRect	= new Rect( 20.0f, 20.0f, 320.0f, 240.0f );


		protected ToolWindow()
		{
		}


		/// @name	開始関数
		void Start()
		{
		}


		/// @name	更新関数
		void Update()
		{
		}


	//--------------------------------------------------
	/// @brief		名前 の取得
	/// @return		名前
	//--------------------------------------------------
		public abstract string getName();


	//--------------------------------------------------
	/// @brief		初期化
	//--------------------------------------------------
		public void initialize()
		{
			// The ids come from one static counter shared by every window, so windows created
			// later always receive larger ids; GUI.Window needs distinct ids.
			mWindowId = sWindowId++;
			LogWindow.AddLog( getName(), "Window create." );
		}


	//--------------------------------------------------
	/// @brief		OnGUI関数
	//--------------------------------------------------
		void OnGUI()
		{
			// GUI.Window returns the dragged rect, and storing it back is what lets the window
			// move.
			mWindowRect = GUI.Window ( mWindowId, mWindowRect, DoWindow, getName() );
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ生成
	/// @param[in] windowID		ウィンドウID
	//--------------------------------------------------
		void DoWindow(int windowID)
		{
			calcWindow();
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ計算
	//--------------------------------------------------
		public virtual void calcWindow()
		{
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ上にマウスがあるか
	/// @return		ウィンドウ上に有ればtrueが返されます。
	//--------------------------------------------------
		public bool isFocus()
		{
			return mWindowRect.Contains( Mouse.MousePosScreen );
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ左上位置の取得
	/// return		ウィンドウ左上位置
	//--------------------------------------------------
		public Vector2 getWindowPos()
		{
			return mWindowRect.position;
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ左上位置の設定
	/// @param[in] pos		ウィンドウ左上位置
	//--------------------------------------------------
		public void setWindowPos( Vector2 pos )
		{
			mWindowRect.position = pos;
		}


	//--------------------------------------------------
	/// @brief		ログ出力
	/// @param[in] msg		メッセージ
	//--------------------------------------------------
		public void printLog( object msg )
		{
			LogWindow.AddLog( getName(), msg.ToString() );
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ情報 を保存
	/// @param[in] data		バイナリデータ
	//--------------------------------------------------
		enum DataKind
		{
			cEnd=0,
			cName,
			cPosX,
			cPosY,
		};
		public void saveWindowInfo( ref BinaryData data )
		{
			data.writeUnSigned1byte( (int)DataKind.cName );
			data.writeString( getName() );
			data.writeUnSigned1byte( (int)DataKind.cPosX );
			// Positions are stored as fixed point with 1/1000 precision: x = 12.5 is written as
			// 12500.
			data.writeUnSigned4byte( (int)(mWindowRect.position.x*1000.0f) );
			data.writeUnSigned1byte( (int)DataKind.cPosY );
			data.writeUnSigned4byte( (int)(mWindowRect.position.y*1000.0f) );
			data.writeUnSigned1byte( (int)DataKind.cEnd );
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ情報 の読込
	/// @param[in] path		パス
	//--------------------------------------------------
		public void loadWindowInfo( string path )
		{
			bool new_loaded		= false;
			Vector2 win_pos		= new Vector2();
			BinaryData data		= new BinaryData( path );
			// A record runs from cName through to cEnd; keys are applied only for the record whose
			// name matches this window, and the first match wins.
			while ( !data.IsEOF ) {
				DataKind dataKind = (DataKind)data.readUnSigned1byte();
				switch ( dataKind ) {
				case DataKind.cEnd: {
					if ( new_loaded ) {
						// Nothing is applied unless the cEnd of the matching record is reached, so
						// a file that ends early leaves the position unchanged.
						mWindowRect.position = win_pos;
						return;
					}
				}; break;
				case DataKind.cName: {
					string name = data.readString();
					if ( getName().Equals( name ) ) {
						new_loaded = true;
					}
				}; break;
				case DataKind.cPosX: {
					// The 4-byte value is read for every record, so records that do not match
					// keep the stream aligned.
					float x = data.readUnSigned4byte() / 1000.0f;
					if ( new_loaded ) {
						win_pos.x = x;
					}
				}; break;
				case DataKind.cPosY: {
					float y = data.readUnSigned4byte() / 1000.0f;
					if ( new_loaded ) {
						win_pos.y = y;
					}
				}; break;
				}
			}
		}


	//--------------------------------------------------
	/// @brief		GUI領域計算
	//--------------------------------------------------
		protected Rect getSizeCalcRect_()
		{
			return mSizeCalcRect;
		}


	//--------------------------------------------------
	/// @brief		GUI領域クリア
	//--------------------------------------------------
		protected void clearGUIRect_()
		{
			mSizeCalcRect.x = 0;
			mSizeCalcRect.y = 0;
			mSizeCalcRect.width = 0;
			mSizeCalcRect.height = 0;
		}


	//--------------------------------------------------
	/// @brief		GUI領域適用
	//--------------------------------------------------
		protected void applyGUIRect_()
		{
			// The 10 pixel margin keeps the last control from touching the window edge.
			mWindowRect.width = getSizeCalcRect_().width+10;
			mWindowRect.height = getSizeCalcRect_().height+10;
		}


	//--------------------------------------------------
	/// @brief		GUI矩形追加
	/// @param[in] pos		位置
	/// @param[in] size		サイズ
	/// @return		作成された矩形を返します。
	//--------------------------------------------------
		protected Rect addGUIRect_( Vector2 pos, Vector2 size )
		{
			Rect rect = new Rect( pos.x, pos.y, size.x, size.y );
			// The size rect only grows from its cleared 0,0,0,0 state, so clearGUIRect_ must run
			// before each layout pass.
			mSizeCalcRect = getMaxRect_( mSizeCalcRect, rect );

			return rect;
		}


	//--------------------------------------------------
	/// @brief		大矩形取得
	/// @param[in] rect1	矩形１
	/// @param[in] rect2	矩形２
	/// @return		大きい矩形を返します。
	//--------------------------------------------------
		protected Rect getMaxRect_( Rect rect1, Rect rect2 )
		{
			float xmin = Mathf.Min( rect1.xMin, rect2.xMin );
			float ymin = Mathf.Min( rect1.yMin, rect2.yMin );
			float xmax = Mathf.Max( rect1.xMax, rect2.xMax );
			float ymax = Mathf.Max( rect1.yMax, rect2.yMax );

			return new Rect( xmin, ymin, xmax-xmin, ymax-ymin );
		}


	//--------------------------------------------------
	/// @brief		入力箱追加
	/// @param[in] indent		ラベルの幅
	/// @param[in] input_size	入力箱の幅
	/// @param[ref] vec			位置
	/// @param[ref] input		入力箱追加
	/// @param[ref] value		値
	/// @param[in] label		ラベル
	/// @param[in] is_add_rect	GUI矩形追加するか
	//--------------------------------------------------
		protected bool addInputBox_<Type>( float indent, float input_size, ref Vector2 pos, ref InputBase<Type> input, ref Type value,
			string label = "", bool is_add_rect=true )
		{
			Vector2 tmpPos = pos;

			// ラベル追加
			GUI.Label( is_add_rect ? addGUIRect_( pos, new Vector2(indent, 20.0f) )
								   : new Rect(	  pos, new Vector2(indent, 20.0f) ), label );
			pos.x += indent;

			// 入力箱追加
			bool change = input.update( ref value, is_add_rect ? addGUIRect_( pos, new Vector2(input_size, 20.0f) )
															   : new Rect(	  pos, new Vector2(input_size, 20.0f) ) );
			if ( change ) { value = input.getValue(); }

			// Controls advance one 20 pixel row at a time, and x goes back to where the row began.
			pos.x  = tmpPos.x;
			pos.y += 20.0f;

			return change;
		}
	};
}
