/*
 * Loads an image into a Unity texture and records its pixel size. A .spr path is read as bytes
 * XORed with a one-byte key, unless a .png of the same name exists, in which case that file is
 * read instead; other paths are read as they are. A .spr copy is written beside the source
 * whenever none exists. Width and height are parsed from fixed byte offsets, and transparent
 * texels of bilinear textures take their colour from opaque neighbours.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeFen.File;

namespace MelbeFen.Graphics
{
	public class Image
	{
		/// <summary>
		/// Used both to encode in createCryptImage_ and to decode in load; XOR with the same key
		/// twice returns the original byte.
		/// </summary>
		private const byte DecryptKey = 0xAF;
		///////////////////////////////////////////////////
		// プロパティ
		///////////////////////////////////////////////////
		public Texture2D	Texture	{ get; private set; }
		public int			Width	{ get; private set; }
		public int			Height	{ get; private set; }

		//------------------------------------------------
		//------------------------------------------------
		public bool load( string path )
		{
			byte[]	data = null;
			// spr は　暗号化されているので PNG ファイルがあれば差し替える
			if( System.IO.Path.GetExtension( path ) == ".spr" )
			{
				// PNGファイルが無いかどうか
				var	png_path = System.IO.Path.ChangeExtension( path, "png" );
				if( System.IO.File.Exists( png_path ) )
				{
					var	png_file = new BinaryData( png_path );
					data = png_file.Data;
				}
				else
				// 無い場合は復号化
				{
					var spr_file = new BinaryData( path );

					var	org_data = spr_file.Data;
					// One byte longer than the file: the loop fills every position but the last,
					// which gets the fixed value below.
					var decrypt = new byte[org_data.Length+1];
					for( int i = 0; i < org_data.Length; ++i )
					{
						decrypt[i] = (byte)(DecryptKey ^ org_data[i]);
					}
					decrypt[org_data.Length] = 0x82;
					data = decrypt;
				}
			}
			// spr 以外は普通に読み込むだけ
			else
			{
				var file = new BinaryData( path );
				data = file.Data;
			}

			var spr = System.IO.Path.ChangeExtension( path, "spr" );
			if( !System.IO.File.Exists( spr ) )
			{
				// Encodes the loaded bytes with the same key, so the .spr branch above can read
				// them back on a later load.
				createCryptImage_( data, spr );
			}

			// PNG data starts with an 8-byte signature and the first chunk's length and type, so
			// width then height follow, each 4 bytes big-endian: 00 00 01 40 gives 320.
			int		idx = 16; // ヘッダ分飛ばす
			// 画像のサイズ(width)
			int		width = 0;
			for( int i = 0; i < 4; ++i )
			{
				width = width * 256 + data[idx++];
			}
			int		height = 0;
			for( int i = 0; i < 4; ++i )
			{
				height = height * 256 + data[idx++];
			}

			Width	= width;
			Height	= height;

			Texture	= new Texture2D( 1, 1 );
			Texture.LoadImage( data );
			Texture.filterMode = FilterMode.Bilinear;
			resolveAlphaError_();

			return	true;
		}
		//------------------------------------------------
		//------------------------------------------------
		public List<Texture2D> createTexture( int num )
		{
			return TextureListCache.load( new KeyValuePair<Image,int>( this, num ) );
		}
		//------------------------------------------------
		//------------------------------------------------
		private void createCryptImage_( byte[] data, string path )
		{
			var f = new BinaryData();
			foreach( var d in data )
			{
				f.writeUnSigned1byte( DecryptKey ^ d );
			}
			f.commit();
			f.saveFile( path );
		}
		/// <summary>
		/// Each fully transparent texel takes the RGB of the first fully opaque texel in its 3x3
		/// neighbourhood, or black if there is none, and keeps alpha 0, so bilinear blending at
		/// edges pulls in that colour. Point filtering never blends, so it is skipped.
		/// </summary>
		public void resolveAlphaError_()
		{
			if( Texture.filterMode == FilterMode.Point )
			{
				return;
			}

			for( int y = 0; y < Texture.height; ++y )
			{
				for( int x = 0; x < Texture.width; ++x )
				{
					var	c = Texture.GetPixel( x, y ); 
					if( c.a == 0 )
					{
						var	tmp = new Color( 0, 0, 0, 0 );
						bool	found = false;
						for( int i = -1; i <= 1 && !found; ++i )
						{
							for( int k = -1; k <= 1; ++k )
							{
								var	nc = Texture.GetPixel( x+i, y+k ); 
								if( nc.a == 1.0f )
								{
									tmp = nc;
									found = true;
									break;
								}
							}
						}
						tmp.a = 0;
						Texture.SetPixel( x, y, tmp );
					}
				}
			}
		}
	}
}
