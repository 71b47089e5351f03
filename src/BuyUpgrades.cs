/*
 * Switches the garage purchase panel between three tabs for the selected car. A car that is not
 * available shows the unlock tab, an available but locked car shows the buy tab with its cost, and
 * an owned car shows the upgrade tab. It also holds the shared confirm window, labels, icons and
 * no-money window that each BuyUpgradesButton fills in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class BuyUpgrades : MonoBehaviour
    {
        public List<BuyUpgradesButton> _buyUpgradesButtons;

        public GameObject _buyUpgradesTab;
        public GameObject _buyCarTab;
        public GameObject _unlockCar;

        public Text _carCostLabel;
        public Text _levelForUnlock;

        public Button _confirmButton;
        public GameObject _confirmWindow;
        public Text _nameLabel;
        public Text _levelLabel;
        public Text _descriptionLabel;
        public Text _costLabel;
        public GameObject _noMoneyWindow;
        public List<GameObject> _upgradeIcon;
        

        public void ShowCarUpgrades(CarsInventory carUpgrades, Car carBase)
        {
            if (carUpgrades.IsCarAvailable(carBase))
            {
                if (carUpgrades.IsCarLocked(carBase))
                {
                    _buyUpgradesTab.SetActive(false);
                    _unlockCar.SetActive(false);
                    _buyCarTab.SetActive(true);
                    _carCostLabel.text = carBase._carCost.ToString();
                }
                else
                {
                    _buyUpgradesTab.SetActive(true);
                    _unlockCar.SetActive(false);
                    _buyCarTab.SetActive(false);
                }
            }
            else
            {
                _buyUpgradesTab.SetActive(false);
                _buyCarTab.SetActive(false);
                _unlockCar.SetActive(true);
            }

            // Every button is re-initialised for the new car on all three paths, even when the
            // upgrade tab is hidden.
            foreach(BuyUpgradesButton button in _buyUpgradesButtons)
            {
                button.Init(carUpgrades, carBase);
            }
        }
    }
}
