/*
 * Shows the car's live speed, a speedometer needle, a timer for reaching _speed, fuel, nitro and
 * ammo gauges, and progress toward the finish. InitWith must run first; it stores the controller,
 * the speed-to-display coefficient and the finish x coordinate. FixedUpdate then reads the
 * controller's public fields each physics step.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Assets
{
    public class CarSpeedDisplay : MonoBehaviour
    {
        public Text _speedDisplay;
        private float _speedDisplayCoefficient;

        public Text _timeToSpeed;
        public int _speed;
        private float _time;
        
        public Slider _fuelDisplay;

        public Image _nitroDisplay;

        public Image _ammoDisplay;

        public Slider _progressDisplay;

        private bool _initialized;
        private CarController _carController;

        private float _winXCoordinate;

        public RectTransform _speedPointer;
        public Text _ammo;

        public void InitWith(CarController c, float speedDisplayCoefficient)
        {
            _carController = c;
            _initialized = true;
            _speedDisplayCoefficient = speedDisplayCoefficient;
            _winXCoordinate = (ScreenManager.Instance as LevelManager).Args._value2._winXCoordinate;
        }

        void FixedUpdate()
        {
            if (_initialized == false)
                return;

            // The displayed speed takes the sign of horizontal motion and is truncated: 5.6 with a
            // coefficient of 3.6 gives 20, and moving left shows a negative number.
            int speed =  (int)(_carController.Body.velocity.magnitude * _speedDisplayCoefficient * Mathf.Sign(_carController.Body.velocity.x));
            _speedDisplay.text = speed.ToString();
            // The needle turns one degree clockwise per display unit, between 0 and 180.
            speed = Mathf.Clamp(speed, 0, 180);
            _speedPointer.rotation = Quaternion.Euler(0,0, -speed); // yeah seems stupid, but it works
            
            // The timer restarts whenever the car stops or reverses, and freezes once the clamped
            // speed reaches _speed.
            if (speed <= 0) _time = 0; 
            else if (speed > 0 && speed < _speed)
            {
                _time += Time.fixedDeltaTime;
                _timeToSpeed.text = _time.ToString("#.00"); //round to seconds with two decimals
            }

            // Each gauge shows 0 when its maximum is 0, which avoids a division by zero.
            if (_carController._maxFuel > 0)
            {
                _fuelDisplay.value = (_carController._fuel / _carController._maxFuel);
            }
            else
            {
                _fuelDisplay.value = 0;
            }

            if(_carController._maxNitro > 0)
            {
                _nitroDisplay.fillAmount = Mathf.Clamp01(_carController._nitro / _carController._maxNitro);
            }
            else
            {
                _nitroDisplay.fillAmount = 0;
            }

            if(_carController._weapon != null && _carController._maxAmmo > 0)
            {
                _ammoDisplay.fillAmount = Mathf.Clamp01(_carController._weapon._ammo / _carController._maxAmmo);
            } 
            else
            {
                _ammoDisplay.fillAmount = 0;
            }

            if(_carController._weapon != null)
            {
                _ammo.text = _carController._weapon._ammo.ToString();

            } 
            else
            {
                _ammo.text = string.Empty;
            }

            // Progress stops updating once it reaches 1.
            if(_progressDisplay.value < 1)
            {
                _progressDisplay.value = _carController.Body.position.x / _winXCoordinate;
            }
        }

    }
}
