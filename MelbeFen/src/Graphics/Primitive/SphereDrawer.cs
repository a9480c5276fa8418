/*
 * Draws solid spheres through DrawerBase: each addSphere stores a centre, radius and colour, and
 * draw places one pooled built-in sphere per entry.
 */
using System.Collections.Generic;
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

namespace MelbeFen.Graphics.Primitive
{
	class SphereDrawer : DrawerBase
	{
		//------------------------------------------------
		//------------------------------------------------
		private List<float>	mRadius = new List<float>();

		//------------------------------------------------
		//------------------------------------------------
		protected override void	clear_()
		{
			mRadius.Clear();
		}
		//------------------------------------------------
		//------------------------------------------------
		protected override int	getVertexNum_()
		{
			return	1;
		}

		public void	addSphere( Vector3 p, float radius, Color color )
		{
			mVertex.Add( p );
			mColor.Add( color );
			// mRadius runs parallel to mColor and is emptied along with it through clear_.
			mRadius.Add( radius );
		}

		protected override void createPrimitive_()
		{
			var obj = GameObject.CreatePrimitive( PrimitiveType.Sphere );
			obj.hideFlags	= HideFlags.HideInHierarchy;
			obj.name		= "PrimitiveSphere";

			obj.GetComponent<Renderer>().material = mMaterial;
			mPrimitive.Add( obj );
		}
		protected override void setPrimitive_( int primitive_idx, int vertex_idx )
		{
			var	color	= mColor[primitive_idx];
			var	obj		= mPrimitive[primitive_idx];
			var	radius	= mRadius[primitive_idx];

			// The built-in sphere has a diameter of 1, so the scale is twice the radius: radius
			// 0.5 gives scale 1.
			obj.transform.localScale	= Vector3.one * radius * 2.0f;
			// Reading Renderer.material gives the object its own material copy, so each sphere
			// keeps its own colour.
			obj.GetComponent<Renderer>().material.color	= color;

			obj.transform.position = mVertex[vertex_idx];
		}
	}
}
