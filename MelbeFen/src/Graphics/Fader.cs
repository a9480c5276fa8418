/*
 * Draws a full-screen rectangle of Color over the camera area and fades its alpha in a straight
 * line toward a target, one step per Update. The first instance survives scene loads, and any
 * later one destroys its own game object.
 */
using UnityEngine;

namespace MelbeFen.Graphics
{
	public class Fader : MonoBehaviour
	{
		public static Fader instance;
		public const int FaderDepth = -10;
		public Color Color { get; set; } = Color.white;
		private Color mDrawColor = Color.white;
		public float TargetAlpha { get; private set; } = 1f;
		public float Alpha { get; private set; }
		public float AlphaDiff { get; private set; }
		public bool IsEndFrame { get; private set; }
		public int EndMargin { get; set; } = 1;
		private Texture2D mTexture;
		private int mEndMarginCount;

		/// <summary>
		/// With EndMargin 1, the first finishing Update raises the counter to 1. The second sets
		/// IsEndFrame and raises it to 2, and IsEnd is true from then on.
		/// </summary>
		public bool IsEnd
		{
			get{ return (AlphaDiff == 0f && EndMargin < mEndMarginCount); }
		}
		void Awake ()
		{
			if( instance == null)
			{
				instance = this;
				DontDestroyOnLoad (this.gameObject);
			}
			else
			{
				Destroy(this.gameObject);
			}

			mTexture = new Texture2D(1,1);
			mTexture.SetPixel (0, 0, Color.white);
			mTexture.Apply ();

		}

		public void requestFade(float target, int frame)
		{
			mEndMarginCount = 0;
			TargetAlpha = target;
			// Step per frame: going from alpha 0 to a target of 1 over 30 frames adds 1/30 each
			// Update. frame must be nonzero.
			AlphaDiff = (TargetAlpha - Alpha)/frame;
		}
		void Update()
		{
			// The draw color takes the alpha from before this frame's step, so OnGUI lags the fade
			// by one frame.
			mDrawColor = Color;
			mDrawColor.a = Alpha;

			Alpha += AlphaDiff;
			IsEndFrame = false;
			bool is_end = false;
			if (AlphaDiff < 0f)
			{
				if (Alpha <= TargetAlpha)
				{
					Alpha = TargetAlpha;
					AlphaDiff = 0f;
					is_end = true;
				}
			}else if(TargetAlpha <= Alpha){
				Alpha = TargetAlpha;
				AlphaDiff = 0f;
				is_end = true;
			}

			if (is_end)
			{
				// Sets IsEndFrame on the (EndMargin+1)th finishing frame only; every other frame
				// clears it.
				if(EndMargin == mEndMarginCount++) IsEndFrame = is_end;
			}
		}

		void OnGUI()
		{

			GUI.depth = FaderDepth;
			GUI.color = mDrawColor;

			GUI.DrawTexture(Framework.Camera.pixelRect, mTexture);
			GUI.color = Color.white;
		}
	}
}
