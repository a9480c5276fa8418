/*
 * Draws world-space text labels through DrawerBase. Each addText stores a position and colour in
 * the base lists, and the text, font size and scale in three lists of its own. draw gives each
 * label a pooled TextMesh object that uses the built-in Arial font.
 */
using System.Collections.Generic;
using UnityEngine;

using MelbeFen;
using MelbeFen.Object;

namespace MelbeFen.Graphics.Primitive
{
	class TextDrawer : DrawerBase
	{
		//------------------------------------------------
		//------------------------------------------------
		private List<string>	mText = new List<string>();
		private List<int>		mSize = new List<int>();
		/// <summary>
		/// mText, mSize and mScale run parallel to mColor and are indexed by primitive, which
		/// equals the vertex index here.
		/// </summary>
		private List<Vector2>	mScale = new List<Vector2>();

		//------------------------------------------------
		//------------------------------------------------
		protected override void	clear_()
		{
			mText.Clear();
			mSize.Clear();
			mScale.Clear();
		}
		//------------------------------------------------
		//------------------------------------------------
		protected override int	getVertexNum_()
		{
			return	1;
		}

		public void	addText( Vector3 p, int font_size, Vector2 scale, string text, Color color )
		{
			mVertex.Add( p );
			mColor.Add( color );
			mText.Add( text );
			mSize.Add( font_size );
			mScale.Add( scale );
		}

		protected override void createPrimitive_()
		{
			var obj = new GameObject( "PrimitiveText" );
			obj.hideFlags = HideFlags.HideInHierarchy;
			var	text = obj.AddComponent<TextMesh>();
			var mesh = obj.GetComponent<MeshRenderer>();
			// The text material draws the font's glyph texture, tinted in setPrimitive_.
			text.font = Resources.GetBuiltinResource<Font>( "Arial.ttf" );
			mesh.material = mMaterial;
			mesh.material.mainTexture = text.font.material.mainTexture;

			mPrimitive.Add( obj );
		}
		protected override void setPrimitive_( int primitive_idx, int vertex_idx )
		{
			var	color	= mColor[primitive_idx];
			var	obj		= mPrimitive[primitive_idx];

			var	text	= mText[primitive_idx];
			var	size	= mSize[primitive_idx];
			var	scale	= mScale[primitive_idx];

			// Only x and y come from the caller; z scale stays 1.
			obj.transform.localScale = new Vector3( scale.x, scale.y, 1 );
			obj.GetComponent<TextMesh>().text		= text;
			obj.GetComponent<TextMesh>().fontSize	= size;
			// Colour is reapplied on every draw, so a pooled object shows whichever label's colour
			// it is given this frame.
			obj.GetComponent<Renderer>().material.color	= color;

			obj.transform.position = mVertex[vertex_idx];
		}
	}
}
