/*
 * Drives one upgrade row for a single customization ID. Init stores the car and inventory and
 * draws the segmented progress bar. BuyUpgrade works in two steps through the shared confirm
 * window on BuyUpgrades: the first call fills and opens it, and the second call, made while it is
 * open, checks money and purchases. Level data comes from ContentManager, and levels already
 * bought come from the inventory's per-car customization levels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class BuyUpgradesButton : MonoBehaviour
    {
        public Customization.ID _customizationID;

        private CarsInventory _carUpgrades;
        private Car _car;

        public Image _upgradeProgressBarSegment;
        public Image _upgradeProgressBarBck;
        public Color _segmentActiveColor;
        public Color _segmentNotActiveColor;
        public Text _costText;
        public Text _maxText;

        public GarageManager _garageManager;
        
        /// <summary>
        /// Segment clones are cached here and reused by later ShowUpgradeLevel calls, so repeated
        /// refreshes do not duplicate them.
        /// </summary>
        private List<Image> _upgradeProgressBarSegments = new List<Image>();
        public BuyUpgrades _buyUpgrades;
        public Button _buyButton;

        /// <summary>
        /// Init must run before BuyUpgrade or ShowUpgradeLevel, which read _carUpgrades and _car;
        /// the template segment is hidden so only its clones appear.
        /// </summary>
        public void Init(CarsInventory carUpgrades, Car carBase)
        {
            _carUpgrades = carUpgrades;
            _car = carBase;
            _upgradeProgressBarSegment.gameObject.SetActive(false);
            ShowUpgradeLevel();
        }

        public void BuyUpgrade()
        {
            if (!_buyUpgrades._confirmWindow.activeSelf)
            {
                // The confirm button takes over this button's click event, so pressing confirm
                // calls BuyUpgrade again; the window is then open, so the second branch runs.
                _buyUpgrades._confirmButton.onClick = _buyButton.onClick;
                Customization data = ContentManager.Instance.FindCustomization(_customizationID);

                int levelsAmount = data != null ? data._levels.Length : 0;
                int level = _carUpgrades[_car]._customizationLevels[_customizationID];
                // The stored level is the one already bought, so the next purchasable level index
                // is level + 1; a stored level of -1 points at index 0.
                int i = level + 1;

                _buyUpgrades._nameLabel.text = LocalizationManager.Instance.GetText(data._id.ToString());
                _buyUpgrades._descriptionLabel.text = LocalizationManager.Instance.GetText(data._id.ToString() + "_description");
                float cost = 0;

                // When no next level exists the confirm button is hidden, leaving the window as
                // information only.
                if (i >= levelsAmount)
                {
                    _buyUpgrades._confirmButton.gameObject.SetActive(false);
                }
                else
                {
                    // Cost is the level's base cost times the car modifier, shown truncated: 200 *
                    // 1.5 = 300, while 199 * 1.5 = 298.5 shows "298".
                    cost = data._levels[i]._baseCost * _car._customizationCostModifier;
                    _buyUpgrades._costLabel.text = ((int)cost).ToString();
                    _buyUpgrades._confirmButton.gameObject.SetActive(true);
                }
                // Icon slots 0 to 4 correspond in order to Fuel, Tyres, Weapon, Nitro and Plow;
                // exactly the slot matching this row stays visible.
                _buyUpgrades._upgradeIcon[0].SetActive(data._id == Customization.ID.Fuel);
                _buyUpgrades._upgradeIcon[1].SetActive(data._id == Customization.ID.Tyres);
                _buyUpgrades._upgradeIcon[2].SetActive(data._id == Customization.ID.Weapon);
                _buyUpgrades._upgradeIcon[3].SetActive(data._id == Customization.ID.Nitro);
                _buyUpgrades._upgradeIcon[4].SetActive(data._id == Customization.ID.Plow);
                _buyUpgrades._levelLabel.text = LocalizationManager.Instance.GetText("upgrade_lvl") + " " + (level + 1);


                _buyUpgrades._confirmWindow.SetActive(true);
            }
            else
            {
                Customization data = ContentManager.Instance.FindCustomization(_customizationID);
                int level = _carUpgrades[_car]._customizationLevels[_customizationID];
                int i = level + 1;
                float cost = data._levels[i]._baseCost * _car._customizationCostModifier;
                
                // If money is short, the no-money window opens and the confirm window stays open.
                if (cost > PlayerManager.Instance.Player.Currency.Money)
                {
                    _buyUpgrades._noMoneyWindow.SetActive(true);
                }
                else
                {
                    // The car visuals and the bar refresh only after a successful purchase, yet
                    // the confirm window closes either way.
                    if (_carUpgrades.PurchaseCustomization(_car, _customizationID))
                    {
                        _garageManager.UpdateCar();
                        ShowUpgradeLevel();
                    }
                    _buyUpgrades._confirmWindow.SetActive(false);
                }
            }            
        }

        /// <summary>
        /// The whole row is hidden when the customization is missing or has no levels.
        /// </summary>
        public void ShowUpgradeLevel()
        {
            Customization data = ContentManager.Instance.FindCustomization(_customizationID);
            int levelsAmount = data != null ? data._levels.Length : 0;
            if (levelsAmount > 0)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }
            int level = _carUpgrades[_car]._customizationLevels[_customizationID];
            int i = level + 1;
            if (i >= levelsAmount)
            {
                _maxText.gameObject.SetActive(true);
                _costText.gameObject.SetActive(false);
            }
            else
            {
                float cost = data._levels[i]._baseCost * _car._customizationCostModifier;
                _costText.text = ((int)cost).ToString();
                _maxText.gameObject.SetActive(false);
                _costText.gameObject.SetActive(true);
            }
            
            for (int j = 0; j < levelsAmount; j++)
            {
                Image progressSegment;
                if(_upgradeProgressBarSegments.Count <= j)
                {
                    progressSegment = Instantiate(_upgradeProgressBarSegment);
                    progressSegment.rectTransform.SetParent(_upgradeProgressBarBck.rectTransform);
                    _upgradeProgressBarSegments.Add(progressSegment);
                }
                else
                {
                    progressSegment = _upgradeProgressBarSegments[j];
                }

                progressSegment.gameObject.SetActive(true);
                float parentWidth = _upgradeProgressBarBck.rectTransform.rect.width - 6;
                // Segments are spread evenly and centred on the background. With a background 106
                // wide (usable 100) and 4 levels, j = 0 lands at -37.5 and j = 3 at 37.5, each 23
                // wide.
                progressSegment.rectTransform.localPosition = new Vector3(parentWidth * ((float)j / levelsAmount) - parentWidth * (levelsAmount - 1) / (levelsAmount * 2), 0, 0);
                progressSegment.rectTransform.sizeDelta = new Vector2(parentWidth / levelsAmount - 2, _upgradeProgressBarBck.rectTransform.rect.height-8);
                progressSegment.rectTransform.localScale = Vector3.one;
                // GetComponentsInChildren includes the segment itself, which is skipped; its
                // children are shown only for levels up to the bought one, so a level of -1 shows
                // all segments empty.
                Transform[] childrens = progressSegment.transform.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in childrens)
                {
                    if (progressSegment.transform != t)
                    {
                        t.gameObject.SetActive(j <= level);
                    }
                }
            }
            
        }
    }
}
