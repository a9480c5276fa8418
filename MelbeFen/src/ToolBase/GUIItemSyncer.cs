using System.Collections.Generic;
using UnityEngine;
using MelbeFen.Util;

namespace MelbeFen.ToolBase
{
	/// <summary>
	/// One edited object seen through named Params (getParam_/setParam_ of a tile, an area, ...).
	/// </summary>
	public abstract class GUIItemBase
	{
		protected GUIItemBase()
		{
		}


		protected abstract Param getParam_( string key );
		protected abstract void setParam_( string key, Param param );


		// GUIItemSyncer reaches the protected members through these.
		internal Param getParam( string key )
		{
			return getParam_( key );
		}
		internal void setParam( string key, Param param )
		{
			setParam_( key, param );
		}
	};

	/// <summary>
	/// Keeps an input box in step with one named value of the selected items: the box shows the
	/// first item's value, and a value the user changes is written to every selected item. With no
	/// selection the box shows the type's default and edits go nowhere.
	/// </summary>
	public abstract class GUIItemSyncer
	{
		protected GUIItemSyncer()
		{
		}


	//--------------------------------------------------
	/// @brief		選択中の項目の取得
	/// @return		項目一覧
	//--------------------------------------------------
		protected abstract List<GUIItemBase> getSelectedItem_();


	//--------------------------------------------------
	/// @brief		入力箱項目
	/// @param[in] input	入力箱
	/// @param[in] rect		ラベルの矩形（入力箱は同じ大きさで右隣）
	/// @param[in] label	ラベル
	/// @param[in] key		パラメータ名
	//--------------------------------------------------
		public void itemInput_<T>( InputBase<T> input, Rect rect, string label, string key )
		{
			List<GUIItemBase> items = getSelectedItem_();

			// The label takes rect and the box starts right after it: a 48 wide rect gives a 48
			// wide label, then the box (two 48 wide fields for a Vector2InputBox).
			GUI.Label( rect, label );
			Rect input_rect = new Rect( rect.xMax, rect.y, rect.width, rect.height );

			T value = default(T);
			if ( 0 < items.Count ) {
				value = fromParam_<T>( items[0].getParam( key ) );
			}

			if ( input.update( ref value, input_rect ) ) {
				foreach ( GUIItemBase item in items ) {
					item.setParam( key, toParam_( value ) );
				}
			}
		}


	//--------------------------------------------------
	/// @brief		チェックボックス項目
	/// @param[in] rect		矩形
	/// @param[in] label	ラベル
	/// @param[in] key		パラメータ名
	/// @return		現在の値（選択が無い時はfalse）
	//--------------------------------------------------
		public bool itemCheckbox_( Rect rect, string label, string key )
		{
			List<GUIItemBase> items = getSelectedItem_();

			bool value = false;
			if ( 0 < items.Count ) {
				value = items[0].getParam( key ).BoolValue;
			}

			bool new_value = GUI.Toggle( rect, value, label );
			if ( items.Count == 0 ) {
				return false;
			}

			if ( new_value != value ) {
				foreach ( GUIItemBase item in items ) {
					item.setParam( key, new Param( new_value ) );
				}
			}

			return new_value;
		}


	//--------------------------------------------------
	/// @brief		Param から値へ
	//--------------------------------------------------
		private static T fromParam_<T>( Param param )
		{
			object value = default(T);
			if		( typeof(T) == typeof(int) )		{ value = param.IntValue; }
			else if	( typeof(T) == typeof(float) )		{ value = param.FloatValue; }
			else if	( typeof(T) == typeof(bool) )		{ value = param.BoolValue; }
			else if	( typeof(T) == typeof(string) )		{ value = param.StringValue; }
			else if	( typeof(T) == typeof(Vector2) )	{ value = param.Vector2Value; }
			else if	( typeof(T) == typeof(Color) )		{ value = param.ColorValue; }

			return (T)value;
		}


	//--------------------------------------------------
	/// @brief		値から Param へ
	//--------------------------------------------------
		private static Param toParam_<T>( T value )
		{
			object obj = value;
			if		( typeof(T) == typeof(int) )		{ return new Param( (int)obj ); }
			else if	( typeof(T) == typeof(float) )		{ return new Param( (float)obj ); }
			else if	( typeof(T) == typeof(bool) )		{ return new Param( (bool)obj ); }
			else if	( typeof(T) == typeof(string) )		{ return new Param( (string)obj ); }
			else if	( typeof(T) == typeof(Vector2) )	{ return new Param( (Vector2)obj ); }
			else if	( typeof(T) == typeof(Color) )		{ return new Param( (Color)obj ); }

			// Other types have no Param form.
			return new Param();
		}
	};
}
