using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.ToolBase
{
	/// <summary>
	/// Base of the input boxes. update(rect) draws the box (calcGUI) and reports whether the user
	/// changed the value; setValue puts a value in from outside without counting as a change. A
	/// press of the right mouse button on the box starts a drag, and the horizontal move in pixels
	/// goes to dragEvent until the button is released.
	/// </summary>
	public abstract class InputBase<T>
	{
		protected T					mValue;
		protected T					mPreValue;
		protected Rect				mRect;

		protected bool				mIsSet			= false;
		private bool				mIsDrag			= false;
		private T					mDragBaseValue;
		private float				mDragStartX		= 0.0f;

		// 所属ウィンドウ（フォーカス判定とドラッグ位置の計算に使う）
		public ToolWindow	ParentWindow	{ get; set; }
		// falseの時は値を表示するだけ
		public bool			IsEditable		{ get; set; } = true;


	//--------------------------------------------------
	/// @brief		構築関数
	//--------------------------------------------------
		protected InputBase()
		{
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public abstract T calcGUI();


	//--------------------------------------------------
	/// @brief		入力が空か
	/// @return		空の時はtrue
	//--------------------------------------------------
		protected virtual bool isEmpty()
		{
			return false;
		}


	//--------------------------------------------------
	/// @brief		値の比較
	/// @return		同じ時はtrue
	//--------------------------------------------------
		protected virtual bool isEqual( T a, T b )
		{
			return EqualityComparer<T>.Default.Equals( a, b );
		}


	//--------------------------------------------------
	/// @brief		値取得
	/// @return		値
	//--------------------------------------------------
		public T getValue()
		{
			return mValue;
		}


	//--------------------------------------------------
	/// @brief		値設定
	/// @param[in] value	値
	//--------------------------------------------------
		public virtual void setValue( T value )
		{
			// The previous value is set too, so the next update does not report this as a change.
			mValue		= value;
			mPreValue	= value;
			mIsSet		= true;
		}


	//--------------------------------------------------
	/// @brief		ウィンドウ上にマウスがあるか
	/// @return		所属ウィンドウが無い時はfalse
	//--------------------------------------------------
		public bool isFocus()
		{
			return ( ParentWindow != null && ParentWindow.isFocus() );
		}


	//--------------------------------------------------
	/// @brief		ドラッグ
	/// @param[in] base_value	ドラッグ開始時の値
	/// @param[in] move_x		開始位置からの横移動量（ピクセル）
	//--------------------------------------------------
		protected virtual void dragEvent( T base_value, float move_x )
		{
		}


	//--------------------------------------------------
	/// @brief		更新
	/// @param[in]	rect		矩形
	/// @return		値が変わった時はtrue
	//--------------------------------------------------
		public virtual bool update( Rect rect )
		{
			mRect = rect;

			if ( !IsEditable ) {
				mIsDrag = false;
				GUI.Label( mRect, mValue == null ? "" : mValue.ToString() );
				mPreValue = mValue;
				return false;
			}

			mValue = calcGUI();
			updateDrag_();

			bool change = !isEqual( mValue, mPreValue );
			mPreValue = mValue;

			return change;
		}


	//--------------------------------------------------
	/// @brief		値付き更新
	/// @param[ref]	value		値（変更された時は新しい値が入る）
	/// @param[in]	rect		矩形
	/// @return		値が変わった時はtrue
	//--------------------------------------------------
		public bool update( ref T value, Rect rect )
		{
			// The outside value is put in on every call; while the window has the mouse the boxes
			// keep the text being typed (see FloatInputBox.setValue), and once it leaves they show
			// the value.
			setValue( value );

			bool change = update( rect );
			if ( change ) { value = mValue; }

			return change;
		}


	//--------------------------------------------------
	/// @brief		ドラッグ処理
	//--------------------------------------------------
		private void updateDrag_()
		{
			// GUI座標（左上原点）のマウス位置
			Vector2 mouse = new Vector2( Input.mousePosition.x, Screen.height - Input.mousePosition.y );

			if ( !mIsDrag ) {
				// mRect is relative to the window, so the window position is added. Scroll views
				// inside the window are not taken into account.
				Rect screen_rect = mRect;
				if ( ParentWindow != null ) {
					screen_rect.position += ParentWindow.getWindowPos();
				}
				if ( Input.GetMouseButtonDown( 1 ) && screen_rect.Contains( mouse ) ) {
					mIsDrag			= true;
					mDragBaseValue	= mValue;
					mDragStartX		= mouse.x;
				}
			} else if ( Input.GetMouseButton( 1 ) ) {
				dragEvent( mDragBaseValue, mouse.x - mDragStartX );
			} else {
				mIsDrag = false;
			}
		}
	};

	/// <summary>
	/// Single int field edited as text, the int twin of FloatInputBox: text that is not a number
	/// leaves the last good value.
	/// </summary>
	public class IntInputBox : InputBase<int>
	{
		private int					mMaxLength		= 0;
		private string				mPreValueStr	= "";
		private string				mValueStr		= "";
		private float				mDragRate		= 0.1f;


	//--------------------------------------------------
	/// @brief		構築関数
	/// @param[in]	max_length	最大文字数
	/// @param[in]	drag_rate	1ピクセルのドラッグで変わる量
	//--------------------------------------------------
		public IntInputBox( int max_length=5, float drag_rate=0.1f )
		{
			mMaxLength		= max_length;
			mDragRate		= drag_rate;
		}


		protected override bool isEqual( int a, int b )
		{
			return a == b;
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public override int calcGUI()
		{
			mValueStr = GUI.TextField( mRect, mValueStr, mMaxLength );
			if ( mValueStr != mPreValueStr ) {
				int new_value = mValue;
				// As in FloatInputBox: a failed parse keeps the last good value, and the text is
				// put back only once the mouse is off the window.
				if ( int.TryParse( mValueStr, out new_value ) ) {
					mValue = new_value;
				} else if ( !isFocus() ) {
					mValueStr = mPreValueStr;
				}

				mPreValueStr = mValueStr;
			}

			return mValue;
		}


	//--------------------------------------------------
	/// @brief		値設定
	/// @param[in] value	値
	//--------------------------------------------------
		public override void setValue( int value )
		{
			base.setValue( value );
			if ( !isFocus() ) {
				mValueStr = value.ToString();
			}
		}


		protected override void dragEvent( int base_value, float move_x )
		{
			base.dragEvent( base_value, move_x );

			// Truncated toward zero: with drag_rate 0.1 a 25 pixel move from 1 gives 3.
			mValue = base_value + (int)( move_x * mDragRate );
			mValueStr = mValue.ToString();
		}
	};

	/// <summary>
	/// Text field of at most max_length characters. A null value is shown and kept as "".
	/// </summary>
	public class StringInputBox : InputBase<string>
	{
		private int					mMaxLength		= 0;


	//--------------------------------------------------
	/// @brief		構築関数
	/// @param[in]	max_length	最大文字数
	//--------------------------------------------------
		public StringInputBox( int max_length )
		{
			mMaxLength		= max_length;
			mValue			= "";
			mPreValue		= "";
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public override string calcGUI()
		{
			return GUI.TextField( mRect, mValue, mMaxLength );
		}


	//--------------------------------------------------
	/// @brief		値設定
	/// @param[in] value	値
	//--------------------------------------------------
		public override void setValue( string value )
		{
			// The text is the value, so it is left alone while the window has the mouse, as the
			// number boxes leave their text; the first value is always taken.
			if ( !mIsSet || !isFocus() ) {
				base.setValue( value ?? "" );
			}
		}
	};

	/// <summary>
	/// Toggle with its label text drawn inside the rect.
	/// </summary>
	public class CheckBox : InputBase<bool>
	{
		private string				mLabel			= "";


	//--------------------------------------------------
	/// @brief		構築関数
	/// @param[in]	label		ラベル
	//--------------------------------------------------
		public CheckBox( string label )
		{
			mLabel			= label;
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public override bool calcGUI()
		{
			return GUI.Toggle( mRect, mValue, mLabel );
		}
	};
}
