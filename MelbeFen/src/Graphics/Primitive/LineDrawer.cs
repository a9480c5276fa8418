/*
 * Draws coloured line segments: each addLine stores two vertices and one colour, and draw gives
 * each segment its own two-point LineRenderer.
 */
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

namespace MelbeFen.Graphics.Primitive
{
	class LineDrawer : DrawerBase
	{
		protected override int	getVertexNum_()
		{
			return	2;
		}

		public void	addLine( Vector3 p1, Vector3 p2, Color color )
		{
			mVertex.Add( p1 );
			mVertex.Add( p2 );
			mColor.Add( color );
		}

		protected override void createPrimitive_()
		{
			var obj = new GameObject( "PrimitiveLine" );
			obj.hideFlags = HideFlags.HideInHierarchy;
			var line = obj.AddComponent<LineRenderer>();
			line.positionCount	= getVertexNum_();

			line.material		= mMaterial;

			mPrimitive.Add( obj );
		}

		protected override void setPrimitive_( int primitive_idx, int vertex_idx )
		{
			var	color	= mColor[primitive_idx];
			var	line	= mPrimitive[primitive_idx].GetComponent<LineRenderer>();
			
			line.startColor	= color;
			line.endColor	= color;

			// Keeps the caller's z and adds 1 to it, unlike RectDrawer, which sets z to exactly 1.
			var z_offset = new Vector3( 0, 0, 1 );
			line.SetPosition( 0, z_offset+mVertex[vertex_idx] );
			line.SetPosition( 1, z_offset+mVertex[vertex_idx+1] );
		}
	}
}
