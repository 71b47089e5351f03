/*
 * A Pool owns every instance created from one PoolSetup prefab and hands out free ones before
 * instantiating more. Get reuses the first null or free slot in the spawned list, and Push places
 * and activates it. ReturnAll deactivates every busy instance. Each instance is tied to the pool
 * through PoolObject.Init.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

namespace Pool
{
    public class Pool
    {
        private List<PoolObject> spawned = new List<PoolObject>();
        private PoolSetup _setup;

        public Pool(PoolSetup setup)
        {
            this.setup = setup;
        }

        public PoolSetup setup
        {
            get { return _setup; }
            private set
            {
                _setup = value;
            }
        }
        public int id
        {
            get { return setup.id; }
        }

        public void ReturnAll()
        {
            for (int i = 0; i < spawned.Count; i++)
            {
                // A slot reads as null once Unity destroys its instance; it is skipped here and
                // refilled by Get.
                if (spawned[i] == null)
                    continue;
                if (!spawned[i].free)
                    spawned[i].Return();
            }
        }

        /// <summary>
        /// An index of -1 appends a new slot; any other index overwrites that slot. A prefab
        /// without a PoolObject component has its clone destroyed, and null is returned.
        /// </summary>
        private PoolObject Create(Vector3 pos, Quaternion rot, int index = -1)
        {
            GameObject c = UnityEngine.Object.Instantiate(setup.prefab.gameObject, pos, rot);
            c.name = setup.prefab.name + "(Pool)";
            PoolObject cpo = c.GetComponent<PoolObject>();

            if (cpo != null)
            {
                cpo.Init(this);
                if (index == -1)
                    spawned.Add(cpo);
                else
                    spawned[index] = cpo;
            }
            else
            {
                UnityEngine.Object.Destroy(c);
            }

            return cpo;
        }
        public PoolObject Get(Vector3 pos, Quaternion rot)
        {
            // Scans in order, so with slots [busy, null, free] the null slot at index 1 is
            // refilled and returned before the free one at index 2 is reached.
            for (int i = 0; i < spawned.Count; i++)
            {
                if (spawned[i] == null)
                {
                    Create(pos, rot, i);
                    spawned[i].Push(pos, rot);
                    return spawned[i];
                }
                else
                {
                    if (spawned[i].free)
                    {
                        spawned[i].Push(pos, rot);
                        return spawned[i];
                    }
                }
            }

            PoolObject cpo = Create(pos, rot);
            cpo.Push(pos, rot);

            return cpo;

        }
    }
}
