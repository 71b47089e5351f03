/*
 * Base for road collision participants. Each Unity collision callback finds the
 * RoadCollisionSource on the other body and raises Enter, Stay or Exit on it, passing this object
 * and the Collision. In this way each participant learns through HandleEvent what hit it.
 * Subclasses use ExplosionDamage to break obstacles and kill enemies within a radius.
 */
using System;
using UnityEngine;

namespace Assets
{
    public class RoadCollisionSource : EventObserver<UnityTuple<RoadCollisionSource,Collision>, RoadCollisionSource.CollisionEvent>
    {
        public enum CollisionEvent { Enter, Stay, Exit }

        public virtual event Action<ObstacleCollisionSource> hitObstacle;
        public virtual event Action<Enemy> hitEnemy;


        public RoadCollisionSource[] _dependants;
        /// <summary>
        /// Exposes the serialized _dependants array to EventObserver.
        /// </summary>
        public override EventObserver<UnityTuple<RoadCollisionSource, Collision>, CollisionEvent>[] Dependants { get { return _dependants; } }

        

        // the event that this object reports to observers in Dependants; events must be reported below
        protected void OnCollisionEnter(Collision collisionInfo)
        {
            var source = collisionInfo.gameObject.GetComponent<RoadCollisionSource>();
            if (source) source.RaiseEvent(new UnityTuple<RoadCollisionSource,Collision>(this, collisionInfo), CollisionEvent.Enter);
        }
        protected void OnCollisionStay(Collision collisionInfo)
        {
            var source = collisionInfo.gameObject.GetComponent<RoadCollisionSource>();
            if (source) source.RaiseEvent(new UnityTuple<RoadCollisionSource, Collision>(this, collisionInfo), CollisionEvent.Stay);
        }
        protected void OnCollisionExit(Collision collisionInfo)
        {
            var source = collisionInfo.gameObject.GetComponent<RoadCollisionSource>();
            if (source) source.RaiseEvent(new UnityTuple<RoadCollisionSource, Collision>(this, collisionInfo), CollisionEvent.Exit);
        }



        
        protected void ExplosionDamage(Vector3 center, float radius, float scoreCoefficient = 1f)
        {
            var hitColliders = Physics.OverlapSphere(center, radius);
            for (var i = 0; i < hitColliders.Length; i++)
            {
                var os = hitColliders[i].gameObject.GetComponent<ObstacleCollisionSource>();
                if (os)
                {
                    var dir = (os.transform.position - center);
                    // The push falls off with distance: at radius 5, an object 2 units away gets 3
                    // units outward. A collider exactly at the centre gets no push.
                    os.DestroyCollisionSource(dir.normalized * (radius - dir.magnitude));
                }
                var e = hitColliders[i].gameObject.GetComponent<Enemy>();
                if (e)
                {
                    var dir = (e.transform.position - center);
                    // Enemies also receive the score coefficient, which scales the points their
                    // death adds.
                    e.DestroyCollisionSource(dir.normalized * (radius - dir.magnitude), scoreCoefficient);
                }
            }
        }

        protected override void HandleEvent(EventObserver<UnityTuple<RoadCollisionSource, Collision>, CollisionEvent> source, CollisionEvent reason, UnityTuple<RoadCollisionSource, Collision> args)
        {   // handles EventObserver part. May be overridden by deriving classes to implement reation on events it observers
        }
    }
}
