/*
 * Shows a currency inventory's money and energy on UI every frame, but only after Init has
 * supplied the inventory. Energy is floored and shown out of a fixed maximum of 7, both as text
 * and on a slider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class CurrencyView : MonoBehaviour
    {
        private CurrencyInventory _currencyInventory;

        public Text _currencyValue;
        public Text _currencyEnergy;

        public Slider _energySlider;

        int _oldValue = -1;

        public void Init(CurrencyInventory currencyInventory)
        {
            _currencyInventory = currencyInventory;
        }

        void Update()
        {
            if (_currencyInventory != null)
            {
                _currencyEnergy.text = Mathf.Floor(_currencyInventory.Energy).ToString() + "/7";
                // The slider gets the floored energy as a fraction of 7, so energy 3.6 gives 3/7,
                // about 0.43.
                _energySlider.value = Mathf.Floor(_currencyInventory.Energy) / 7.0f;
                if (_oldValue != _currencyInventory.Money)
                {
                    _currencyValue.text = _currencyInventory.Money.ToString();
                }
            }
        }
    }
}
