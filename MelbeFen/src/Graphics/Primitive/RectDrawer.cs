/*
 * Draws rectangle outlines: each rectangle is four corners and one colour, rendered as one
 * 12-point LineRenderer at depth 1.
 */
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

namespace MelbeFen.Graphics.Primitive
{
	class RectDrawer : DrawerBase
	{
		protected override int getVertexNum_()
		{
			return	4*1;
		}

		//------------------------------------------------
		//------------------------------------------------
		public void	addRect( Rect rect, Color color )
		{
			addRect	(	new Vector3( rect.xMin, rect.yMin),
						new Vector3( rect.xMax, rect.yMin),
						new Vector3( rect.xMin, rect.yMax),
						new Vector3( rect.xMax, rect.yMax),
						color
					);
		}
		public void	addRect( Vector3 tl, Vector3 tr, Vector3 bl, Vector3 br, Color color )
		{
			mVertex.Add( tl );
			mVertex.Add( tr );
			mVertex.Add( bl );
			mVertex.Add( br );
			mColor.Add( color );
		}

		protected override void createPrimitive_()
		{
			var obj = new GameObject( "PrimitiveRect" );
			obj.hideFlags = HideFlags.HideInHierarchy;
			var	line = obj.AddComponent<LineRenderer>();
			// Three points per corner, 12 in all, matching the positions written in setPrimitive_.
			line.positionCount	= getVertexNum_() * 3;

			line.material	= mMaterial;

			mPrimitive.Add( obj );
		}

		protected override void setPrimitive_( int primitive_idx, int vertex_idx )
		{
			var	color	= mColor[primitive_idx];
			var	line	= mPrimitive[primitive_idx].GetComponent<LineRenderer>();
			
			line.startColor	= color;
			line.endColor	= color;

			var tl = mVertex[vertex_idx  ];
			var tr = mVertex[vertex_idx+1];
			var bl = mVertex[vertex_idx+2];
			var br = mVertex[vertex_idx+3];

			// The strip runs tl-tr-tl-tr-br-tr-br-bl-br-bl-tl-bl, doubling back along the top,
			// right and bottom edges, so one connected line covers all four sides. The input z is
			// dropped and every point sits at z 1.
			line.SetPosition( 0,  new Vector3( tl.x, tl.y, 1 ) );
			line.SetPosition( 1,  new Vector3( tr.x, tr.y, 1 ) );

			line.SetPosition( 2,  new Vector3( tl.x, tl.y, 1 ) );
			line.SetPosition( 3,  new Vector3( tr.x, tr.y, 1 ) );

			line.SetPosition( 4,  new Vector3( br.x, br.y, 1 ) );
			line.SetPosition( 5,  new Vector3( tr.x, tr.y, 1 ) );

			line.SetPosition( 6,  new Vector3( br.x, br.y, 1 ) );
			line.SetPosition( 7,  new Vector3( bl.x, bl.y, 1 ) );

			line.SetPosition( 8,  new Vector3( br.x, br.y, 1 ) );
			line.SetPosition( 9,  new Vector3( bl.x, bl.y, 1 ) );

			line.SetPosition( 10, new Vector3( tl.x, tl.y, 1 ) );
			line.SetPosition( 11, new Vector3( bl.x, bl.y, 1 ) );
		}
	}
}
