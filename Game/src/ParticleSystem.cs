/*
 * Registers five effect sprites with ParticleMgr and emits preset effects: hit bursts made of one
 * ring plus five small particles, and fluid or blood splashes. The Type_ constants match the order
 * in which the images are registered. Fluid particles collide with the ground. On impact each
 * particle flattens along the floor and, when it is wide enough, calls EmitFluidEffect again to
 * spray smaller droplets of the same color from where it landed.
 */
using System;
using UnityEngine;

using MelbeFen;
using MelbeFen.Map;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Particle;
using static MelbeFen.Math;
using MyMath = MelbeFen.Math;
using Random = UnityEngine.Random;

public class ParticleSystem
{
	public static readonly Color BloodColor = new Color(0.5f, 0.0f, 0.0f, 0.75f);

	public static void Initialize()
	{
		// Registration order matters: Type_Circle through Type_Light below are the 0-based
		// positions of these five images.
		ParticleMgr.RegistImageInfo(new ParticleMgr.ImageInfo("data/Effect/Circle.spr", 1, new Vector2(16.0f, 16.0f)));
		ParticleMgr.RegistImageInfo(new ParticleMgr.ImageInfo("data/Effect/Fluid.spr", 1, new Vector2(67.0f, 62.0f)));
		ParticleMgr.RegistImageInfo(new ParticleMgr.ImageInfo("data/Effect/Grad.spr", 1, new Vector2(67.0f, 62.0f)));
		ParticleMgr.RegistImageInfo(new ParticleMgr.ImageInfo("data/Effect/Ring.spr", 1, new Vector2(100.0f, 100.0f)));
		ParticleMgr.RegistImageInfo(new ParticleMgr.ImageInfo("data/Effect/Light.spr", 1, new Vector2(48.0f, 48.0f)));

		ParticleMgr.Initialize();
	}

	public const int Type_Circle = 0;
	public const int Type_Fluid = 1;
	public const int Type_Grad = 2;
	public const int Type_Ring = 3;
	public const int Type_Light = 4;

	/// <summary>
	/// One CreateArgs is reused for the second burst, so fields not reassigned there carry over to
	/// the five particles: Gravity, Order, the additive shader and Angle.
	/// </summary>
	public static void EmitCommonPlayerHitEffect(Vector3 pos)
	{
		// 衝撃のエフェクト
		CreateArgs arg = new CreateArgs()
		{
			Gravity = new MinMaxFloat(0),
			Order = new MinMaxFloat(10000.0f),
			ShaderType = ShaderMgr.ShaderTypeId.Add,
			ImageIndex = Type_Ring,
			Position = new MinMaxVector3(pos),
			Scale = new MinMaxVector3(new Vector2(1.0f, 1.0f)),
			Life = new MinMaxFloat(3.0f, 5.0f),
			Angle = new MinMaxFloat(0, 360),
			ScaleFromTo = new MinMaxFloat(0.1f, 0.2f),
			ColorFromTo = new MinMaxColor(new Color(1, 1, 1, 0.5f), new Color(1, 1, 1, 0)),
		};

		ParticleMgr.Emit(arg, 1);

		// 粒子
		arg.ImageIndex = Type_Circle;
		// Particles spawn inside a 10 by 10 box centred on pos, from pos-(5,5) to pos+(5,5) in x
		// and y.
		arg.Position = new MinMaxVector3(pos - new Vector3(5, 5), pos + new Vector3(5, 5));
		arg.Scale = new MinMaxVector3(new Vector2(1.0f, 1.0f));
		arg.EmitSpeed = new MinMaxFloat(-5.0f, 5.0f);
		arg.Life = new MinMaxFloat(2.0f, 10.0f);
		arg.ScaleFromTo = new MinMaxFloat(0.25f, 0);
		arg.ColorFromTo = new MinMaxColor(new Color(1.0f, 0.7f, 0.1f, 0.5f), new Color(1.0f, 0.7f, 0.1f, 0.2f));

		ParticleMgr.Emit(arg, 5);
	}

	/// <summary>
	/// Same structure as the player version; only the colors differ, with a pinkish ring and red
	/// particles.
	/// </summary>
	public static void EmitCommonEnemyHitEffect(Vector3 pos)
	{
		// 衝撃のエフェクト
		CreateArgs arg = new CreateArgs()
		{
			Gravity = new MinMaxFloat(0),
			Order = new MinMaxFloat(10000.0f),
			ShaderType = ShaderMgr.ShaderTypeId.Add,
			ImageIndex = Type_Ring,
			Position = new MinMaxVector3(pos),
			Scale = new MinMaxVector3(new Vector2(1.0f, 1.0f)),
			Life = new MinMaxFloat(3.0f, 5.0f),
			Angle = new MinMaxFloat(0, 360),
			ScaleFromTo = new MinMaxFloat(0.1f, 0.2f),
			ColorFromTo = new MinMaxColor(new Color(1.0f, 0.5f, 0.5f, 0.5f), new Color(1.0f, 0.5f, 0.5f, 0)),
		};

		ParticleMgr.Emit(arg, 1);

		// 粒子
		arg.ImageIndex = Type_Circle;
		arg.Position = new MinMaxVector3(pos - new Vector3(5, 5), pos + new Vector3(5, 5));
		arg.Scale = new MinMaxVector3(new Vector2(1.0f, 1.0f));
		arg.EmitSpeed = new MinMaxFloat(-5.0f, 5.0f);
		arg.Life = new MinMaxFloat(2.0f, 10.0f);
		arg.ScaleFromTo = new MinMaxFloat(0.25f, 0.0f);
		arg.ColorFromTo = new MinMaxColor(new Color(1.0f, 0.2f, 0.1f, 0.5f), new Color(1.0f, 0.2f, 0.1f, 0.2f));

		ParticleMgr.Emit(arg, 5);
	}

