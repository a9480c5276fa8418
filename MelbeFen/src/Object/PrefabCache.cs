/*
 * Memoizes Resources.Load by key in a static dictionary shared by all callers, so each key is
 * loaded once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelbeFen.Object
{
    class PrefabCache
    {
        static Dictionary<string, GameObject> mCache = new Dictionary<string, GameObject>();

        static public GameObject load(string key)
        {
            GameObject work;

            if (!mCache.TryGetValue(key, out work)) {
                work = (GameObject)Resources.Load(key);

                // Whatever Load returns, null included, is stored, so a missing resource is not
                // tried again.
                mCache.Add(key, work);
            }

            return work;
        }
    }
}
