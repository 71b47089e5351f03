/*
 * Turns collision Enter events into typed hitObstacle and hitEnemy notifications. The event's
 * _value1 is checked against ObstacleCollisionSource and against Enemy, and each event fires only
 * when the type matches and there is a subscriber. Other event reasons are ignored.
 */
using System;
using UnityEngine;

namespace Assets
{
    public sealed class CarCollisionSource : RoadCollisionSource
    {
        public override event Action<ObstacleCollisionSource> hitObstacle;
        public override event Action<Enemy> hitEnemy;
        
        protected override void HandleEvent(EventObserver<UnityTuple<RoadCollisionSource, Collision>, CollisionEvent> source, CollisionEvent reason, UnityTuple<RoadCollisionSource, Collision> args)
        {
            switch (reason)
            {
                case CollisionEvent.Enter:
                    var obstacle = args._value1 as ObstacleCollisionSource;
                    if (obstacle != null && hitObstacle != null)
                        hitObstacle(obstacle);

                    var enemy = args._value1 as Enemy;
                    if (enemy != null && hitEnemy != null)
                        hitEnemy(enemy);

                    break;
            }
        }

        /// <summary>
        /// Each call copies _dependants into an array one slot longer, so _dependants must already
        /// be non-null. Duplicates are not filtered. CarController.InitWith subscribes only to the
        /// dependants present when it runs.
        /// </summary>
        internal void AddDependant(RoadCollisionSource collisionSource)
        {
            var length = _dependants.Length;
            var expanded = new RoadCollisionSource[length + 1];
            Array.Copy(_dependants, expanded, length);
            expanded[length] = collisionSource;
            _dependants = expanded;
        }
    }
}
