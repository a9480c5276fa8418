/*
 * Holds the settings ParticleMgr.Emit passes to each particle it starts; ParticleElement.setParam
 * draws one value from each MinMax range per particle, so one instance can spawn many varied
 * particles.
 */
using System;
using UnityEngine;
using static MelbeFen.Math;

namespace MelbeFen.Graphics.Particle
{
	public class CreateArgs
	{
		public Graphics.ShaderMgr.ShaderTypeId	ShaderType { get; set; }
		/// <summary>
		/// Left at -1, the list lookup in setParam throws, so this must be set to an index from
		/// ParticleMgr.RegistImageInfo.
		/// </summary>
		public int				ImageIndex { get; set; } = -1;
		public bool				HitGround { get; set; }
		public ParticleElement.HitCallBackDelegate	HitCallBack { get; set; }

		public MinMaxVector3	Position { get; set; } = new MinMaxVector3( Vector3.zero );
		public MinMaxFloat		Order { get; set; } = new MinMaxFloat( 0 );
		public MinMaxFloat		Angle { get; set; } = new MinMaxFloat( 0 );
		/// <summary>
		/// Added to vertical speed every frame; with the default, speed.y drops by 0.98 per frame.
		/// </summary>
		public MinMaxFloat		Gravity { get; set; } = new MinMaxFloat( -0.98f );
		public MinMaxFloat		Friction { get; set; } = new MinMaxFloat( 1.0f );
		public MinMaxFloat		Reflect { get; set; } = new MinMaxFloat( 1.0f );
		public MinMaxFloat		EmitSpeed { get; set; } = new MinMaxFloat( 0.0f );
		public MinMaxFloat		EmitAngle { get; set; } = new MinMaxFloat( 0, 360.0f );
		// ImageInfoの拡大率に加算される値。
		public MinMaxVector3	Scale { get; set; } = new MinMaxVector3( Vector3.one );
		// Scale に乗算する値(時間)
		public MinMaxFloat		ScaleFromTo { get; set; } = new MinMaxFloat( 1.0f );
		public MinMaxColor		ColorFromTo { get; set; } = new MinMaxColor( Color.white );
		public MinMaxFloat		Life { get; set; } = new MinMaxFloat( 30 );
		public bool				IgnoreCreateFrameHitGround { get; set; } = true;
	}
}
