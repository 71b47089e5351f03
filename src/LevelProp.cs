using System;
using UnityEngine;

namespace Assets
{
    // Binds a prop's asset key to placement rules, such as intervals, max count and placement limits on Z coordinate
    [Serializable]
    public class LevelProp : ScriptableObject
    {
        public String _prefabKey;

        [Header("Spawn rules")]
        public float _minZ;
        [Tooltip("X Offset before first spawn")]
        public float _offset;
        [Header("Spawn rules")]
        public float _maxZ = 1000;
        [Tooltip("X Interval between two spawns")]
        public float _minInterval = 10;
        /// <summary>
        /// Each gap is picked between the min and max intervals; equal values give a fixed spacing.
        /// </summary>
        [Tooltip("X Interval between two spawns")]
        public float _maxInterval = 10;
        /// <summary>
        /// -1 means no limit on the count.
        /// </summary>
        public int _maxCount = -1;
    }
}
