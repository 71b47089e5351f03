/*
 * Drives a physics car built from a Rigidbody2D and two WheelJoint2D motors. InitWith must run
 * first: it stores the parts, subscribes the collision handlers, derives torque, fuel, nitro, plow
 * and ammo limits from the player's customization levels, then sets _initialized. After that,
 * FixedUpdate runs each physics step. It tests the run-ending conditions, then reads keys,
 * on-screen flags and the accelerometer to tilt the car and to choose nitro, gas or coasting. It
 * also caps wheel spin, applies drag and sets engine pitch. JointMotor2D is a struct, so motor
 * changes are made on copies and written back to the joints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets
{
    public sealed class CarController : MonoBehaviour
    {
        private Car _car;
        private Rigidbody2D _body;
        private WheelJoint2D _frontWheel;
        private WheelJoint2D _rearWheel;
        private CarChassisBindings _carChassisBindings;

        public struct InitPack
        {
            public Rigidbody2D _body;
            public WheelJoint2D _frontWheelJoint;
            public WheelJoint2D _rearWheelJoint;
            public float _wheelRadius;
            public CarChassisBindings _carChassisBindings;
            public Weapon _weapon;
        }

        [SerializeField]
        private SmoothFollow camera;
        /// <summary>
        /// Braking torque per unit of wheel radius. It is multiplied by _wheelRadius when coasting,
        /// when out of fuel or nitro, and when a wheel reaches _maxSpeed under gas.
        /// </summary>
        public float _carStoppingTorque = 900f;
        public float _carStoppingTorqueAddTopSpeed = 20f;

        /// <summary>
        /// Reset from _nitroForceMax on every InitWith, so the nerf factor applied there never
        /// compounds across repeated initializations.
        /// </summary>
        public float _nitroForce = 400000f;
        public float _nitroForceMax = 400000f;
        public float _rotationForce = 300000f;

        public float _slowRotatingSpeed = 10f;

        /// <summary>
        /// Target wheel spin in degrees per second, derived in InitWith from car speed, wheel
        /// radius and car size.
        /// </summary>
        private float baseSpeed;

        private float _torque;

        public float _lowSpeedAddTorque = 2f;

        private float _gravityScale = 1f;
        private float _gravityScaleNitro = 0.6f;

        public float _maxFuel;
        public float _maxNitro;
        public float _maxAmmo;

        /// <summary>
        /// Divisor in CollisionSlowdown: a larger value shrinks the speed lost on impact.
        /// </summary>
        private float _plowModifier;

        private float _nitroAddSpeedPercent = 1.25f;

        /// <summary>
        /// Fraction of velocity removed per second of simulation. With a 0.02 s step, each step
        /// keeps 0.9986 of the velocity.
        /// </summary>
        private float _airResistance = 0.07f;
        private float _possibleTimeWithoutAction = 5f;
        private float _almostZero = 0.001f;

        public float _explosionMineAddSpeed = 2f;
        public float _explosionMineAddAngularSpeed = 50f;
        
        /// <summary>
        /// Current wheel-spin limit in degrees per second. The nitro, gas and coast branches
        /// rewrite it every step, and it is zeroed when the run ends.
        /// </summary>
        [SerializeField]
        private float _maxSpeed;

        private float _wheelRadius;
        /// <summary>
        /// _fuel and _nitro count down by the fixed step length while in use, so they are measured
        /// in seconds of gas and of nitro.
        /// </summary>
        public float _fuel;
        public float _nitro;

        public AudioClip _engineAudio;
        public AudioClip _engineAudioStop;
        public AudioClip _nitroAudio;
        public AudioSource _engineAudioSource;
        public AudioSource _engineAudioSourceStop;
        public AudioSource _nitroAudioSource;

        private bool _initialized;
        public Weapon _weapon;
        private bool _isDestroyed;
        private bool _actionAbsence;
        private float _timeWithoutAction;

        private FlipsCounter _flipsCounter;
        
        public bool HasWeapon { get { return _weapon != null; } }
        
        public bool Gas { get; set; }
        public bool Nitro { get; set; }
        public bool RotateRight { get; set; }
        public bool RotateLeft { get; set; }
        public bool Fire { get; set; }

        public Rigidbody2D Body { get { return _body; } }

        private void OnDrawGizmos()
		{
            if (!_body)
                return;

			Gizmos.color = Color.cyan;

			Gizmos.matrix = _body.transform.localToWorldMatrix;
			Gizmos.DrawLine(Vector3.zero, _body.velocity);
		}

        private void FixedUpdate()
        {
            if (!_initialized)
                return;

            JointMotor2D m1 = _frontWheel.motor;
            JointMotor2D m2 = _rearWheel.motor;

            // Wheel spin is negated so it can be compared with _maxSpeed, which the motors are
            // driven at as -_maxSpeed. The front value also feeds the out-of-fuel check.
            float wheelVelocity1 = -_frontWheel.connectedBody.angularVelocity;
            float wheelVelocity2 = -_rearWheel.connectedBody.angularVelocity;

            // The first check that is true ends the run; the map is rebuilt every physics step.
            var stopCheck = new Dictionary<LevelManager.CompletionReason, Func<bool>>
            {
                {LevelManager.CompletionReason.None, () => false},
                {LevelManager.CompletionReason.Destroyed, CheckDestroyed},
                {LevelManager.CompletionReason.PassedFinishLine, CheckPassedFinishLine},
                {LevelManager.CompletionReason.OutOfFuel, () => CheckOutOfFuel(wheelVelocity1)},
                {LevelManager.CompletionReason.FlippedOver, CheckFlippedOver},
                {LevelManager.CompletionReason.ActionAbsence, CheckActionAbsence}
            };
            
            // When a check holds, the wheels are locked with zero target speed and unlimited
            // torque, and the level is completed with that entry's reason. Sound, firing and
            // particles stop, and _initialized goes false so later steps return at once.
            foreach (var kvp in stopCheck)
            {
                if (kvp.Value())
                {
                    _initialized = false;
                    _body.gravityScale = _gravityScale;

                    m1.motorSpeed = 0;
                    m2.motorSpeed = 0;
                    _maxSpeed = 0;

                    m1.maxMotorTorque = float.PositiveInfinity;
                    m2.maxMotorTorque = float.PositiveInfinity;

                    var instance = ScreenManager.Instance as LevelManager;
                    instance.CompleteLevel(kvp.Key);

                    StopEngineSound();
                    StopNitroSound();

                    if (_weapon != null)
                        _weapon.Firing = false;

                    _carChassisBindings.EnableParticles(Customization.ID.Nitro, false);
                    _carChassisBindings.EnableParticles(Customization.ID.Fuel, false);

                    // Only these two reasons spawn the level's explosion under the car's parent
                    // and deactivate the car, which also stops further FixedUpdate calls.
                    if(kvp.Key == LevelManager.CompletionReason.Destroyed || kvp.Key == LevelManager.CompletionReason.FlippedOver)
                    {
                        Instantiate(instance._explosion, _body.transform.position, Quaternion.Euler(Vector3.zero), gameObject.transform.parent);
                        gameObject.SetActive(false);
                        
                        AudioManager.Instance.PlayDestroyCar();
                    }

                    break;
                }
            }
            
            // The motor copies changed above must be written back before returning, or the wheel
            // lock would not take effect.
            if (!_initialized)
            {
                _frontWheel.motor = m1;
                _rearWheel.motor = m2;
                return;
            }
            
            float accMobile = Input.acceleration.x;
            Player.PlayerSettings settings = PlayerManager.Instance.Player.Settings;

            // Tilting right applies negative torque. k becomes 5 when the body spins the other way
            // faster than _slowRotatingSpeed: at angularVelocity 20 with a 0.02 s step, the torque
            // is -300000 * 0.02 * 5 = -30000.
            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey("d") || RotateRight || (accMobile > settings.accelerometerSensitivity && settings.enableAccelerometer))
            {
                float k = _body.angularVelocity > _slowRotatingSpeed ? 5f : 1f;
                Rotate(-_rotationForce * Time.fixedDeltaTime * k);
            }

            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey("a") || RotateLeft || (accMobile < -settings.accelerometerSensitivity&& settings.enableAccelerometer))
            {
                float k = _body.angularVelocity < -_slowRotatingSpeed ? 5f : 1f;
                Rotate(_rotationForce * Time.fixedDeltaTime * k);
            }

            // Nitro has priority over gas: while it is held and _nitro remains, gas input is
            // ignored. The helper writes the motors itself, so the local copies are refreshed from
            // the joints afterwards.
            if ((Input.GetKey(KeyCode.LeftShift) || Nitro) && (_initialized && _nitro > 0f))
            {
                UpdateNitroPressed(m1, m2);
                m1 = _frontWheel.motor;
                m2 = _rearWheel.motor;
                _timeWithoutAction = 0;

                var instance = ScreenManager.Instance as LevelManager;
                instance.ActivatePointers(instance._messageShowNitro);
            }
            else
            {
                // Reached when nitro is released or empty, so the nitro sound, the lower gravity
                // and the nitro particles are all undone here.
                StopNitroSound();

                if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey("w") || Gas)
                {
                    if (_initialized)
                    {
                        UpdateGasPressed(m1, m2, wheelVelocity1, wheelVelocity2);
                        m1 = _frontWheel.motor;
                        m2 = _rearWheel.motor;
                        _timeWithoutAction = 0;

                        var instance = ScreenManager.Instance as LevelManager;
                        instance.ActivatePointers(instance._messageShowGas);
                    }
                }
                else
                {
                    // Coasting: a target speed of 0 with the stopping torque makes both motors act
                    // as brakes.
                    _maxSpeed = baseSpeed * 0.9f;
                    m1.motorSpeed = 0;
                    m1.maxMotorTorque = _carStoppingTorque * _wheelRadius;
                    m2.motorSpeed = 0;
                    m2.maxMotorTorque = _carStoppingTorque * _wheelRadius;
                    _carChassisBindings.EnableParticles(Customization.ID.Fuel, false);
                }

                _body.gravityScale = _gravityScale;
                _carChassisBindings.EnableParticles(Customization.ID.Nitro, false);
            }

            if (HasWeapon)
            {
                if (Fire || Input.GetKey(KeyCode.Space))
                {
                    _timeWithoutAction = 0;
                    _weapon.Firing = true;

                    var instance = ScreenManager.Instance as LevelManager;
                    instance.ActivatePointers(instance._messageShowGun);
                }
                else _weapon.Firing = false;
            }

            // The idle timer adds one step whenever horizontal speed is under _almostZero. Holding
            // gas, nitro or fire while stuck keeps it at one step length, because those resets
            // happen first.
            if ((Mathf.Abs(_body.velocity.x) < _almostZero))
            {
                _timeWithoutAction += Time.fixedDeltaTime;
            }
            else
            {
                _timeWithoutAction = 0;
            }

            // Once set, _actionAbsence ends the run on the next step through CheckActionAbsence.
            if(_timeWithoutAction >= _possibleTimeWithoutAction)
            {
                _actionAbsence = true;
            }
            {

                // Over-speed braking: torque rises with the excess spin. With _maxSpeed 1000,
                // wheel spin 1100 and radius 0.5, the front motor gains 100 * 20 * 0.25 = 500.
                // During nitro the base torque is 0, so this is the only motor torque.
                if (Mathf.Abs(wheelVelocity1) > Mathf.Abs(_maxSpeed))
                    m1.maxMotorTorque += (Mathf.Abs(wheelVelocity1) - Mathf.Abs(_maxSpeed)) * _carStoppingTorqueAddTopSpeed * _wheelRadius * _wheelRadius;

                if (Mathf.Abs(wheelVelocity2) > Mathf.Abs(_maxSpeed))
                    m2.maxMotorTorque += (Mathf.Abs(wheelVelocity2) - Mathf.Abs(_maxSpeed)) * _carStoppingTorqueAddTopSpeed * _wheelRadius * _wheelRadius;
            }
            _body.velocity *= (1f - _airResistance * Time.fixedDeltaTime);
            
            if (_engineAudioSource != null)
            {
                // Pitch runs from 1 at rest to 2.45 at or above the car's rated speed. It gets
                // 0.25 more while gas is held with fuel left, so it peaks at 2.7.
                _engineAudioSource.pitch = 1f + Mathf.Clamp01(_body.velocity.magnitude / _car._speed) * 1.45f;

                if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey("w") || Gas)
                {
                    if (_initialized && _fuel > 0f)
                    {
                        _engineAudioSource.pitch += 0.25f;
                    }
                }
            }
            
            // Writes the motor copies back; without this, the per-step torque and speed changes
            // would be lost.
            _frontWheel.motor = m1;
            _rearWheel.motor = m2;
        }

        private bool CheckFlippedOver()
        {
            return _carChassisBindings.IsFlipped;
        }

        private bool CheckOutOfFuel(float velocity)
        {
            // All three must hold: no fuel, no nitro, and negated front wheel spin at or below
            // zero. A car still rolling forward on empty tanks keeps going.
            return _fuel <= 0 && _nitro <= 0.0f && velocity <= 0;
        }

        private bool CheckDestroyed()
        {
            return _isDestroyed;
        }

        private bool CheckPassedFinishLine()
        {
            return _body.transform.position.x >= Singleton<LevelView>.Instance._winXCoordinate;
        }

        private bool CheckActionAbsence()
        {
            return _actionAbsence;
        }

        public Vector3 Position
        {
            get
            {
                if (_body != null) return _body.transform.position;
                return Vector3.zero;
            }
        }
        
        private void UpdateNitroPressed(JointMotor2D m1, JointMotor2D m2)
        {
            if (_initialized == false)
                return;
            
            _maxSpeed = baseSpeed * _nitroAddSpeedPercent;

            m1.motorSpeed = -_maxSpeed;
            m2.motorSpeed = -_maxSpeed;

            float addX = 0.01f;

            // addX shrinks as the car nears 1.25 times its rated speed. With _car._speed 10 and
            // horizontal velocity 5: (12.5 - 5) / 10 * 1.25 = 0.9375, plus 0.01, gives a square
            // root of about 0.973. At or above that speed it stays 0.01.
            if (_body.velocity.magnitude < _car._speed * _nitroAddSpeedPercent)
            {
                addX = Mathf.Sqrt(addX + (_car._speed * _nitroAddSpeedPercent - _body.velocity.x) / _car._speed * _nitroAddSpeedPercent);
            }

            Vector3 cur = _body.transform.rotation.eulerAngles;
            float angle = cur.z * Mathf.PI / 180;

            if (_nitro > 0f)
            {
                _body.gravityScale = _gravityScaleNitro;
                // The push follows the body's facing on x. Its y part can only lift, clamped to
                // 0..0.25. With the default 400000 force and a 0.02 s step, the scale is 8000.
                _body.AddForce(new Vector2(Mathf.Cos(angle) * addX, Mathf.Clamp(Mathf.Sin(angle), 0, 0.5f) / 2) * _nitroForce * Time.fixedDeltaTime, ForceMode2D.Force);
                _nitro -= Time.fixedDeltaTime;

                // Zero motor torque leaves the wheels free, so the thrust moves the car, and only
                // the over-speed rule in FixedUpdate can brake them.
                m1.maxMotorTorque = 0f;
                m2.maxMotorTorque = 0f;

                if (_nitroAudioSource == null)
                {
                    _nitroAudioSource = AudioManager.Instance.PlaySound(_nitroAudio, this.gameObject, false, true);
                }
                _carChassisBindings.EnableParticles(Customization.ID.Nitro, true);
            }
            else
            {
                // With no nitro left, this falls back to the coasting setup: normal gravity and
                // braking motors.
                _body.gravityScale = _gravityScale;
                m1.motorSpeed = 0f;
                m2.motorSpeed = 0f;
                _maxSpeed = baseSpeed * 0.9f;
                m1.maxMotorTorque = _carStoppingTorque * _wheelRadius;
                m2.maxMotorTorque = _carStoppingTorque * _wheelRadius;
                StopNitroSound();

                _carChassisBindings.EnableParticles(Customization.ID.Nitro, false);
            }

            _frontWheel.motor = m1;
            _rearWheel.motor = m2;
        }

        private void UpdateGasPressed(JointMotor2D m1, JointMotor2D m2, float wheelVelocity1, float wheelVelocity2)
        {
            if (_initialized == false)
                return;
            
            _maxSpeed = baseSpeed;
            m1.motorSpeed = -_maxSpeed;
            m2.motorSpeed = -_maxSpeed;

            if (_fuel > 0f)
            {
                _fuel -= Time.fixedDeltaTime;
                
                m1.maxMotorTorque = _torque * _car._frontAxlePower;
                m2.maxMotorTorque = _torque * _car._rearAxlePower;

                if (_engineAudioSource == null)
                {
                    _engineAudioSource = AudioManager.Instance.PlaySound(_engineAudio, gameObject, false, true);
                }
                _carChassisBindings.EnableParticles(Customization.ID.Fuel, true);
            }
            else 
            {
                m1.motorSpeed = 0f;
                m2.motorSpeed = 0f;
                _maxSpeed = baseSpeed * 0.9f;
                m1.maxMotorTorque = _carStoppingTorque * _wheelRadius;
                m2.maxMotorTorque = _carStoppingTorque * _wheelRadius;
                StopEngineSound();

                _carChassisBindings.EnableParticles(Customization.ID.Fuel, false);
            }

            // Low-speed boost, skipped if nitro input is held even with nitro empty. With
            // _maxSpeed 1000 and wheel spin 250, torque is multiplied by 1 + 2 * 0.75 = 2.5, and a
            // wheel spinning backwards gets more than 3. At or above the limit, the motor switches
            // to the stopping torque.
            if (_fuel > 0f && Nitro == false && !Input.GetKey(KeyCode.LeftShift))
            {
                if (wheelVelocity1 < Mathf.Abs(_maxSpeed))
                {
                    m1.maxMotorTorque *= (1f + _lowSpeedAddTorque * ((Mathf.Abs(_maxSpeed) - wheelVelocity1) / Mathf.Abs(_maxSpeed)));
                }
                else { m1.maxMotorTorque = _carStoppingTorque * _wheelRadius; }

                if (wheelVelocity2 < Mathf.Abs(_maxSpeed))
                {
                    m2.maxMotorTorque *= (1f + _lowSpeedAddTorque * ((Mathf.Abs(_maxSpeed) - wheelVelocity2) / Mathf.Abs(_maxSpeed)));
                }
                else { m2.maxMotorTorque = _carStoppingTorque * _wheelRadius; }
            }

            _frontWheel.motor = m1;
            _rearWheel.motor = m2;
        }

        public void Rotate(float amount)
        {
            _body.AddTorque(amount, ForceMode2D.Force);
        }

        public void HitObstacle(ObstacleCollisionSource roadObject)
        {
            // A game-over obstacle always marks the car destroyed. If it also has an explosion
            // radius, the car is first thrown up and back by (-1, 2) at the default speed factor,
            // spun in proportion to the obstacle's horizontal offset, and the obstacle is
            // destroyed.
            if (roadObject._collisionGameOver)
            {
                if (roadObject._explosionRadius > 0f)
                {
                    _body.velocity += new Vector2(-0.5f, 1f) * _explosionMineAddSpeed;
                    _body.angularVelocity = (roadObject.transform.position.x - _body.transform.position.x) * _explosionMineAddAngularSpeed;
                    roadObject.DestroyCollisionSource(Body.velocity);
                }

                _isDestroyed = true;
            } 

            // Speed carries the sign of horizontal motion, so a car moving backwards never exceeds
            // a positive terminal velocity.
            float signedSpeed = Body.velocity.magnitude * Mathf.Sign(Body.velocity.x);

            if (signedSpeed > roadObject._terminalVelocity)
            {
                roadObject.DestroyCollisionSource(Body.velocity);
                CollisionSlowdown(roadObject._velocityReduction);
            }
        }

        public void HitEnemy(Enemy enemy)
        {
            float slowSpeed = enemy._velocityReduction;

            // For Spit, the reduction is negated while the car moves left, which makes
            // CollisionSlowdown push along the current velocity instead of against it.
            if (enemy._enemyType == Enemy.EnemyType.Spit)
            {
                if (_body.velocity.x < 0)
                    slowSpeed = -slowSpeed;
            }

            // ZombieZinger ends the run without destroying the enemy or slowing the car.
            if (enemy._enemyType == Enemy.EnemyType.ZombieZinger)
            {
                _isDestroyed = true;
                return;
            }

            // Faster impacts pass a bigger modifier to the enemy's destruction: 7.5 gives 1.5, and
            // 4 or less gives 1. Being airborne per FlipsCounter always gives 2.
            float speedModifier = 1f;
            float velocity = _body.velocity.magnitude;
            if (velocity > 8f)
                speedModifier = 2f;
            else if (velocity > 7f)
                speedModifier = 1.5f;
            else if (velocity > 6f)
                speedModifier = 1.3f;
            else if (velocity > 4f)
                speedModifier = 1.2f;

            if (_flipsCounter.IsFlying)
                speedModifier = 2f;

            enemy.DestroyCollisionSource(Body.velocity, speedModifier, addToScore: true);

            CollisionSlowdown(slowSpeed);
        }

        public void CollisionSlowdown(float slowSpeed)
        {
            slowSpeed *= _car._carCollisionSlowdown;
            slowSpeed /= _plowModifier;

            float length = _body.velocity.magnitude;

            // After scaling by the car's slowdown factor and dividing by the plow modifier, a
            // reduction larger than the current speed stops the car outright. Otherwise the
            // impulse is mass times slowSpeed against the velocity, so speed drops by exactly
            // slowSpeed: speed 10 with slowSpeed 3, factor 1 and plow 1.5 ends at 8.
            if (length < slowSpeed)
            {
                _body.velocity = Vector2.zero;
            } 
            else
            {
                Vector2 force = -_body.velocity.normalized * slowSpeed * _body.mass;                   
                _body.AddForce(force, ForceMode2D.Impulse);                                                   
            }
        }

        /// <summary>
        /// Must run before FixedUpdate does anything. Each call adds another subscription to the
        /// chassis collision source and to the dependants it holds at that moment.
        /// </summary>
        public void InitWith(Car car, InitPack args, bool nerfCar)
        {
            _isDestroyed = false;
            _car = car;
            _frontWheel = args._frontWheelJoint;
            _rearWheel = args._rearWheelJoint;
            _body = args._body;
            _carChassisBindings = args._carChassisBindings;

            _wheelRadius = args._wheelRadius;
            _weapon = args._weapon;

            _carChassisBindings.CollisionSource.hitObstacle += HitObstacle;
            _carChassisBindings.CollisionSource.hitEnemy += HitEnemy;

            foreach(var collisionSource in _carChassisBindings.CollisionSource._dependants)
            {
                collisionSource.hitObstacle += HitObstacle;
                collisionSource.hitEnemy += HitEnemy;
            }
            

            _flipsCounter = GetComponent<FlipsCounter>();

            // Levels index into each customization's level list. A negative level, a missing
            // customization or a level beyond the list keeps the default set before it.
            var customizationLevels = PlayerManager.Instance.Player.Cars[car]._customizationLevels;
            int tyresLevel = customizationLevels[Customization.ID.Tyres];
            int plowLevel = customizationLevels[Customization.ID.Plow];
            int nitroLevel = customizationLevels[Customization.ID.Nitro];
            int fuelLevel = customizationLevels[Customization.ID.Fuel];
            int weaponLevel = customizationLevels[Customization.ID.Weapon];

            _torque = car._motorPower;
            float carSpeedBonus = 0f;

            // Tyres add their modifier to the car's speed, which raises baseSpeed below, while
            // torque stays at the car's motor power.
            if (tyresLevel >= 0)
            {
                var customization = ContentManager.Instance.FindCustomization(Customization.ID.Tyres);

                if (customization != null && customization._levels.Count() > tyresLevel)
                {
                    Customization.Level level = customization._levels[tyresLevel];
                    _torque = car._motorPower;
                    carSpeedBonus = level._modifier;
                }
            }

            _torque *= _wheelRadius;

            if (nerfCar) _torque *= 0.8f;

            _maxFuel = car._fuel;

            if (fuelLevel >= 0)
            {
                var customization = ContentManager.Instance.FindCustomization(Customization.ID.Fuel);

                if (customization != null && customization._levels.Count() > fuelLevel)
                {
                    Customization.Level level = customization._levels[fuelLevel];
                    _maxFuel = car._fuel * level._modifier;
                }
            }
            if (nerfCar) _maxFuel *= 0.7f;

            _maxNitro = 0f;

            if (nitroLevel >= 0)
            {
                var customization = ContentManager.Instance.FindCustomization(Customization.ID.Nitro);

                if(customization != null && customization._levels.Count() > nitroLevel)
                {
                    Customization.Level level = customization._levels[nitroLevel];
                    // Nitro seconds come straight from the level modifier and stay 0 without a
                    // nitro level, in which case the nitro branch in FixedUpdate never runs.
                    _maxNitro = level._modifier;
                }
            }

            _nitroForce = _nitroForceMax;
            if (nerfCar)
            {
                _nitroForce *= 0.9f;
                _maxNitro *= 0.75f;
            }

            _plowModifier = 1f;

            if (plowLevel >= 0)
            {
                var customization = ContentManager.Instance.FindCustomization(Customization.ID.Plow);

                if (customization != null && customization._levels.Count() > plowLevel)
                {
                    Customization.Level level = customization._levels[plowLevel];
                    _plowModifier = level._modifier;
                }
            }

            // A nerfed car's plow modifier is divided by 1.3, so CollisionSlowdown removes 1.3
            // times as much speed.
            if (nerfCar)
                _plowModifier /= 1.3f;

            _maxAmmo = 0f;

            if(weaponLevel >= 0)
            {
                var customization = ContentManager.Instance.FindCustomization(Customization.ID.Weapon);

                if (customization != null && customization._levels.Count() > weaponLevel)
                {
                    Customization.Level level = customization._levels[weaponLevel];
                    // Ammo is the rounded modifier and is loaded into the weapon, so a valid
                    // weapon level requires the weapon passed in to be non-null.
                    _maxAmmo = Mathf.RoundToInt(level._modifier);

                    _weapon._ammo = (int)_maxAmmo;
                }               
            }

            _engineAudio = ContentManager.Instance.LoadCarsAudio(car._engineAudioName);
            _engineAudioStop = ContentManager.Instance.LoadCarsAudio(car._engineAudioStopName);

            if (nitroLevel >= 0)
                _nitroAudio = ContentManager.Instance.LoadCarsAudio(car._nitroAudioName);
                
            _fuel = _maxFuel;
            _nitro = _maxNitro;

            // Converts linear speed into wheel spin in degrees per second: 360 degrees per wheel
            // circumference, further divided by car size. Speed 10, no bonus, radius 0.5 and size
            // 1 give 3600 / 3.14, about 1146.
            baseSpeed = (_car._speed + carSpeedBonus) * 360f / (_wheelRadius * Mathf.PI * 2 * _car._carSize);
            // Set last so FixedUpdate never runs on partly built state.
            _initialized = true;
        }

        public void AddFuel()
        {
            _fuel = _maxFuel;
            _nitro = _maxNitro;
        }

        public void StopEngineSound()
        {
            if (_engineAudioSource != null)
            {
                _engineAudioSource.Stop();
                _engineAudioSource = null;
            }
        }

        public void StopNitroSound()
        {
            if (_nitroAudioSource != null)
            {
                _nitroAudioSource.Stop();
                _nitroAudioSource = null;
            }
        }

        /// <summary>
        /// Only pausing has an effect. The sounds stop, and the next gas or nitro step restarts
        /// them, because their fields are cleared.
        /// </summary>
        public void Pause(bool pause)
        {
            if (pause)
            {
                StopEngineSound();
                StopNitroSound();
            }
        }
    }
}
