/*
 * Base for batched primitive drawers. Callers append vertices and colours; draw resizes a pool of
 * scene objects to one per primitive and lets the subclass place each one; clear empties the
 * inputs but keeps the objects until the next draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

namespace MelbeFen.Graphics.Primitive
{
	class DrawerBase
	{
		protected List<GameObject>	mPrimitive	= new List<GameObject>();
		protected List<Vector3>		mVertex		= new List<Vector3>();
		protected List<Color>		mColor		= new List<Color>();
		protected Material			mMaterial;

		//------------------------------------------------
		//------------------------------------------------
		protected virtual int getVertexNum_()
		{
			// Vertices per primitive; subclasses override it, since draw divides by it.
			return -1;
		}
		//------------------------------------------------
		//------------------------------------------------
		protected virtual void createPrimitive_(){}

		protected virtual void setPrimitive_( int primitive_idx, int vertex_idx )
		{
		}

		protected virtual void	clear_(){}

		public void initialize()
		{
			mMaterial	= PrimitiveDrawer.DefaultMaterial;
		}

		public void	clear()
		{
			mVertex.Clear();
			mColor.Clear();
			clear_();
		}

		public void	draw()
		{
			var	primitive_vertex_num = getVertexNum_();
			// Integer division: 6 line vertices at 2 per line give 3 primitives.
			var	primitive_num		= Mathf.FloorToInt( mVertex.Count/primitive_vertex_num );
			// 不要な物を削除
			if( primitive_num < mPrimitive.Count )
			{
				// Surplus objects are removed from the list before being destroyed, so the list
				// never holds destroyed ones.
				var	remove = mPrimitive.GetRange( primitive_num, mPrimitive.Count - primitive_num );
				mPrimitive.RemoveRange( primitive_num, mPrimitive.Count - primitive_num );
				foreach( var o in remove )
				{
					UnityEngine.Object.DestroyImmediate( o );
				}
			}
			// 足りない分は作成
			while( primitive_num > mPrimitive.Count )
			{
				createPrimitive_();
			}

			for( int i = 0; i < mVertex.Count; i += getVertexNum_() )
			{
				var	idx = Mathf.FloorToInt( i/primitive_vertex_num );
				setPrimitive_( idx, i );
			}
		}
	}
}
