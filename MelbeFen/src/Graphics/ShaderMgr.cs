/*
 * Looks up the particle shaders by name once and hands them out by enum id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Graphics
{
	public class ShaderMgr
	{
		public enum ShaderTypeId
		{
			DeformTexture,
			DeformMultiTexture,
			DeformTextureAdd,

			Unknown,
			Num,
			Add = DeformTextureAdd, Default = DeformTexture
		}

		//------------------------------------------------
		//------------------------------------------------
		private static List<Shader>	sShaderList = new List<Shader>( (int)ShaderTypeId.Num );

		//------------------------------------------------
		//------------------------------------------------
		public static void	Initialize()
		{
			// Added in enum order, because GetShader indexes the list by the enum's value; Unknown
			// and Num get no entry, so asking for them throws.
			sShaderList.Add( Shader.Find( "MelbeFen/DeformTexture" ) );
			sShaderList.Add( Shader.Find( "MelbeFen/DeformMultiTexture" ) );
			sShaderList.Add( Shader.Find( "MelbeFen/DeformTextureAdd" ) );
		}
		public static Shader	GetShader( Graphics.ShaderMgr.ShaderTypeId id )
		{
			return	sShaderList[(int)id];
		}
	}
}
