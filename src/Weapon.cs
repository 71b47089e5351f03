/*
 * Weapon fires pooled Bullet projectiles in timed bursts while Firing is set and ammo remains,
 * spending one ammo per shot. Each fired bullet gets a reference back to its weapon. When a
 * direct-hit bullet lands, it damages an obstacle or enemy and calls StopBurst on that weapon, and
 * it returns to the pool. An explosive bullet calls ExplosionDamage on its first collision
 * instead. Either way the bullet goes back to the pool on a hit or when its lifetime runs out.
 */
using Pool;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets
{
    /// <summary>
    /// A projectile driven by Rigidbody velocity that needs a PoolObject on the same GameObject,
    /// because it is returned to the pool rather than destroyed.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class Bullet : RoadCollisionSource
    {
        /// <summary>
        /// Set by Weapon.Fire right after startBullet and null-checked before use.
        /// </summary>
        public Weapon _weapon;
        /// <summary>
        /// True from startBullet until the first handled hit, so one bullet applies its damage only
        /// once.
        /// </summary>
        bool _active;

        public float _lifetime = 3f;
        public float _velocity = 30f;
        /// <summary>
        /// Below 0.1 the bullet hits directly and is handled in HandleEvent; at 0.1 or more it
        /// explodes and is handled in OnCollisionEnter.
        /// </summary>
        public float _explosionRadius = 5f;

        public int key = 1;

        /// <summary>
        /// Starts the lifetime timer, so a bullet that hits nothing goes back to the pool after
        /// _lifetime seconds (3 by default).
        /// </summary>
        public void startBullet()
        {
            StartCoroutine(Destroy(_lifetime));

            Rigidbody body = GetComponent<Rigidbody>();
            body.velocity = transform.forward * _velocity;

            _active = true;
        }

        /// <summary>
        /// The collider is disabled at once so the bullet hits nothing more, while it stays visible
        /// until the timer returns it.
        /// </summary>
        public void DisableAndDestroy(float time)
        {
            StartCoroutine(Destroy(time));

            Collider c = GetComponent<Collider>();
            c.enabled = false;
        }

        IEnumerator Destroy(float time)
        {
            yield return new WaitForSeconds(time);
            gameObject.GetComponent<PoolObject>().Return();
        }

        protected override void HandleEvent(EventObserver<UnityTuple<RoadCollisionSource, Collision>, RoadCollisionSource.CollisionEvent> source, CollisionEvent reason, UnityTuple<RoadCollisionSource, Collision> args)
        {
            switch (reason)
            {
                case CollisionEvent.Enter:
                {
                    // Explosive bullets ignore this event.
                    if (_explosionRadius < 0.1f)
                    {
                        if (_active)
                        {
                            ObstacleCollisionSource obstacle = args._value1 as ObstacleCollisionSource;
                            if (obstacle != null)
                            {
                                // Obstacles flagged _indestructibleByBullets survive the hit.
                                if (!obstacle._indestructibleByBullets)
                                    obstacle.DestroyCollisionSource(Vector3.zero);
                            }

                            Enemy enemy = args._value1 as Enemy;
                            if (enemy != null)
                            {
                                enemy.DestroyCollisionSource(Vector3.zero, 1f, true, 1);
                            }

                            _active = false;

                            if (_weapon != null)
                                _weapon.StopBurst();

                            // Return is only reached if deactivation took effect, and the object
                            // is made active again first.
                            gameObject.SetActive(false);
                            if (!gameObject.activeSelf)
                            {
                                gameObject.SetActive(true);
                                gameObject.GetComponent<PoolObject>().Return();
                            }
                        }
                    }
                    break;
                }
            }
        }

        void OnCollisionEnter(Collision collisionInfo)
        {
            if (_active)
            {
                // Any collision while active removes the bullet; only an explosive one also calls
                // ExplosionDamage with strength 1 and clears _active here.
                if (_explosionRadius >= 0.1f)
                {
                    ExplosionDamage(transform.position, _explosionRadius, 1f);

                    _active = false;
                }

                gameObject.SetActive(false);
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    gameObject.GetComponent<PoolObject>().Return();
                }
            }
        }
    }

    /// <summary>
    /// Base class for guns. Update handles all fire timing, and subclasses can override Fire and
    /// UpdateInner.
    /// </summary>
    public abstract class Weapon : MonoBehaviour
    {
        public Transform _firingPoint;

        public ParticleSystem _fireParticles;

        /// <summary>
        /// Seconds between the starts of bursts.
        /// </summary>
        public float _interval = 1f;

        public GameObject _projectile;

        /// <summary>
        /// Shots per burst, counting the first; 3 means one shot when the interval is up plus two
        /// follow-ups.
        /// </summary>
        public int _burstBulletCount = 3;

        /// <summary>
        /// Follow-up shots left in the current burst.
        /// </summary>
        public int _burstBulletAmmo = 3;

        public float _burstBulletInterval = 0.1f;

        float _cooldown;

        float _burstBulletCooldown;

        public int _ammo;

        bool _useFakeBullets;

        public bool _fakeBullets;

        /// <summary>
        /// Bullets of the current burst, kept so StopBurst can end them; cleared when a new burst
        /// starts.
        /// </summary>
        List<Bullet> _burstBullets = new List<Bullet>();

        int key = 1;

        public bool Firing { get; set; }

        protected virtual void Fire()
        {
            var projectileGO = Pool.PoolManager.Get(key, _firingPoint.position, transform.rotation);
            Bullet bullet = projectileGO.GetComponent<Bullet>();
            bullet.startBullet();
            // Lets a direct hit call StopBurst on this weapon.
            bullet._weapon = this;

            Singleton<AudioManager>.Instance.PlayFire();

            if (_useFakeBullets)
            {
                // Once StopBurst has run for this burst, any later shot is removed after
                // _burstBulletInterval instead of being tracked.
                if (_fakeBullets)
                {
                    bullet.DisableAndDestroy(_burstBulletInterval);
                }
                else
                {
                    _burstBullets.Add(bullet);
                }
            }
        }

        /// <summary>
        /// Ends the current burst early in fake-bullet mode: bullets already fired are removed
        /// after _burstBulletInterval, and later shots in the burst are treated the same way.
        /// </summary>
        public virtual void StopBurst()
        {
            if (!_useFakeBullets)
                return;

            foreach (Bullet bullet in _burstBullets)
                bullet.DisableAndDestroy(_burstBulletInterval);

            _fakeBullets = true;
        }

        protected void Update()
        {
            // With _interval 1, count 3, burst interval 0.1 and Firing held, shots come at about
            // t=0, 0.1 and 0.2, and the next burst starts at t=1.
            _cooldown -= Time.deltaTime;
            if (_cooldown <= 0f)
            {
                if (Firing && _ammo > 0)
                {
                    _burstBullets.Clear();
                    _fakeBullets = false;

                    _cooldown = _interval;
                    Fire();
                    _ammo--;

                    _burstBulletCooldown = _burstBulletInterval;
                    // Minus one because the shot just fired is the first of the burst.
                    _burstBulletAmmo = _burstBulletCount - 1;
                }
                else
                {
                    // Clamping at zero keeps the timer from running far negative while idle, so
                    // firing resumes on the first frame Firing and ammo allow.
                    _cooldown = 0f;
                }
            }

            _burstBulletCooldown -= Time.deltaTime;
            if (_burstBulletCooldown <= 0f)
            {
                if (Firing && _burstBulletAmmo > 0 && _ammo > 0)
                {
                    _burstBulletCooldown = _burstBulletInterval;

                    Fire();

                    _burstBulletAmmo--;
                    _ammo--;
                }
                else
                {
                    _burstBulletCooldown = 0f;
                }
            }

            if (_fireParticles != null)
            {
                var em = _fireParticles.emission;
                // Particles emit only while fire is held and follow-up shots remain, so they stop
                // after the last shot of a burst.
                em.enabled = Firing && _burstBulletAmmo > 0;
            }

            // Subclass hook that runs after the fire timing each frame.
            UpdateInner();
        }

        protected virtual void UpdateInner()
        {
        }
    }
}
