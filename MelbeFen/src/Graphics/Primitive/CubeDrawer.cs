/*
 * Draws solid cubes through DrawerBase: each addCube stores one centre, colour and size, and draw
 * maps each entry to a pooled built-in cube primitive.
 */
using System.Collections.Generic;
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

namespace MelbeFen.Graphics.Primitive
{
	class CubeDrawer : DrawerBase
	{
		//------------------------------------------------
		//------------------------------------------------
		private List<Vector3>	mSize = new List<Vector3>();

		//------------------------------------------------
		//------------------------------------------------
		protected override void	clear_()
		{
			mSize.Clear();
		}
		//------------------------------------------------
		//------------------------------------------------
		protected override int	getVertexNum_()
		{
			return	1;
		}

		public void	addCube( Vector3 p, Vector3 size, Color color )
		{
			mVertex.Add( p );
			mColor.Add( color );
			// mSize runs parallel to mColor; with one vertex per cube, primitive and vertex
			// indices coincide.
			mSize.Add( size );
		}

		protected override	void createPrimitive_()
		{
			var obj = GameObject.CreatePrimitive( PrimitiveType.Cube );
			obj.hideFlags	= HideFlags.HideInHierarchy;
			obj.name		= "PrimitiveCube";

			obj.GetComponent<Renderer>().material = mMaterial;
			mPrimitive.Add( obj );
		}
		protected override void	setPrimitive_( int primitive_idx, int vertex_idx )
		{
			var	color	= mColor[primitive_idx];
			var	obj		= mPrimitive[primitive_idx];
			var	size	= mSize[primitive_idx];

			// The built-in cube is one unit per side, so localScale equals the requested size.
			obj.transform.localScale	= size;
			// Reading Renderer.material gives this object its own material instance, so each cube
			// keeps its own colour.
			obj.GetComponent<Renderer>().material.color	= color;

			obj.transform.position = mVertex[vertex_idx];
		}
	}
}
