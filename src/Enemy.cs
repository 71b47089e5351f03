/*
 * Drives one road enemy. Ground zombies slide along -x while being steered toward their lane on z.
 * Skydivers drop toward z = 0, but only while the car is within _activeDistance on x. Any enemy
 * with a _spitObject fires it on a cooldown while the car is in its trigger. Each collision is
 * forwarded as an Enter event to the other body's RoadCollisionSource. DestroyCollisionSource is
 * the death path: it updates statistics and achievements, frees the ragdoll parts, unregisters
 * from the TargetManager and strips the enemy's physics, and the GameObject goes seven seconds
 * later.
 */
using System;
using UnityEngine;

namespace Assets
{
    [RequireComponent(typeof(Rigidbody))]
    public sealed class Enemy : RoadCollisionSource
    {
        public enum EnemyType { Zombie, ZombieSpitter, ZombieZinger, ZombieSkydiver, Spit }
        public float _speed;
        private Rigidbody _rb;
        public EnemyType _enemyType;
        public float _velocityReduction;
        public float _killScore;
        private bool _damaged;
        private bool _destroyed;
        public GameObject _damagedObject;
        /// <summary>
        /// Counts down by the fixed timestep in FixedUpdate. Spit fires only once it is at or below
        /// zero, and then reloads it with _spitInterval.
        /// </summary>
        private float _spitReadyTime;
        public float _spitInterval = 1f;
        public GameObject _spitObject;
        public Transform _spitPoint;
        public GameObject _hideIfNotOnScreen;
        [Range(0, 1)]
        public int _row;
        /// <summary>
        /// Hit points used only by ZombieZinger. Each DestroyCollisionSource call subtracts its
        /// hits until the hits reach the remaining life.
        /// </summary>
        public int _life = 4;
        public float _activeDistance = 20;
        
        /// <summary>
        /// Reset to one second whenever a camera is about to render this object, and run down each
        /// physics step. A ground zombie left unrendered for about a second has its body put to
        /// sleep.
        /// </summary>
        private float _timeBeforeDisable = 1f;
        private TargetManager _targetManager;
        private LevelManager.LevelStatistics _levelStatistics;

        public Rigidbody[] _rbParts;
        public GameObject _metarig;

        void OnWillRenderObject()
        {
            _timeBeforeDisable = 1f;
        }

        void Start()
        {
            _destroyed = false;
            _rb = GetComponent<Rigidbody>();
            _rb.AddForce(Vector3.down * 100, ForceMode.Acceleration);
            if (_enemyType == EnemyType.ZombieSkydiver)
            {
                // Skydivers need no gravity because FixedUpdate sets their whole velocity,
                // including the fall.
                _rb.useGravity = false;
            }
            // Cached so DestroyCollisionSource can update the running level's counters.
            _levelStatistics = (Singleton<ScreenManager>.Instance as LevelManager).Statistics;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Enter and stay both call Spit, so a car that stays in the trigger is shot at every
            // interval, not only on entry.
            if (LayerMask.NameToLayer("Car") == other.gameObject.layer)
            {
                Spit();
            }
        }
        private void OnTriggerStay(Collider other)
        {
            if (LayerMask.NameToLayer("Car") == other.gameObject.layer)
            {
                Spit();
            }
        }

        private void Spit()
        {
            if (_spitObject!=null && _spitReadyTime<=0)
            {
                Instantiate(_spitObject, _spitPoint.position, _spitPoint.rotation);
                _spitReadyTime = _spitInterval;
            }
        }

        private void FixedUpdate()
        {
            var lm = Singleton<ScreenManager>.Instance as LevelManager;

            if (_enemyType == EnemyType.ZombieSkydiver)
            {
                // fall down toward center of the car
                if (lm != null)
                {
                    var diff = lm.CarPosition.x - transform.position.x;
                    if (Mathf.Abs(diff) < _activeDistance)
                    {
                        // The z velocity is -z/2, so the drift slows near z = 0: at z = 3 it is
                        // -1.5. Out of range the skydiver hangs in place.
                        _rb.velocity = new Vector3(0, -_speed, -transform.position.z / 2);//bigger divider - steeper; smaller - softer
                    } else
                    {
                        _rb.velocity = Vector3.zero;
                    }
                }
            }
            else if (_timeBeforeDisable>0)
            {
                // For row 0 this gives -0.25, for row 1 it gives 1.55.
                var row = _row * 1.8f - 0.25f; // brutal magic. Dont touch (row also considered as lane)
                // The z velocity is five times the offset from the lane: at z = 1 on row 0 it is
                // -(1 - (-0.25)) * 5 = -6.25. y is kept so that gravity still acts.
                _rb.velocity = new Vector3(-_speed, _rb.velocity.y, -(transform.position.z-row) * 5);
            } else
            {
                _rb.Sleep();
            }

            // Both timers tick for every enemy type, skydivers included.
            _spitReadyTime -= Time.fixedDeltaTime;
            _timeBeforeDisable -= Time.fixedDeltaTime;
        }

