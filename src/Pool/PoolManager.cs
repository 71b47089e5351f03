/*
 * Static entry point that finds pools by setup id. The first Get calls Init, which creates a
 * "Pools" root object kept across scene loads and one Pool for each configured setup that has a
 * prefab. Clear destroys that root and resets the init flag, so the next Get runs Init again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pool
{
    public static class PoolManager
    {
        static List<Pool> pools = new List<Pool>();

        /// <summary>
        /// References the parent transform of the spawned objects. You can use this to set the whole Pools hierarchy
        /// into your Camera.
        /// </summary>
        public static Transform parent
        {
            get;
            private set;
        }
        static bool init = false;

        public static PoolObject Get(int key, Vector3 pos, Quaternion rot)
        {
            Init();

            // Find returns the first pool whose id matches, or null, in which case Get returns
            // null.
            Pool pool = pools.Find(x => x.id == key);
            if (pool != null)
            {
                return pool.Get(pos, rot);
            }

            return null;
        }
        public static void Clear()
        {
            if (parent != null)
            {
                UnityEngine.Object.Destroy(parent.gameObject);
                init = false;
            }
        }
        static void Init()
        {
            if (init == false)
            {
                parent = new GameObject("Pools").transform;
                UnityEngine.Object.DontDestroyOnLoad(parent.gameObject);

                for (int i = 0; i < PoolConfig.pools.Count; i++)
                {
                    // Setups without a prefab get no pool, so Get with their id returns null.
                    if (PoolConfig.pools[i].prefab != null)
                    {
                        Pool pool = new Pool(PoolConfig.pools[i]);
                        pools.Add(pool);
                    }
                }

                init = true;
            }
        }
    }
}
