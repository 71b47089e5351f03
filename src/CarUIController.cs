/*
 * Sets up the on-screen driving controls for one car. It picks one of three button layouts from
 * the screen's aspect ratio and the player's accelerometer setting. It then connects each hold
 * button to the matching car input flag, so pressing sets the flag to true and releasing sets it
 * to false. Controls the car cannot use (nitro, weapon) are hidden.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets
{
    public sealed class CarUIController : MonoBehaviour
    {
        public SmoothFollow _camera;
        public PointerUpDownHandler _gas;
        public PointerUpDownHandler _nitro;
        public PointerUpDownHandler _fire;
        public PointerUpDownHandler _rotateLeft;
        public PointerUpDownHandler _rotateRight;

        public PointerUpDownHandler _nitro2;

        public PointerUpDownHandler _fire2;

        public PointerUpDownHandler _fire3;
        public PointerUpDownHandler _nitro3;
        public PointerUpDownHandler _rotateLeft2;
        public PointerUpDownHandler _rotateRight2;

        public CarSpeedDisplay _carSpeedDisplay;
        public GameObject _oneRow;
        public GameObject _twoRow;
        public GameObject _twoRowFull;

        public float _speedDisplayCoefficient = 10.0f;

        /// <summary>
        /// Each call adds new handlers without removing old ones, so calling it twice on the same
        /// buttons would forward every press to the car twice. The camera and speed display are
        /// initialised from the same car.
        /// </summary>
        public void InitWith(CarController c)
        {
            var player = Singleton<PlayerManager>.Instance.Player;
            var settings = player.Settings;

            // Wide screens use the single-row layout. For example, 1920x1080 gives 1.78, which
            // picks one row, while 1024x768 gives 1.33, which picks a two-row layout. The float
            // cast is needed so the integer division keeps its fraction.
            if ((float) Screen.width/Screen.height > 1.7f)
            {
                _oneRow.SetActive(true);
                _twoRow.SetActive(false);
                _twoRowFull.SetActive(false);
                // With the accelerometer on, tilting steers, so the rotate buttons are hidden
                // instead of being wired.
                if (!settings.enableAccelerometer)
                {
                    _rotateLeft.onStateChanged += s => c.RotateLeft = s;
                    _rotateRight.onStateChanged += s => c.RotateRight = s;
                }
                else
                {
                    _rotateLeft.gameObject.SetActive(false);
                    _rotateRight.gameObject.SetActive(false);
                }
            }
            else if (!settings.enableAccelerometer)
            {
                _oneRow.SetActive(false);
                _twoRow.SetActive(false);
                _twoRowFull.SetActive(true);
                _rotateLeft2.onStateChanged += s => c.RotateLeft = s;
                _rotateRight2.onStateChanged += s => c.RotateRight = s;
            }
            else
            {
                _oneRow.SetActive(false);
                _twoRow.SetActive(true);
                _twoRowFull.SetActive(false);
            }

            _camera.SetStartPosition(c.Body);
            _carSpeedDisplay.InitWith(c, _speedDisplayCoefficient);

            // Gas is wired in every layout. The nitro and fire buttons exist once per layout, so
            // all three copies are wired or all three are hidden together.
            _gas.onStateChanged += s => c.Gas = s;

            // A car with no nitro capacity gets no nitro buttons at all.
            if (c._maxNitro > 0)
            {
                _nitro.onStateChanged += s => c.Nitro = s;
                _nitro2.onStateChanged += s => c.Nitro = s;
                _nitro3.onStateChanged += s => c.Nitro = s;
            }
            else
            {
                _nitro.gameObject.SetActive(false);
                _nitro2.gameObject.SetActive(false);
                _nitro3.gameObject.SetActive(false);
            }

            if (c.HasWeapon)
            {
                _fire.onStateChanged += s => c.Fire = s;
                _fire2.onStateChanged += s => c.Fire = s;
                _fire3.onStateChanged += s => c.Fire = s;
            }
            else
            {
                _fire.gameObject.SetActive(false);
                _fire2.gameObject.SetActive(false);
                _fire3.gameObject.SetActive(false);
            }
        }
    }
}
