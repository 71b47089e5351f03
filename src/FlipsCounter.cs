/*
 * Counts full rotations while the car is airborne. When both wheel pairs are flagged as flying,
 * the body's z angle is sorted into zones: the 60–180 range records state 2, and the 180–280 range
 * records state 3, each at most once. Returning to the upright zone closes the sequence. It counts
 * a flip, updating statistics and the Flip achievement, when both states were recorded and the
 * last zone visited differs from the first recorded.
 */
using System.Linq;
using UnityEngine;

namespace Assets
{
    public class FlipsCounter : MonoBehaviour
    {
        private float _flips;
        private int[] _states = new int[2];
        public bool IsFlying { get; private set; }
        public bool FrontWheelsFlying { get; set; }
        public bool RearWheelsFlying { get; set; }
        private int _lastState;

        private float _currAngle;
        private int _stateCount;
        private Transform _carBodyTransform;

        void Start ()
        {
            // The body is the object holding the wheel joints, found as the first WheelJoint2D
            // among the children.
            _carBodyTransform = GetComponentInChildren<WheelJoint2D>().transform;
        }

        private void Update()
        {
            if (RearWheelsFlying && FrontWheelsFlying)
            {
                IsFlying = true;
                _currAngle = _carBodyTransform.eulerAngles.z;
                

                if ((_currAngle > 0 && _currAngle < 60) || _currAngle > 280)
                {
                    if (_stateCount != 0)
                    {
                        if (_stateCount == 2)
                        {
                            // Example: 30°→90°→200°→330° records [2, 3] with last state 3, so a
                            // flip counts; 30°→90°→200°→100°→30° ends with last state 2 equal to
                            // the first, so the swing back is not counted.
                            if (_states[0] != _lastState)
                            {
                                _flips++;
                                (ScreenManager.Instance as LevelManager).Statistics.Flips++;
                                PlayerManager.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.Flip, 1);
                            }
                            // The sequence resets after any return to upright, counted or not.
                            _states = new int[2];
                            _stateCount = 0;
                        }
                        else
                        {
                            _states = new int[2];
                            _stateCount = 0;
                        }
                    }
                }

                if (_currAngle > 60 && _currAngle < 180)
                {
                    _lastState = 2;
                    if (_states[0] != 2 && _states[1] != 2)
                    {
                        _states[_stateCount] = 2;
                        _stateCount++;
                    }
                }
                if (_currAngle > 180 && _currAngle < 280)
                {
                    _lastState = 3;
                    if (_states[0] != 3 && _states[1] != 3)
                    {
                        if (_stateCount == _states.Count())
                        {
                            Debug.Log(_stateCount + " " + _states.Count());
                        }
                        _states[_stateCount] = 3;
                        _stateCount++;
                    }
                }
            }
            else
            {
                // Landing only clears IsFlying; the recorded states survive until the next upright
                // reading or OnDisable.
                IsFlying = false;
            }
        }

        private void OnDisable()
        {
            _states = new int[2];
            _stateCount = 0;
        }
    }
}
