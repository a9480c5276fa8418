/*
 * A pooled particle that ParticleMgr activates and configures through setParam; it then steps once
 * per LateUpdate until its life runs out and it deactivates itself. Each step applies the shader,
 * scales and tints by the fraction of life used, adds gravity to speed and speed to position. With
 * ground hits on, it also raycasts the move against the floor layer to bounce or stop. The
 * renderer is enabled only at the end of a completed step, so a new particle stays hidden until
 * its first one.
 */
using System;
using UnityEngine;

using MelbeFen.Object;
using Graphics = MelbeFen.Graphics;

namespace MelbeFen.Graphics.Particle
{
	public class ParticleElement : MeshObject
	{
		public delegate void HitCallBackDelegate( ParticleElement self, MelbeFen.Map.Floor floor, Vector3 prev_pos, Vector3 prev_speed );

		//------------------------------------------------
		//------------------------------------------------
		public static GameObject	Create()
		{
			var obj = PrefabCache.load( "MelbeFen/Prefabs/Particle" );
			return	UnityEngine.Object.Instantiate( obj );
		}

		//------------------------------------------------
		// params
		//------------------------------------------------
		public	float		Gravity { get; set; } = -0.98f;
		public	float		Friction { get; set; } = 1.0f;
		public	float		Reflect { get; set; } = 1.0f;
		public	bool		HitGround { get; set; } = false;
		public	bool		IgnoreCreateFrameHitGround { get; set; } = true;
		public	Vector3		Speed { get; set; } = Vector3.zero;
		public	Vector2		ScaleBase { get; set; } = Vector2.one;

		public	float		Life { get; set; } = 30;
		private float		mLifeLength = 30;
		/// <summary>
		/// Defaults to a no-op so Invoke needs no null check; setParam keeps whatever callback is
		/// already set when args gives none.
		/// </summary>
		public	ParticleElement.HitCallBackDelegate HitCallBack { get; set; } = (ParticleElement self, MelbeFen.Map.Floor floor, Vector3 prev_pos, Vector3 prev_speed) => {};
		private	Shader		mShader;
		private Math.MinMaxFloat	mScaleFromTo;
		private Math.MinMaxColor	mColorFromTo;

		//------------------------------------------------
		//------------------------------------------------
		public void	init()
		{
			// This point object is created inactive under the particle, so it goes with it.
			var	point	= new GameObject( "ParticlePoint" );
			point.hideFlags	= HideFlags.HideInHierarchy;
			point.transform.position	= this.transform.position;
			point.transform.parent	= this.transform;
			point.SetActive( false );	// 全てのコンポーネントの機能を無しに
		}

		//------------------------------------------------
		//------------------------------------------------
		public void setParam( CreateArgs args )
		{
			// シェーダの設定より先にテクスチャを明示的にロードしておく
			var	img = ParticleMgr.GetImageInfo( args.ImageIndex );
			loadImage( img.Path, img.Num, img.Center );
			mShader		= Graphics.ShaderMgr.GetShader( args.ShaderType );

			Friction	= args.Friction.getValue();
			Reflect		= args.Reflect.getValue();
			float speed = args.EmitSpeed.getValue();
			float angle = args.EmitAngle.getValue();
			Speed		= new Vector3( Math.lengthdir_x( speed, angle ), Math.lengthdir_y( speed, angle ) );

			Life		= args.Life.getValue();
			// Kept as the full lifespan so LateUpdate can turn the remaining Life into a rate from
			// 0 to 1.
			mLifeLength	= Life;
			Angle		= args.Angle.getValue();
			DrawOrder	= (int)args.Order.getValue();
			ScaleBase		= args.Scale.getValueKeepScale();
			mScaleFromTo	= args.ScaleFromTo;
			// Initial scale and colour use rate 0, the same value the first LateUpdate computes
			// while Life still equals mLifeLength.
			Scale			= ScaleBase * mScaleFromTo.getValue( 0 );
			mColorFromTo	= args.ColorFromTo;
			Color			= mColorFromTo.getValue( 0 );

			Position		= args.Position.getValue();
			Gravity			= args.Gravity.getValue();
			HitGround		= args.HitGround;
			IgnoreCreateFrameHitGround = args.IgnoreCreateFrameHitGround;
			if( args.HitCallBack != null )
			{
				HitCallBack		= args.HitCallBack;
			}
		}

		//------------------------------------------------
		//------------------------------------------------
		protected override void Start()
		{
			base.Start();
			MeshRenderer.enabled		= false;
			MeshRenderer.material.shader	= null;
		}

		//------------------------------------------------
		// シェーダはLateUpdateの最後の最後で設定しないと、
		// 時A速にLateUpdateを持っているオブジェクト(Label,Emitter)
		// よりも後に更新される保障がないので。
		//------------------------------------------------
		protected override void LateUpdate()
		{
			base.LateUpdate();
			// Null for particles never configured and after death, so nothing moves until setParam
			// runs again.
			if( mShader == null )	return;
			if( !MeshRenderer.enabled )
			{
				MeshRenderer.material.shader = mShader;
			}
			// Life 30 of 30 gives 0, Life 15 gives 0.5, Life 0 gives 1.
			var	lifeRate = 1.0f - Life/mLifeLength;

			// radius
			Scale				= ScaleBase * mScaleFromTo.getValue( lifeRate );

			Color				= mColorFromTo.getValue( lifeRate );

			// The post-decrement tests the old value: starting from 30, the checks see 30 down to
			// 0 and step normally, and the next call sees -1 and deactivates, so 31 steps run.
			if( Life-- < 0 )
			{
				gameObject.SetActive( false );
				mShader = null;
				MeshRenderer.enabled = false;
				return;
			}

			Speed		= Speed + new Vector3( 0, Gravity );
			var	prev_pos				= Position;
			Position					= Position + Speed;
			// 地面判定
			if( HitGround )
			{
				// 生成フレームは飛ばす
				if( IgnoreCreateFrameHitGround )
				{
					IgnoreCreateFrameHitGround = false;
				}
				else
				{
					var	ray_vec	= Position - prev_pos;
					var	layer_mask = Collision.Layer.GetLayerMask( Collision.Layer.LayerId.Floor );
					// Casts from the previous position along this frame's move, one unit longer
					// than the move, against the floor layer only.
					var	hit	= Physics2D.Raycast( prev_pos, ray_vec, ray_vec.magnitude+1.0f, layer_mask );
					if( hit )
					{
						// Null when the hit collider has no Floor component; the callback receives
						// it as is.
						var	floor	= hit.collider.gameObject.GetComponent<MelbeFen.Map.Floor>();
						var	prev_speed = Speed;
						// Bounce: the particle sits one unit back from the hit point along the
						// move direction, and vertical speed is flipped and scaled by Reflect, so
						// Reflect 0.5 turns -4 into 2. Otherwise the particle sticks at the hit
						// point with speed and gravity zeroed.
						if( 0 < Reflect )
						{
							var n = ray_vec.normalized;
							Position	= new Vector3( hit.point.x, hit.point.y ) - n ;
							Speed = new Vector3( Speed.x, Speed.y * -Reflect, Speed.z );
						}
						else
						{
							Position	= hit.point;
							Speed		= Vector3.zero;
							Gravity		= 0;
						}
						// prev_speed holds the speed from before any bounce or stop.
						HitCallBack.Invoke( this, floor, prev_pos, prev_speed );
					}
				}
			}
			MeshRenderer.enabled	= true;
		}
	}
}
