/*
 * Builds a screen-wide wind field on each update and answers wind lookups from it. initialize must
 * run first to create the render target, the readback texture, a one-pixel neutral fill and two
 * 32×32 radial falloff textures. update draws the winds queued by addWind over the neutral fill,
 * copies the result into mWindValue and empties the queue, so winds must be added again before
 * every update. getWindVector samples the copy from the last update.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeFen.Graphics;

namespace MelbeFen.Map
{
	public class WindMgr
	{
		public class WindInfo
		{
			public enum TypeId
			{
				cCircle,
				cDirectionalCircle,
			};
			public TypeId Type;
			public Vector2 Pos = Vector2.zero;
			public Vector2 Size = Vector2.one;
			public Vector2 Direction = Vector2.zero;
			public float Power = 1f;
		};


		public RenderTexture mRenderTexture;
		private Texture2D mEmissionCircleWind;
		private Texture2D mWhiteCircleWind;
		private Texture2D mDefaultValue;
		private List<WindInfo> mWindList = new List<WindInfo>(256);
		private Texture2D mWindValue;
		private Material mMaterial;

		public RenderTexture RenderTexture
		{
			get { return mRenderTexture; }
		}



		public void initialize()
		{
			mRenderTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
			mMaterial = new Material(Shader.Find("MelbeFen/WindTexture"));
			mWindValue = new Texture2D(mRenderTexture.width, mRenderTexture.height);

			mDefaultValue = new Texture2D(1, 1);
			// The color (0.5, 0.5) decodes to a zero vector in getWindVector, so uncovered areas
			// have no wind.
			mDefaultValue.SetPixel(0, 0, new Color(0.5f, 0.5f, 0, 1));
			mDefaultValue.Apply();

			mEmissionCircleWind = new Texture2D(32, 32, TextureFormat.ARGB32, true);
			for (int y = 0; y < 32; y++)
			{
				for (int x = 0; x < 32; x++)
				{
					// Alpha falls from 1 at (16,16) to 0 at radius 16. Pixel (31,16) has dir
					// (15,0), alpha 1-15/16 = 0.0625 and color (1, 0.5), which decodes to
					// (1,0)×0.0625.
					Vector2 dir = new Vector2(x, y) - new Vector2(16, 16);
					float distance = dir.magnitude;
					float power = Mathf.Max(0, 1f - distance / 16f);
					// Outward unit vector encoded as dir*0.5+0.5; the center pixel has no direction
					// and encodes a zero vector.
					dir = (distance > 0 ? dir / distance : Vector2.zero) * 0.5f + new Vector2(0.5f, 0.5f);

					mEmissionCircleWind.SetPixel(x, y, new Color(dir.x, dir.y, 0, power));
				}
			}
			mEmissionCircleWind.filterMode = FilterMode.Trilinear;
			mEmissionCircleWind.Apply();

			mWhiteCircleWind = new Texture2D(32, 32, TextureFormat.ARGB32, true);
			for (int y = 0; y < 32; y++)
			{
				for (int x = 0; x < 32; x++)
				{
					Vector2 dir = new Vector2(x, y) - new Vector2(16, 16);
					float distance = dir.magnitude;
					float power = Mathf.Max(0, 1f - distance / 16f);

					mWhiteCircleWind.SetPixel(x, y, new Color(1, 1, 1, power));
				}
			}
			mWhiteCircleWind.filterMode = FilterMode.Trilinear;
			mWhiteCircleWind.Apply();
		}

		public void addWind(WindInfo info)
		{
			mWindList.Add(info);
		}

		public void update()
		{
			if(!mRenderTexture.IsCreated())
			{
				mRenderTexture.Create();
			}
			RenderTexture.active = mRenderTexture;
			GL.PushMatrix();
			// The origin is top-left in camera pixels, so the whole view maps onto the 256×256
			// target and screen y is flipped below.
			GL.LoadPixelMatrix(0, Framework.Camera.pixelWidth, Framework.Camera.pixelHeight, 0);
			UnityEngine.Graphics.DrawTexture(new Rect(0, 0, Framework.Camera.pixelWidth, Framework.Camera.pixelHeight), mDefaultValue);
			foreach (WindInfo info in mWindList)
			{
				Vector2 pos = Framework.Camera.WorldToScreenPoint(info.Pos);
				pos.y = Framework.Camera.pixelHeight - pos.y;
				switch (info.Type)
				{
					case WindInfo.TypeId.cCircle:
					{
						// Centers the rect on the wind's screen position, with Size in screen
						// pixels.
						pos -= info.Size * 0.5f;
						mMaterial.SetColor("_Color", new Color(1, 1, 1, info.Power));
						UnityEngine.Graphics.DrawTexture(new Rect(pos, info.Size), mEmissionCircleWind, mMaterial);
						break;
					}

					case WindInfo.TypeId.cDirectionalCircle:
					{
						pos -= info.Size * 0.5f;
						mMaterial.SetColor("_Color", new Color(info.Direction.x, info.Direction.y, 0, info.Power));
						UnityEngine.Graphics.DrawTexture(new Rect(pos, info.Size), mWhiteCircleWind, mMaterial);
						break;
					}
				}
			}
			GL.PopMatrix();

			// ReadPixels copies from the active RenderTexture, so it must run before active is
			// reset.
			mWindValue.ReadPixels(new Rect(0, 0, mRenderTexture.width, mRenderTexture.height), 0, 0);
			mWindValue.Apply();
			RenderTexture.active = null;

			mWindList.Clear();
		}



		/// <summary>
		/// Divides the screen position by the camera's pixel size, giving 0 to 1 from the
		/// bottom-left, and z is dropped on return.
		/// </summary>
		private Vector2 getTexcoord_(Vector3 game_pos)
		{
			Vector3 screen_pos = Framework.Camera.WorldToScreenPoint(game_pos);
			screen_pos.x /= Framework.Camera.pixelWidth;
			screen_pos.y /= Framework.Camera.pixelHeight;
			return screen_pos;
		}



		public Vector2 getWindVector(Vector3 pos)
		{
			Vector2 screen_uv = getTexcoord_(pos);
			// A point at screen (960, 270) on a 1920×1080 camera gives uv (0.5, 0.25) and pixel
			// (128, 64).
			Vector2 uv = new Vector2(screen_uv.x * mRenderTexture.width, screen_uv.y * mRenderTexture.height);
			// Points off screen take the wind at the nearest edge.
			Color col = mWindValue.GetPixel(Mathf.Clamp((int)uv.x, 0, mWindValue.width - 1), Mathf.Clamp((int)uv.y, 0, mWindValue.height - 1));
			// Red and green are decoded from 0..1 back to -1..1 and scaled by alpha.
			return (new Vector2(col.r, col.g) - new Vector2(0.5f, 0.5f)) * 2f * col.a;
		}
	}
}
