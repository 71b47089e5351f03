/*
 * Keeps a level's list of target transforms, counts registered zombies and finds the nearest
 * target ahead of a given position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets
{
    public sealed class TargetManager
    {
        public List<Transform> Targets
        {
            get { return _targets; }
        }

        public int ZombiesAmount
        {
            get { return _zombiesAmount; }
        }

        private int _zombiesAmount;
        private List<Transform> _targets = new List<Transform>();

        /// <summary>
        /// Only targets with a larger x than `to` qualify, and among those the smallest squared
        /// distance wins. Returns null when the list is empty or nothing is ahead. Example: targets
        /// at x -2 and +5 relative to `to` give the +5 one.
        /// </summary>
        public Transform ClosestTarget(Transform to)
        {
            if (_targets.Count == 0)
            {
                return null;
            }

            Transform closest = null;
            float minDist = 0;
            for (int i = 0; i < _targets.Count; i++)
            {
                Vector3 v = (_targets[i].position - to.position);
                float sqrDistance = v.sqrMagnitude;
                // Because minDist starts at 0, the closest == null test is what lets the first
                // forward target in at any distance.
                if ((sqrDistance < minDist) || (closest == null))
                {
                    // направил агро на машинку, только если она перед ним
                    if (v.x > 0)
                    {
                        closest = _targets[i];
                        minDist = sqrDistance;
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Duplicates are ignored. Each new Enemy other than Spit and ZombieSkydiver adds one to
        /// ZombiesAmount, and no unregister call lowers it, so the count covers every zombie
        /// registered in the level.
        /// </summary>
        public void RegisterTarget(Transform t)
        {
            if (!_targets.Contains(t))
            {
                _targets.Add(t);
                var e = t.GetComponent<Enemy>();
                if (e != null && e._enemyType != Enemy.EnemyType.Spit && e._enemyType != Enemy.EnemyType.ZombieSkydiver) _zombiesAmount += 1;
            }
        }

        public bool UnregisterTarget(Transform t)
        {
            return _targets.Remove(t);
        }

        public void UnregisterAll()
        {
            _targets.Clear();
        }
    }
}
