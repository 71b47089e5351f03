/*
 * Tells the FlipsCounter above this wheel, through 2D physics contacts, when the wheel touches or
 * leaves the ground. On contact it clears the flying flag for the wheel its parent is named after
 * (FrontWheel or RearWheel) and disables the counter. On leaving contact it re-enables the counter
 * and sets that flag again. Wheels under a PhantomControl do none of this.
 */
using Pool;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets
{
    public class WheelCollisionCheck : MonoBehaviour
    {
        FlipsCounter _flipsCounter;
        bool _isPhantom;

        void Awake()
        {
            if (transform.GetComponentInParent<PhantomControl>() != null)
            {
                _isPhantom = true;
                // Returning here leaves _flipsCounter null, so both collision handlers exit at
                // once for phantom wheels.
                return;
            }

            _flipsCounter = transform.GetComponentInParent<FlipsCounter>();
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (_flipsCounter == null) return;

            if (!_isPhantom)
            {
                if (transform.parent.name == "FrontWheel")
                {
                    _flipsCounter.FrontWheelsFlying = false;
                }
                else if (transform.parent.name == "RearWheel")
                {
                    _flipsCounter.RearWheelsFlying = false;
                }

                _flipsCounter.enabled = false;
            }
        }

        void OnCollisionExit2D(Collision2D collision)
        {
            if (_flipsCounter == null) return;

            if (!_isPhantom)
            {
                _flipsCounter.enabled = true;

                if (transform.parent.name == "FrontWheel")
                {
                    _flipsCounter.FrontWheelsFlying = true;
                }
                else if (transform.parent.name == "RearWheel")
                {
                    _flipsCounter.RearWheelsFlying = true;
                }
            }
        }
    }
}
