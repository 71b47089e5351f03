/*
 * Lazily loads the PoolConfig asset from a Resources folder and exposes its list of pool setups
 * statically.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pool
{
    [CreateAssetMenu(fileName = "PoolConfig")]
    public class PoolConfig : ScriptableObject
    {
        private static PoolConfig _instance;

        [SerializeField]
        private List<PoolSetup> _pools = new List<PoolSetup>();

        public static List<PoolSetup> pools
        {
            get { return instance._pools; }
        }
        public static PoolConfig instance
        {
            get
            {
                if (_instance == null)
                {
                    // Resources.Load returns null when no asset of that name exists; the empty
                    // fallback instance keeps pools an empty list instead of null.
                    _instance = Resources.Load("PoolConfig") as PoolConfig;
                    if (_instance == null)
                        _instance = ScriptableObject.CreateInstance<PoolConfig>();
                }

                return _instance;
            }
        }
    }
}