	/// <summary>
	/// Settings for one fluid burst. Each *Diff is the full width of a range centred on its base
	/// value: EmitSpeed 10 with EmitSpeedDiff 4 gives speeds from 8 to 12.
	/// </summary>
	public class FluidArg
	{
		public Vector3 Position { get; set; } = Vector3.zero;
		public int Num { get; set; } = 10;
		public float Scale { get; set; } = 0.1f;
		public float ScaleDiff { get; set; } = 0.025f;
		public Color Color { get; set; } = Color.white;

		public float EmitSpeed { get; set; }
		public float EmitSpeedDiff { get; set; }
		public float EmitAngle { get; set; }
		public float EmitAngleDiff { get; set; }
	}
	public static void EmitBloodEffect(FluidArg fluid_arg)
	{
		// Overwrites the caller's Color, so the passed FluidArg keeps BloodColor afterwards.
		fluid_arg.Color = BloodColor;
		EmitFluidEffect(fluid_arg);
	}
	public static void EmitFluidEffect(FluidArg fluid_arg)
	{
		CreateArgs arg = new CreateArgs()
		{
			Gravity = new MinMaxFloat(-2.0f),
			Order = new MinMaxFloat(10000.0f),
			ShaderType = ShaderMgr.ShaderTypeId.Default,
			ImageIndex = Type_Fluid,
			Position = new MinMaxVector3(fluid_arg.Position),
		};
		// Scale is picked once per call rather than per particle. With the defaults 0.1 and 0.025
		// it lands between 0.0875 and 0.1125.
		float scale = fluid_arg.Scale + Random.Range(fluid_arg.ScaleDiff * -0.5f, fluid_arg.ScaleDiff * 0.5f);
		arg.Scale = new MinMaxVector3(new Vector2(scale, scale));
		arg.Life = new MinMaxFloat(10.0f, 80.0f);
		arg.EmitSpeed = new MinMaxFloat(fluid_arg.EmitSpeed + fluid_arg.EmitSpeedDiff * -0.5f, fluid_arg.EmitSpeed + fluid_arg.EmitSpeedDiff * 0.5f);
		arg.EmitAngle = new MinMaxFloat(fluid_arg.EmitAngle + fluid_arg.EmitAngleDiff * -0.5f, fluid_arg.EmitAngle + fluid_arg.EmitAngleDiff * 0.5f);
		arg.Angle = new MinMaxFloat(0.0f, 360.0f);
		arg.ScaleFromTo = new MinMaxFloat(1.0f, 0.25f);

		Color col = fluid_arg.Color;
		// The end color keeps the hue and quarters the alpha. For BloodColor the alpha goes from
		// 0.75 to 0.1875.
		col.a *= 0.25f;
		arg.ColorFromTo = new MinMaxColor(fluid_arg.Color, col);
		arg.Reflect = new MinMaxFloat(0);
		arg.HitGround = true;
		// On floor contact HitGround is cleared so the particle stops reacting to the ground. Its
		// angle is then aligned with the floor direction, and it is squashed to 1.1 times its
		// width and half its height.
		arg.HitCallBack = (self, floor, prev_pos, prev_speed) =>
		{
			self.HitGround = false;

			self.Angle = MyMath.point_direction(Vector3.zero, floor.getVector());
			self.ScaleBase = new Vector3(self.ScaleBase.x * 1.1f, self.ScaleBase.y * 0.5f);

			// Only particles wider than 0.2 after the squash split. The child count is the width
			// times 5, truncated, so a width of 0.3 gives 1 child and 0.45 gives 2.
			if (0.2f < self.ScaleBase.x)
			{
				FluidArg child_arg = new FluidArg();

				child_arg.Num = (int)(self.ScaleBase.x * 5.0f);
				if (0 < child_arg.Num)
				{
					child_arg.Position = self.Position;
					// Child size comes from the original burst's Scale (15%), not from this
					// particle's. Speed is 35% of the impact speed, plus or minus 40%, so from
					// 0.21 to 0.49 times that speed. The angle ranges from 45 to 135.
					child_arg.Scale = fluid_arg.Scale * 0.15f;
					child_arg.ScaleDiff = child_arg.Scale * 0.5f;

					child_arg.EmitSpeed = prev_speed.magnitude * 0.35f;
					child_arg.EmitSpeedDiff = child_arg.EmitSpeed * 0.8f;
					child_arg.EmitAngle = 90.0f;
					child_arg.EmitAngleDiff = 90.0f;

					child_arg.Color = fluid_arg.Color;
					// Children pass through EmitFluidEffect and get this same callback, so they
					// can split again when they land.
					EmitFluidEffect(child_arg);
				}
			}
		};

		ParticleMgr.Emit(arg, fluid_arg.Num);
	}
}