        protected override void HandleEvent(EventObserver<UnityTuple<RoadCollisionSource, Collision>, CollisionEvent> source, CollisionEvent reason, UnityTuple<RoadCollisionSource, Collision> args)
        {
            // args._value1 is the body that hit this enemy, because the other side raises the
            // event here with itself as the first item.
            switch (reason)
            {
                case CollisionEvent.Enter:
                    var obstacle = args._value1 as ObstacleCollisionSource;
                    if (obstacle) HitObstacle(obstacle);
                    break;
                default:
                    break;
            }
        }

        private void OnCollisionEnter(Collision collisionInfo)
        {
            // A skydiver touching anything that is neither the car nor a bullet, such as the road,
            // dies without adding score.
            if (_enemyType == EnemyType.ZombieSkydiver)
            {
                CarCollisionSource cc = collisionInfo.gameObject.GetComponent<CarCollisionSource>();
                if (!cc)
                {
                    Bullet cb = collisionInfo.gameObject.GetComponent<Bullet>();
                    if (!cb)
                    {
                        DestroyCollisionSource(Vector3.zero, 0, false, 1);
                    }
                }
            }

            var source = collisionInfo.gameObject.GetComponent<RoadCollisionSource>();
            if (source) source.RaiseEvent(new UnityTuple<RoadCollisionSource, Collision>(this, collisionInfo), CollisionEvent.Enter);
        }

        public void DestroyCollisionSource(Vector3 velocityAddVector, float scoreCoefficient, bool addToScore = true, int hits = 1)
        {
            // Calls made after death do nothing.
            if (_destroyed) return;
            // With _life 4, three single hits bring it to 1, and the fourth (1 < 1 is false)
            // destroys it. The damaged object is hidden on the first hit.
            if (_enemyType == EnemyType.ZombieZinger)
            {
                _damaged = true;
                
                if (_damagedObject!=null)
                    _damagedObject.SetActive(false);

                if (hits<_life)
                {
                    _life-=hits;
                    // continue living;
                    return;
                }
            }

            // Zombie is destroyed
            Singleton<AudioManager>.Instance.PlayZombieDie();
            _destroyed = true;
            if (addToScore)
            {
                var player = Singleton<PlayerManager>.Instance.Player;
                // Roadkills and KillZombie count every type except skydivers and spit.
                if (_enemyType != EnemyType.ZombieSkydiver && _enemyType!=EnemyType.Spit)
                {
                    _levelStatistics.Roadkills += 1;
                    player.Achievements.IncrementAchievement(Achievements.AchievementType.KillZombie, 1);
                }
                if (_enemyType == EnemyType.ZombieSkydiver)
                {
                    _levelStatistics.ParatrooperKills += 1;
                    // Skydivers get the full _killScore, whatever the coefficient.
                    _levelStatistics.Score += (uint)_killScore; // its a zombie which has been hit but has not landed )
                    player.Achievements.IncrementAchievement(Achievements.AchievementType.KillZombie2, 1);
                }
                else
                {
                    // For example, _killScore 100 times coefficient 1.5 gives 150. The uint cast
                    // drops fractions, and a coefficient of 0 adds nothing.
                    var levelScore = _killScore * scoreCoefficient;
                    _levelStatistics.Score += (uint)levelScore;
                }
            }

            var levelManager = Singleton<ScreenManager>.Instance as LevelManager;
            // The blood effect is parented to the enemy, so it follows the corpse and is removed
            // with it.
            Instantiate(levelManager._bloodEffect, transform.position + Vector3.up*0.3f, transform.rotation, transform);

            // An impulse of magnitude 6 gives 3. Anything below 2 clamps to 1, and anything above
            // 10 clamps to 5.
            var generalSpeedMultiplier = Mathf.Clamp(velocityAddVector.magnitude / 2f, 1f, 5f);

            if (_rbParts != null)
            {
                foreach (var r in _rbParts)
                {
                    r.isKinematic = false;
                    // Each part gets the impulse plus random scatter that grows with the
                    // multiplier, with an upward y between 0.3 and 1.2 times it.
                    r.velocity = velocityAddVector + new Vector3(UnityEngine.Random.Range(-generalSpeedMultiplier, generalSpeedMultiplier), UnityEngine.Random.Range(0.3f, 1.200f * generalSpeedMultiplier), UnityEngine.Random.Range(-generalSpeedMultiplier, generalSpeedMultiplier));
                    r.angularVelocity = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));
                }
            }

            _rb.velocity = velocityAddVector;

            if (_metarig != null)
            {
                Destroy(_metarig);
            }

            if (_targetManager != null)
                _targetManager.UnregisterTarget(transform);

            // Destroy(this) removes only this component and takes effect after the current frame,
            // so the lines below still run. They switch off the colliders so the corpse stops
            // colliding while it lingers.
            Destroy(this);
            var cols = GetComponents<Collider>();
            foreach (var col in cols)
            {
                col.enabled = false;
            }
            var col2ds = GetComponents<Collider2D>();
            foreach (var col2d in col2ds)
            {
                col2d.enabled = false;
            }
            Destroy(gameObject, 7f);
        }

        private void HitObstacle(ObstacleCollisionSource obstacle)
        {
            // we hit an obstacle, somehow
            obstacle.DestroyCollisionSource(Vector3.zero);
        }

        internal void RegisterWith(TargetManager t)
        {
            // A null manager leaves the enemy untracked.
            if (t == null) return;
            _targetManager = t;
            _targetManager.RegisterTarget(transform);
        }
    }
}
