/*
 * Makes one button cycle a player setting (sound, music, accelerometer, or accelerometer
 * sensitivity) through a list of preset states. Next/Prev pick the neighbouring state with
 * wrap-around. ChangeSetting writes that state's value into the player settings. ChangeButtonState
 * then reads the settings back, shows the matching state's object and re-syncs the current index.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets
{
    public class SettingsChangeButton : MonoBehaviour
    {
        public enum Setting
        {
            Sound = 1,
            Music = 2,
            Accelerometer = 3,
            AccelerometerSensitivity = 4
        }

        /// <summary>
        /// One selectable state. _value is used by the on/off settings and
        /// _accelerometerSensitivity only by the sensitivity setting.
        /// </summary>
        [Serializable]
        public class ButtonState
        {
            public GameObject _activeObject;
            public bool _value;
            public float _accelerometerSensitivity;
        }

        public Setting _setting;
        public ButtonState[] _buttonStates;

        private int _currentStateId;

        /// <summary>
        /// Syncs the index and visuals with the stored setting when the button appears.
        /// </summary>
        void Start()
        {
            ChangeButtonState();
        }

        /// <summary>
        /// Wraps around. For example, with 3 states, index 2 goes to 0. At least one state must
        /// exist, or the array access fails.
        /// </summary>
        public void Next()
        {
            if (_buttonStates.Length > (_currentStateId + 1))
            {
                _currentStateId++;
            }
            else
            {
                _currentStateId = 0;
            }
            ChangeSetting(_buttonStates[_currentStateId]);
        }

        /// <summary>
        /// Wraps backwards. From index 0 it goes to the last state.
        /// </summary>
        public void Prev()
        {
            if ((_currentStateId - 1) >= 0)
            {
                _currentStateId--;
            }
            else
            {
                _currentStateId = _buttonStates.Length - 1;
            }
            ChangeSetting(_buttonStates[_currentStateId]);
        }

        /// <summary>
        /// For the configured setting, activates every state whose value matches the stored one and
        /// hides the rest. The index is set to the last matching state. If nothing matches, the
        /// index keeps its previous value.
        /// </summary>
        public void ChangeButtonState()
        {
            var settings = Singleton<PlayerManager>.Instance.Player.Settings;

            if (_setting == Setting.Sound)
            {
                for (var i = 0; i < _buttonStates.Length; i++)
                {
                    if (settings.Sound == _buttonStates[i]._value)
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(true);
                        }
                        _currentStateId = i;
                    }
                    else
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(false);
                        }
                    }
                }
            }
            if (_setting == Setting.Music)
            {
                for (var i = 0; i < _buttonStates.Length; i++)
                {
                    if (settings.Music == _buttonStates[i]._value)
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(true);
                        }
                        _currentStateId = i;
                    }
                    else
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(false);
                        }
                    }
                }
            }
            if (_setting == Setting.Accelerometer)
            {
                for (var i = 0; i < _buttonStates.Length; i++)
                {
                    if (settings.enableAccelerometer == _buttonStates[i]._value)
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(true);
                        }
                        _currentStateId = i;
                    }
                    else
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(false);
                        }
                    }
                }
            }
            if (_setting == Setting.AccelerometerSensitivity)
            {
                for (var i = 0; i < _buttonStates.Length; i++)
                {
                    // Floats are compared with Approximately, so a stored value that differs only
                    // by rounding still matches its preset.
                    if (Mathf.Approximately(settings.accelerometerSensitivity,
                        _buttonStates[i]._accelerometerSensitivity))
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(true);
                        }
                        _currentStateId = i;
                    }
                    else
                    {
                        if (_buttonStates[i]._activeObject != null)
                        {
                            _buttonStates[i]._activeObject.SetActive(false);
                        }
                    }
                }
            }
        }

        public void ChangeSetting(ButtonState buttonState)
        {
            var player = Singleton<PlayerManager>.Instance.Player;
            switch (_setting)
            {

                case Setting.Sound:
                    player.Settings.Sound = buttonState._value;
                    break;
                case Setting.Music:
                    player.Settings.Music = buttonState._value;
                    break;
                case Setting.Accelerometer:
                    player.Settings.enableAccelerometer = buttonState._value;
                    break;
                case Setting.AccelerometerSensitivity:
                    player.Settings.accelerometerSensitivity = buttonState._accelerometerSensitivity;
                    break;
                default:
                    Assert.IsTrue(false);
                    break;
            }

            // Re-syncs from the stored settings, so the visible state always matches what was
            // written.
            ChangeButtonState();
        }

    }
}
