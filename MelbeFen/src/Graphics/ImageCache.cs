/*
 * Static cache of Image objects keyed by path. load creates and loads an Image on the first
 * request for a key and returns the same instance afterwards, and clear drops one entry and
 * reports whether it existed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Graphics
{
    class ImageCache
    {
        public static Image load(string key)
		{
			Image ret = null;
			if(mCache.TryGetValue(key, out ret) == false)
            {
				ret = new Image();
				ret.load(key);
				mCache.Add(key, ret);
            }
			return ret;
		}

		public static bool clear(string key)
        {
			if(mCache.ContainsKey(key) == false)
            {
				return false;
			}

			mCache.Remove(key);
			return true;
		}


        static Dictionary<string, Image> mCache = new Dictionary<string, Image>();

	}
}
