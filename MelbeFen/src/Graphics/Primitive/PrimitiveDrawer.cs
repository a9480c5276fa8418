/*
 * Static front end for drawing lines, rectangles, cubes, spheres and text. Initialize loads the
 * shared material and registers the five drawers. Callers then queue shapes with the Add methods,
 * Draw turns the queue into scene objects, and Clear empties it. Queued shapes stay until Clear,
 * so shapes added across frames without Clear keep piling up and are redrawn on every Draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Graphics.Primitive
{
	public class PrimitiveDrawer
	{
		public static void	Initialize()
		{
			// Each drawer copies this in initialize, so it must be loaded before the loop below; a
			// missing resource leaves it null.
			DefaultMaterial = Resources.Load( "MelbeFen/Shader/Text", typeof(Material) ) as Material;

			// The order of this list is the order in which Draw and Clear visit the drawers.
			mDrawerList.Add( mLineDrawer );
			mDrawerList.Add( mRectDrawer );
			mDrawerList.Add( mCubeDrawer );
			mDrawerList.Add( mSphereDrawer );
			mDrawerList.Add( mTextDrawer );
			foreach( var d in mDrawerList )
			{
				d.initialize();
			}
		}

		//------------------------------------------------
		//------------------------------------------------
		public static Material	DefaultMaterial { get; private set; } = null;

		private static	LineDrawer		mLineDrawer		= new LineDrawer();
		private static	RectDrawer		mRectDrawer		= new RectDrawer();
		private static	CubeDrawer		mCubeDrawer		= new CubeDrawer();
		private static	SphereDrawer	mSphereDrawer	= new SphereDrawer();
		private static	TextDrawer		mTextDrawer		= new TextDrawer();
		/// <summary>
		/// Only drawers in this list are drawn or cleared; the Add methods call the drawers
		/// directly, so shapes added before Initialize are still queued.
		/// </summary>
		private static	List<DrawerBase>	mDrawerList = new List<DrawerBase>();

		//------------------------------------------------
		//------------------------------------------------
		public static void	Clear()
		{
			foreach( var d in mDrawerList )
			{
				d.clear();
			}
		}
		//------------------------------------------------
		//------------------------------------------------
		public static void	Draw()
		{
			foreach( var d in mDrawerList )
			{
				d.draw();
			}
		}

		//------------------------------------------------
		//------------------------------------------------
		public static void	AddSphere( Vector3 p, float radius, Color color )
		{
			mSphereDrawer.addSphere( p, radius, color );
		}
		//------------------------------------------------
		//------------------------------------------------
		public static void	AddCube( Vector3 p, Vector3 size, Color color )
		{
			mCubeDrawer.addCube( p, size, color );
		}
		//------------------------------------------------
		//------------------------------------------------
		public static void	AddLine( Vector3 p1, Vector3 p2, Color color )
		{
			mLineDrawer.addLine( p1, p2, color );
		}
		//------------------------------------------------
		//------------------------------------------------
		public static void	AddRect( Rect rect, Color color )
		{
			// The Rect is turned into corners with tl and tr at yMin and bl and br at yMax.
			mRectDrawer.addRect( rect, color );
		}
		//------------------------------------------------
		//------------------------------------------------
		public static void	AddRect( Vector3 tl, Vector3 tr, Vector3 bl, Vector3 br, Color color )
		{
			mRectDrawer.addRect( tl, tr, bl, br, color );
		}
		//------------------------------------------------
		//------------------------------------------------
		public static void	AddText( Vector3 p, int font_size, Vector2 scale, string text, Color color )
		{
			mTextDrawer.addText( p, font_size, scale, text, color );
		}
	}
}
