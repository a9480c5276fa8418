/*
 * Cuts an Image's texture into num equal-width vertical strips laid side by side and caches the
 * list for each (Image, num) pair, so repeated requests return the same Texture2D objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Graphics
{
    class TextureListCache
    {

		public static List<Texture2D> load(KeyValuePair<Image , int> key)
        {
			List<Texture2D> ret = null;
			if (mCache.TryGetValue(key, out ret) == false)
			{
				ret = new List<Texture2D>();
				Image image = key.Key;
				int num = key.Value;
				// Integer division drops the remainder: a width of 100 with num 3 gives strips 33
				// wide at x 0, 33 and 66, and the last column is unused.
				int w = image.Width / num;
				int h = image.Height;

				for (int i = 0; i < num; i++)
				{
					Texture2D texture = createPartTexture_(image.Texture, new Rect(w * i, 0, w, h));
					ret.Add(texture);
				}
				mCache.Add(key, ret);
			}
			return ret;


		}

		static Texture2D createPartTexture_(Texture2D src, Rect rect)
		{
			int w = (int)rect.width; int h = (int)rect.height;
			// Zero sizes are raised to 1, so a width of 2 with num 4 gives four strips 1 pixel
			// wide, each read at x 0.
			if (w == 0) w = 1;
			if (h == 0) h = 1;

			Texture2D ret = new Texture2D(w, h, TextureFormat.RGBA32, false);
			// GetPixels needs the source texture to be readable.
			Color[] colors = src.GetPixels((int)rect.x, (int)rect.y, w, h);
			ret.SetPixels(colors);
			ret.filterMode = FilterMode.Bilinear;
			ret.Apply();
			return ret;
		}

		static Dictionary<KeyValuePair<Image, int>, List<Texture2D>> mCache = new Dictionary<KeyValuePair<Image, int>, List<Texture2D>>();
	}
}
