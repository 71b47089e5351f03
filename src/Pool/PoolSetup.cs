/*
 * Serializable description of one pool: the prefab to instantiate and the id PoolManager finds it
 * by.
 */
using UnityEngine;
using System;

namespace Pool
{
    [Serializable]
    public class PoolSetup
    {
        public bool switchGameObject = true;
        public PoolObject prefab;
        public int id;

        /// <summary>
        /// Leaves switchGameObject at its default of true.
        /// </summary>
        public PoolSetup(PoolObject prefab, int id)
        {
            this.prefab = prefab;
            this.id = id;
        }

        public PoolSetup(PoolObject prefab, int id, bool switchGameObject)
        {
            this.prefab = prefab;
            this.id = id;
            this.switchGameObject = switchGameObject;
        }
    }
}
