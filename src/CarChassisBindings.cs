/*
 * Maps customization IDs to mount transforms and particle systems on a car chassis prefab, and
 * tracks the chassis' contact state. 2D collision callbacks set ChassisTouchingGround and, from
 * the z rotation, latch IsFlipped. CarView reads the indexer, Contains and CollisionSource when
 * attaching customization visuals.
 */
using System;
using UnityEngine;
using System.Linq;

namespace Assets
{
    public sealed class CarChassisBindings : MonoBehaviour
    {
        [Serializable]
        public struct Binding
        {
            public Customization.ID _customization;
            public Transform _host;
        }

        [Serializable]
        public struct ParticleSystemBinding
        {
            public Customization.ID _customization;
            public bool _back;
            public ParticleSystem _pSystem;
        }

        public Binding[] _bindings;

        public ParticleSystemBinding[] _particleSystems;

        public CarCollisionSource _mainCollisionSource;

        public CarCollisionSource CollisionSource { get { return _mainCollisionSource; } }

        /// <summary>
        /// Once set, it stays true; only Awake clears it.
        /// </summary>
        public bool IsFlipped { get; private set; }

        public bool ChassisTouchingGround { get; private set; }
        

        private void Awake()
        {
            IsFlipped = false;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            CheckFlipped();
            ChassisTouchingGround = true;
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            CheckFlipped();
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            ChassisTouchingGround = false;
        }

        private void CheckFlipped()
        {
            var angleRad = gameObject.transform.rotation.eulerAngles.z * Mathf.PI / 180;
            // A cosine below -0.5 means the z rotation lies between 120° and 240°, i.e. the
            // chassis is more than a third of a turn from upright.
            if (Mathf.Cos(angleRad) < -.5f)
            {
                IsFlipped = true;
            }
        }

        /// <summary>
        /// First throws when no binding has the ID, so callers check Contains beforehand; with
        /// duplicate IDs the earliest entry wins.
        /// </summary>
        public Transform this[Customization.ID index]
        {
            get {  return this._bindings.First(s => s._customization == index)._host; }
        }

        public bool Contains(Customization.ID id)
        {
            return _bindings.Any(s => s._customization == id);
        }

        /// <summary>
        /// Toggles emission on every particle system bound to the ID; the _back flag is not
        /// consulted here.
        /// </summary>
        public void EnableParticles(Customization.ID id, bool enable)
        {
            foreach (var s in this._particleSystems)
            {
                if (s._customization == id)
                {
                    var emissionModule = s._pSystem.emission;
                    emissionModule.enabled = enable;
                }
            }
        }
    }
}
