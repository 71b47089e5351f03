/*
 * Records the car's Rigidbody2D state once per physics step while not paused, for PhantomControl
 * to replay later. InitWith supplies the car and its controller. Pausing copies the recorded list
 * into the ReplayData, and Data can be read only while paused. Unpausing resumes appending to the
 * same list, so a later pause copies everything from the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets
{
    public sealed class ReplayGrabber : MonoBehaviour
    {
        private CarController _carController;
        [Serializable]
        public class ReplayData
        {
            /// <summary>
            /// Car id and progress are fixed at construction, and _data is filled when the grabber
            /// pauses.
            /// </summary>
            private int _carId;
            private CarsInventory.CarProgress _carProgress;
            public Rigidbody2DState[] _data;

            public ReplayData(Car car, CarsInventory.CarProgress progress)
            {
                _carId = car._id;
                _carProgress = progress;
            }

            public int CarID { get { return _carId; } }
            public CarsInventory.CarProgress CarProgress { get { return _carProgress; } }
        }

        private ReplayData _data;
        [Serializable]
        public struct Rigidbody2DState : IEquatable<Rigidbody2DState>
        {
            [Serializable]
            struct MyVector2
            {
                public float x;
                public float y;

                public MyVector2(float x, float y) { this.x = x; this.y = y; }

                public static implicit operator Vector2(MyVector2 v) { return new Vector2(v.x, v.y); }
                public static implicit operator MyVector2(Vector2 v) { return new MyVector2(v.x, v.y); }
            }

            private MyVector2 _velocity;

            private MyVector2 _position;

            public float _rotation;

            public float _angularVelocity;

            // stores the required Rigidbody2D states
            public Rigidbody2DState(Rigidbody2D rb)
            {
                // initialize the object
                _velocity = rb.velocity;
                _angularVelocity = rb.angularVelocity;
                _position = rb.position;
                _rotation = rb.rotation;
            }
            public Vector2 Velocity { get { return _velocity; } }
            public Vector2 Position { get { return _position; } }

            public bool Equals(Rigidbody2DState other)
            {
                // check if the passed object is not
                // equal to the object we've stored
                // use a small precision val of 0.01
                return ((this.Velocity - other.Velocity).sqrMagnitude < 0.01f
                   && (this.Position - other.Position).sqrMagnitude < 0.01f
                   && Mathf.Abs(this._angularVelocity - other._angularVelocity) < 0.01f
                   && Mathf.Abs(_rotation - other._rotation) < 0.01f);
            }
            public void ApplyTo(Rigidbody2D rb)
            {
                rb.velocity = _velocity;
                rb.angularVelocity = _angularVelocity;
                rb.position = _position;
                rb.rotation = _rotation;
            }
        }

        // derived from MonoBehavior to use required
        // methods to record rigidbody states frame by frame
        public bool Paused
        {
            get { return _paused; }
            set
            {
                // The assignment stores the value and then tests it. true copies the list into
                // _data._data, which needs InitWith to have set _data. false only resumes
                // recording.
                if (_paused = value)
                    _data._data = _replayData.ToArray();
            }
        }
        private bool _paused;
        private LevelManager _lm;

        public ReplayData Data
        {
            get
            {
                if (!Paused) throw new InvalidOperationException("Grabber must be paused to obtain data");
                Debug.LogFormat("RG: P={0}", _data._data.Length);
                return _data;
            }
        }


        List<Rigidbody2DState> _replayData = new List<Rigidbody2DState>();

        void FixedUpdate()
        {
            if (Paused) return;
            // Recording waits until InitWith has supplied a controller.
            if (_replayData == null || _carController==null) return;

            _replayData.Add(new Rigidbody2DState(_carController.Body));
        }

        public void InitWith(Car car, CarController controller)
        {
            _lm = Singleton<ScreenManager>.Instance as LevelManager;

            _data = new ReplayData(car, Singleton<PlayerManager>.Instance.Player.Cars[car]);
            _carController = controller;
        }
    }
}
