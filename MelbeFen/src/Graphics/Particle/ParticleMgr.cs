/*
 * Owns a fixed pool of particle objects and a list of registered particle images. Initialize
 * creates the pool as inactive objects. Emit reuses only inactive elements, so an emission larger
 * than the free pool starts fewer particles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Graphics.Particle
{
	public class ParticleMgr
	{
		// ロードをスキップするためにInfoだけでも登録しておく
		public static void RegistImageInfo( ImageInfo info )
		{
			// The registered info's position in this list is the index that CreateArgs.ImageIndex
			// refers to.
			sImageList.Add( info );
			new MultiTexture( info.Path, info.Num, info.Center );
		}

		public static ImageInfo GetImageInfo( int idx )
		{
			return	sImageList[idx];
		}

		//------------------------------------------------
		//------------------------------------------------
		private static	List<ParticleElement>	mParticle	= new List<ParticleElement>( 1000 );

		private static	List<ImageInfo>			sImageList	= new List<ImageInfo>(); 

		public class ImageInfo
		{
			public string	Path { get; set; }
			public int		Num { get; set; }
			public Vector2	Center { get; set; }

			public ImageInfo( string path, int num, Vector2 center )
			{
				Path	= path;
				Num		= num;
				Center	= center;
			}
		}

		//------------------------------------------------
		//------------------------------------------------
		public static void	Initialize()
		{
			// The pool size is the list's construction capacity, 1000.
			for( int i = 0; i < mParticle.Capacity; ++i )
			{
				var	obj = ParticleElement.Create();
				obj.hideFlags = HideFlags.HideInHierarchy;
				var	comp	= obj.AddComponent<ParticleElement>();
				comp.init();
				mParticle.Add( comp );
				obj.SetActive( false );
			}
		}

		//------------------------------------------------
		//------------------------------------------------
		public static void	Emit( CreateArgs args, int emit_num = 1 )
		{
			int		count = 0;
			foreach( var p in mParticle )
			{
				var	obj = p.gameObject;
				if( !obj.activeSelf )
				{
					// Counts only inactive elements: with emit_num 2, the first two free ones
					// start and the third free one ends the loop; emit_num 0 starts none.
					if( count++ >= emit_num ) break;

					obj.SetActive( true );
					p.setParam( args );
				}
			}
		}
	}
}
