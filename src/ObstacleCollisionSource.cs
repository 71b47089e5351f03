/*
 * Handles one breakable road object. An enemy that runs into it breaks it, and with
 * _collisionGameOver set the enemy is also killed. Breaking plays a sound, unregisters the target
 * and swaps the intact visual for debris. It also flings the debris parts, disables this object's
 * colliders, and may explode, breaking nearby obstacles and enemies in turn. Obstacles with a
 * trampoline stay alive after breaking, and Update tilts the trampoline up to its maximum angle.
 */
using System;
using UnityEngine;
using System.Linq;

namespace Assets
{
    public sealed class ObstacleCollisionSource : RoadCollisionSource
    {
        public float _velocityReduction;
        public float _terminalVelocity;
        private TargetManager _targetManager;
        public GameObject _normalObject;
        public GameObject _destroyObject;
        public GameObject _trampoline;
        public Rigidbody[] _subobjects;
        public float _explosionRadius;
        public bool _collisionGameOver;
        public bool _indestructible;
        public bool _indestructibleByBullets;
        public string _breakAudio;
        private bool _destroyed;
        public float _trampolineMaxAngle = 20;
        public float _trampolineAnglePerSecond = 25;
        public Rigidbody[] _destroyedObjectParts;

        public event Action<ObstacleCollisionSource> onDestroy;

        protected override void HandleEvent(EventObserver<UnityTuple<RoadCollisionSource, Collision>, CollisionEvent> source, CollisionEvent reason, UnityTuple<RoadCollisionSource, Collision> args)
        {
            switch(reason)
            {
                case CollisionEvent.Enter:
                    var car = args._value1 as CarCollisionSource;
                    if (car != null) HitCar(car);
                    var enemy = args._value1 as Enemy;
                    if (enemy != null)
                    {
                        if (_collisionGameOver)
                        {
                            // Ten hits exceed a zinger's default life of 4, so the enemy dies
                            // without adding score.
                            enemy.DestroyCollisionSource(Vector3.zero, 0, false, 10);
                        }

                        // The obstacle breaks on any enemy contact, whether or not the enemy was
                        // killed.
                        DestroyCollisionSource(Vector3.zero);
                    }
                break;

                default:
                    break;
            }
        }

        public void DestroyCollisionSource(Vector3 velocityAddVector)
        {
            if (_indestructible) return;
            if (_destroyed)
            {
                // Only trampoline obstacles reach this branch, because the others are removed. A
                // repeat hit sets _velocityReduction to zero.
                _velocityReduction = 0;
                return;
            }
            if (_breakAudio != null && _breakAudio != string.Empty)
            {
                Singleton<AudioManager>.Instance.PlaySound(Singleton<ContentManager>.Instance.LoadLevelsAudio(_breakAudio), null, false, false, false);
            }

            if (_targetManager != null)
                _targetManager.UnregisterTarget(transform);


            // Without a trampoline, this component goes at the end of the frame and the object
            // seven seconds later. With one, the object stays and _destroyed drives Update.
            if (_trampoline == null)
            {
                Destroy(gameObject, 7);
                Destroy(this);
            } else
            {
                _destroyed = true;
            }

            // Breaking hides _normalObject if it is set. Otherwise it frees _subobjects, and
            // failing both it deactivates the whole object.
            if (_normalObject != null)
            {
                _normalObject.SetActive(false);
            }
            else if (_subobjects.Count()>0)
            {
                foreach(var r in _subobjects)
                {
                    r.isKinematic = false;
                }
            } else
            {
                gameObject.SetActive(false);
            }

            if (_destroyObject != null)
            {
                _destroyObject.SetActive(true);                
            }

            // Same clamp as for enemies, but y ranges from -0.5 to 0.5 times the multiplier, so
            // debris can also get a small downward push.
            var generalSpeedMultiplier = Mathf.Clamp(velocityAddVector.magnitude / 2f, 1f, 5f);
            if (_destroyedObjectParts!=null)
            {
                foreach (var r in _destroyedObjectParts)
                {
                    r.isKinematic = false;
                    r.velocity = velocityAddVector + new Vector3(UnityEngine.Random.Range(-generalSpeedMultiplier, generalSpeedMultiplier), UnityEngine.Random.Range(-0.5f, 0.5f * generalSpeedMultiplier), UnityEngine.Random.Range(-generalSpeedMultiplier, generalSpeedMultiplier));
                    r.angularVelocity = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));
                }
            }

            var rb = GetComponent<Rigidbody>();
            if (rb != null)
            { // by default solid objects are created without rigidbody. They set inactive on destroy though
                // The obstacle's own body gets half the impulse.
                rb.velocity = velocityAddVector/2;
            }

            var cols = GetComponents<Collider>();
            // Disabling the colliders before the explosion keeps them out of the OverlapSphere
            // query and stops further collisions.
            foreach (var col in cols)
            {
                col.enabled = false;
            }
            var col2ds = GetComponents<Collider2D>();
            foreach (var col2d in col2ds)
            {
                col2d.enabled = false;
            }

            if (_explosionRadius > 0)
            {
                // A blast coefficient of 1.5 makes each enemy it kills score 1.5 times its
                // _killScore.
                ExplosionDamage(transform.position, _explosionRadius, 1.5f);
            }
        }

        public void Activate()
        {
            var rb = GetComponent<Rigidbody>();
            // Has no effect on obstacles without a Rigidbody.
            if (rb != null) rb.useGravity = true;
        }

        void Update()
        {
            if (_destroyed && _trampoline != null)
            {
                // Tilts at _trampolineAnglePerSecond until the local z angle reaches the maximum.
                // At 25°/s and 20° that takes about 0.8 s, and the last step may overshoot
                // slightly.
                if (_trampoline.transform.localRotation.eulerAngles.z < _trampolineMaxAngle)
                {
                    var q = new Quaternion();
                    q.eulerAngles = new Vector3(0, 0, _trampoline.transform.localRotation.eulerAngles.z + _trampolineAnglePerSecond * Time.deltaTime);
                    _trampoline.transform.localRotation = q;
                }
            }
        }

        private void HitCar(CarCollisionSource car)
        {
        }

        internal void RegisterWith(TargetManager t)
        {
            // Indestructible and bullet-proof obstacles are never registered as targets, and a
            // null manager is ignored.
            if (_indestructible) return;
            if (_indestructibleByBullets) return;
            if (t == null) return;

            _targetManager = t;
            _targetManager.RegisterTarget(transform);
        }

        
    }
}
