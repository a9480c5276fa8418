/*
 * Numeric input widgets built on InputBase for IMGUI tool windows. FloatInputBox keeps a text
 * string alongside its float value, parses the text whenever the field is edited, and can also be
 * changed by dragging. Vector2InputBox and ColorInputBox each own a row of FloatInputBox children.
 * In update they pass the children the parent window and their rectangles, in calcGUI they read
 * the children's values back, and setValue splits a value across them.
 */
using UnityEngine;

namespace MelbeFen.ToolBase
{
	public class FloatInputBox : InputBase<float>
	{
		private int					mMaxLength		= 0;
		/// <summary>
		/// Last text seen by calcGUI, used to detect edits and to restore the field after input
		/// that does not parse.
		/// </summary>
		private string				mPreValueStr	= "";
		private string				mValueStr		= "";
		private float				mDragRate		= 0.1f;


	//--------------------------------------------------
	/// @brief		構築関数
	/// @param[in]	max_length	最大文字数
	//--------------------------------------------------
		public FloatInputBox(int max_length=5, float drag_rate=0.1f)
		{
			mMaxLength		= max_length;
			mDragRate		= drag_rate;
		}


		protected override bool isEmpty()
		{
			return (mValueStr == "");
		}


		protected override bool isEqual( float a, float b )
		{
			return mValue == mPreValue;
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public override float calcGUI()
		{
			mValueStr = GUI.TextField( mRect, mValueStr, mMaxLength );
			// Only edited text is parsed. Text that fails to parse is reverted only when isFocus()
			// is false, so while focused it stays as typed and mValue keeps its last parsed
			// number.
			if ( mValueStr != mPreValueStr ) {
				float new_value = mValue;
				if ( float.TryParse( mValueStr, out new_value ) ) {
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
		public override void setValue( float value )
		{
			base.setValue( value );
			if ( !isFocus() ) {
				// The text is rewritten with two decimals only when not focused, so a value pushed
				// in from outside does not overwrite typing in progress; 0.5 shows as "0.50".
				mValueStr = value.ToString("F2");
				mPreValueStr = mValueStr;
			}
		}


		protected override void dragEvent( float base_value, float move_x )
		{
			base.dragEvent( base_value, move_x );

			// The result is measured from the value at drag start: base 1.0, move_x 25 and rate
			// 0.1 give 3.5, shown as "3.50".
			mValue = base_value + move_x * mDragRate;
			mValueStr = mValue.ToString("F2");
		}
	};

	public class Vector2InputBox : InputBase<Vector2>
	{
		private FloatInputBox	mValueX;
		private FloatInputBox	mValueY;


	//--------------------------------------------------
	/// @brief		構築関数
	/// @param[in]	max_length	最大文字数
	//--------------------------------------------------
		public Vector2InputBox( int max_length=5, float drag_rate=0.1f )
		{	
			mValueX = new FloatInputBox( max_length, drag_rate );
			mValueY = new FloatInputBox( max_length, drag_rate );
		}


		protected override bool isEqual( Vector2 a, Vector2 b )
		{
			return mValue == mPreValue;
		}


	//--------------------------------------------------
	/// @brief		更新
	/// @param[in]	rect		矩形
	/// @return		値が変わった時はtrue
	//--------------------------------------------------
		public override bool update( Rect rect )
		{
			mValueX.ParentWindow = ParentWindow;
			mValueY.ParentWindow = ParentWindow;

			mValueX.update( mRect );
			// Y sits directly to the right of X, with the same width and height.
			mValueY.update( new Rect( mRect.xMin+mRect.width, mRect.yMin, mRect.width, mRect.height ) );

			return base.update( rect );
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public override Vector2 calcGUI()
		{
			// The vector is rebuilt from the children on each call, so its components follow their
			// parsed values.
			return new Vector2( mValueX.getValue(), mValueY.getValue() );
		}


	//--------------------------------------------------
	/// @brief		値設定
	/// @param[in] value	値
	//--------------------------------------------------
		public override void setValue( Vector2 value )
		{
			base.setValue( value );

			// Components are pushed into the children, which refresh their text only when not
			// focused.
			mValueX.setValue( value.x );
			mValueY.setValue( value.y );
		}
	};

	public class ColorInputBox : InputBase<Color>
	{
		private FloatInputBox	mValueR;
		private FloatInputBox	mValueG;
		private FloatInputBox	mValueB;
		private FloatInputBox	mValueA;


	//--------------------------------------------------
	/// @brief		構築関数
	/// @param[in]	max_length	最大文字数
	//--------------------------------------------------
		public ColorInputBox( int max_length=5, float drag_rate=0.1f )
		{	
			mValueR = new FloatInputBox( max_length, drag_rate );
			mValueG = new FloatInputBox( max_length, drag_rate );
			mValueB = new FloatInputBox( max_length, drag_rate );
			mValueA = new FloatInputBox( max_length, drag_rate );

			// Each channel field is 24 units wide.
			mRect.width = 24.0f;
		}


		protected override bool isEqual( Color a, Color b )
		{
			return mValue == mPreValue;
		}


	//--------------------------------------------------
	/// @brief		更新
	/// @param[in]	rect		矩形
	/// @return		値が変わった時はtrue
	//--------------------------------------------------
		public override bool update( Rect rect )
		{
			mValueR.ParentWindow = ParentWindow;
			mValueG.ParentWindow = ParentWindow;
			mValueB.ParentWindow = ParentWindow;
			mValueA.ParentWindow = ParentWindow;

			mValueR.update( mRect );
			// Channels are laid out left to right, one width apart: with xMin 100 and width 24, R,
			// G, B and A start at 100, 124, 148 and 172.
			mValueG.update( new Rect( mRect.xMin+mRect.width*1f, mRect.yMin, mRect.width, mRect.height ) );
			mValueB.update( new Rect( mRect.xMin+mRect.width*2f, mRect.yMin, mRect.width, mRect.height ) );
			mValueA.update( new Rect( mRect.xMin+mRect.width*3f, mRect.yMin, mRect.width, mRect.height ) );

			return base.update( rect );
		}


	//--------------------------------------------------
	/// @brief		GUI計算
	/// @return		値
	//--------------------------------------------------
		public override Color calcGUI()
		{
			return new Color( mValueR.getValue(), mValueG.getValue(), mValueB.getValue(), mValueA.getValue() );
		}


	//--------------------------------------------------
	/// @brief		値設定
	/// @param[in] value	値
	//--------------------------------------------------
		public override void setValue( Color value )
		{
			base.setValue( value );

			mValueR.setValue( value.r );
			mValueG.setValue( value.g );
			mValueB.setValue( value.b );
			mValueA.setValue( value.a );
		}
	};
}
