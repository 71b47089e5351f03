/*
 * Drives the garage screen: Start reads the GarageManager.InvocationParameters passed in through
 * InvokationArgs, resets the panels to the main view and selects the car whose _id was requested.
 * _selectedCarArrayId is the shared cursor into ContentManager.Cars. SelectNextCar and
 * SelectPreviousCar move it with wrap-around, while UpdateCar, BuyCar and PlayClicked read it.
 * Every selection goes through SelectCar(Car), which rebuilds the shown CarView and refreshes the
 * upgrade panel, the play button and the unlock text. Play, tutorial and skip actions leave the
 * screen by asking GameManager to load the level or garage screen with new invocation parameters.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public sealed class GarageManager : ScreenManager
    {
        /// <summary>
        /// Replaced on every selection: SelectCar destroys the old view's GameObject and builds a
        /// new one under this transform.
        /// </summary>
        public CarView _carView;
        public BuyUpgrades _buyUpgrades;

        public CurrencyView _currencyView;

        /// <summary>
        /// Index into ContentManager.Cars, not a car _id. Every navigation, purchase and play
        /// action reads the car at this index.
        /// </summary>
        private int _selectedCarArrayId;
        
        public GameObject _playButton;
        public GameObject _playButtonLoad;
        public GameObject _energyWarning;
        public Text _energyWarningText;


        public GameObject _shop;
        public GameObject _disableWhenShopActive;

        public GameObject _tutorialGarageInterface;
        public GameObject _normalGarageInterface;

        // Кнопки магазина
        public GameObject _shopSubscriptionBuyButton;
        public GameObject _shopSubscription2BuyButton;

        public GameObject _restorePurchasesButton;

        public AudioClip _musicClip;

        // Счётчик проб смены машинки
        private int _tryChangeCarCount;
        /// <summary>
        /// Cap on how many hidden cars SelectNextCar or SelectPreviousCar may skip in one move.
        /// SelectCar resets the count to zero.
        /// </summary>
        private int _tryChangeCarCountMax = 100;

        public AchievementsWindow _achievements;

        //ссылка на окно с настройками
        public GameObject _settings;
        public GameObject _garageHelp;
        public GameObject _noMoneyWindow;

        /// <summary>
        /// Localized prefix cached in Start and joined with the unlock level's _id in SelectCar.
        /// </summary>
        private string _textLockedCar;

        private void Start()
        {

            // If InvokationArgs is not a GarageManager.InvocationParameters, the cast gives null
            // and reading _selectedCarId below throws.
            InvocationParameters param = this.InvokationArgs as InvocationParameters;

            _textLockedCar = LocalizationManager.Instance.GetText("locked_car");
            // OpenMain runs first, so only the main panel is showing when the first car is built.
            OpenMain();
            SelectCar(param._selectedCarId);

            // инициализируем счётчики денег и энергии
            _currencyView.Init(Singleton<PlayerManager>.Instance.Player.Currency);

            Singleton<AudioManager>.Instance.ChangeMainMusic(_musicClip, false);

            Singleton<AdManager>.Instance.ShowSkippableVideo();
        }


        /// <summary>
        /// Linear search by _id that does not stop at the first match, so with duplicate ids the
        /// last one wins. When no car matches, car stays null and _selectedCarArrayId keeps its old
        /// value. SelectCar(Car) then only resets the skip counter and returns.
        /// </summary>
        private void SelectCar(int id)
        {
            Car[] cars = Singleton<ContentManager>.Instance.Cars;
            Car car = null;
            for (int i = 0; i < cars.Count(); ++i)
            {
                if (cars[i]._id == id)
                {
                    car = cars[i];
                    _selectedCarArrayId = i;
                }
            }
            SelectCar(car);
        }


        /// <summary>
        /// Single path for showing a car: it picks the tutorial or normal interface, checks the
        /// all-upgrades achievement, rebuilds the CarView and sets the play button and unlock text.
        /// UpdateCar, SelectNextCar and SelectPreviousCar all end here.
        /// </summary>
        private void SelectCar(Car car)
        {
            // пока мы выбираем машину, мы сбрасываем счётчик попыток смены машинки
            _tryChangeCarCount = 0;
            // The counter is reset before this null check, so a missing car still ends the current
            // skip run.
            if (car == null)
            {
                return;
            }

            // Cars flagged _hideInGarage get the tutorial interface. The garage help panel only
            // opens for visible cars, and only while ShowGarageHelp is false; HelpClose sets it to
            // true.
            if (car._hideInGarage)
            {
                _tutorialGarageInterface.SetActive(true);
                _normalGarageInterface.SetActive(false);
            }
            else
            {
                _tutorialGarageInterface.SetActive(false);
                _normalGarageInterface.SetActive(true);

                if (Singleton<PlayerManager>.Instance.Player.Statistics.ShowGarageHelp == false)
                {
                    _garageHelp.SetActive(true);
                }
            }

            Player player = Singleton<PlayerManager>.Instance.Player;

            // check if a car has any upgrades not at the maximum level
            bool allAdded = true;
            // Scans every CarProgress in the inventory across all Customization.ID values, and any
            // level below the last index (_levels.Length - 1) clears the flag. For example, a
            // customization with 4 levels has last index 3, so a stored level of 2 clears it.
            // Because this runs on each selection, AllCars is incremented again every time a car
            // is shown while the flag stays true.
            foreach (CarsInventory.CarProgress c in player.Cars)
            {
                foreach (Customization.ID i in System.Enum.GetValues(typeof(Customization.ID)))
                {
                    if (c._customizationLevels[i] < Singleton<ContentManager>.Instance.FindCustomization(i)._levels.Length - 1)
                    {
                        allAdded = false;
                    }
                }
            }
            if (allAdded)
            {
                Singleton<PlayerManager>.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.AllCars, 1);
            }

            CarsInventory inv = Singleton<PlayerManager>.Instance.Player.Cars;
            _buyUpgrades.ShowCarUpgrades(inv, car);


            // DestroyImmediate removes the previous view at once, before the new "Car" object is
            // created in the same frame.
            if (_carView != null)
                DestroyImmediate(_carView.gameObject);

            GameObject o = new GameObject("Car");
            o.transform.SetParent(transform, false);
            o.transform.localPosition = Vector3.zero;
            _carView = o.AddComponent<CarView>();
            _carView.InitWith(car, false);

            // disable play button when current car is locked
            _playButton.GetComponent<Button>().interactable = inv.IsCarAvailable(car) && !inv.IsCarLocked(car);

            // show required level to unlock
            if (car.UnlockLevel != null)
                _buyUpgrades._levelForUnlock.text = _textLockedCar + car.UnlockLevel._id;
            else
                _buyUpgrades._levelForUnlock.text = LocalizationManager.Instance.GetText("no_level");
        }

        // закрыть хелп
        public void HelpClose()
        {
            // Stored in player statistics, so SelectCar stops opening the help panel for visible
            // cars.
            Singleton<PlayerManager>.Instance.Player.Statistics.ShowGarageHelp = true;
            _garageHelp.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the view for the car at the current index, which picks up state changed since
        /// it was last shown.
        /// </summary>
        public void UpdateCar()
        {
            Car[] cars = Singleton<ContentManager>.Instance.Cars;
            SelectCar(cars[_selectedCarArrayId]);
        }

        /// <summary>
        /// Any false result from PurchaseCar opens _noMoneyWindow. On success the same car is
        /// reselected, so the play button and upgrade panel reflect the purchase.
        /// </summary>
        public void BuyCar()
        {
            Car[] cars = Singleton<ContentManager>.Instance.Cars;
            CarsInventory inv = Singleton<PlayerManager>.Instance.Player.Cars;
            if (inv.PurchaseCar(cars[_selectedCarArrayId]))
            {
                UpdateCar();
            }
            else
            {
                _noMoneyWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Opens the level at position 1 of ContentManager.Levels for the player and makes its car
        /// available. It then reloads the garage with that car and level, with the phantom off.
        /// </summary>
        public void SkipTutorial()
        {
            //останавливаем текущее задание
            Singleton<PlayerManager>.Instance.Player.Statistics.LastMap = 0;
            //прямым ходом мы в первый уровень
            Level l = Singleton<ContentManager>.Instance.Levels[1];
            // Player.Levels is indexed by the level's _id, while ContentManager.Levels above is
            // indexed by position.
            Singleton<PlayerManager>.Instance.Player.Levels[l._id]._open = true;
            Singleton<PlayerManager>.Instance.Player.Cars.SetCarAvailability(l._carID, true);

            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Garage, new GarageManager.InvocationParameters(l._carID, l, false), true);
        }

        /// <summary>
        /// Moves the cursor forward with wrap-around and recurses past cars with _hideInGarage.
        /// Example with 3 cars at index 2: the index becomes 3 and wraps to 0, and if car 0 is
        /// hidden the next call lands on 1. After _tryChangeCarCountMax skips in a row, the current
        /// car is selected even if hidden, which ends the recursion when every car is hidden.
        /// </summary>
        public void SelectNextCar()
        {
            Car[] cars = Singleton<ContentManager>.Instance.Cars;

            ++_selectedCarArrayId;
            if (_selectedCarArrayId >= cars.Count())
                _selectedCarArrayId = 0;

            if (cars[_selectedCarArrayId]._hideInGarage && _tryChangeCarCount < _tryChangeCarCountMax)
            {
                _tryChangeCarCount++;
                SelectNextCar();
            }
            else
            {
                SelectCar(cars[_selectedCarArrayId]);
            }
        }

        /// <summary>
        /// Mirror of SelectNextCar: from index 0 the cursor wraps to the last car, and hidden cars
        /// are skipped under the same shared counter and cap.
        /// </summary>
        public void SelectPreviousCar()
        {
            Car[] cars = Singleton<ContentManager>.Instance.Cars;

            --_selectedCarArrayId;
            if (_selectedCarArrayId < 0)
                _selectedCarArrayId = cars.Count() - 1;

            if (cars[_selectedCarArrayId]._hideInGarage && _tryChangeCarCount < _tryChangeCarCountMax)
            {
                _tryChangeCarCount++;
                SelectPreviousCar();
            }
            else
            {
                SelectCar(cars[_selectedCarArrayId]);
            }
        }

        /// <summary>
        /// Needs at least 1 energy; with less, it shows the localized no_energy warning and stays
        /// on this screen. Otherwise it loads the level screen with the car at the cursor, plus the
        /// level and phantom flag the garage was opened with. Energy is not spent here;
        /// LevelManager.Start deducts it.
        /// </summary>
        public void PlayClicked()
        {
            float energy = Singleton<PlayerManager>.Instance.Player.Currency.Energy;

            if (energy < 1)
            {
                _energyWarningText.text = LocalizationManager.Instance.GetText("no_energy");
                _energyWarning.SetActive(true);
                return;
            }

            _playButtonLoad.SetActive(true);
            Car[] cars = Singleton<ContentManager>.Instance.Cars;
            InvocationParameters param = this.InvokationArgs as InvocationParameters;
            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Level,
                new LevelManager.InvocationParameters(cars[_selectedCarArrayId], param._selectedLevel, param._phantom), false);
        }

        /// <summary>
        /// Reuses the energy warning panel with the add_energy text.
        /// </summary>
        public void AddEnergy()
        {
            _energyWarningText.text = LocalizationManager.Instance.GetText("add_energy");
            _energyWarning.SetActive(true);
        }

        /// <summary>
        /// Loads the level whose _id is 0 and picks its car by indexing Cars with that level's
        /// _carID. The loading indicator is switched on first, so if no level has _id 0 it stays on
        /// and nothing loads.
        /// </summary>
        public void PlayTutorial()
        {
            Car[] cars = Singleton<ContentManager>.Instance.Cars;
            _playButtonLoad.SetActive(true);
            // Начинаем первый уровень
            foreach (Level l in Singleton<ContentManager>.Instance.Levels)
            {
                if (l._id == 0)
                {
                    Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Level,
                        new LevelManager.InvocationParameters(cars[l._carID], l, false), false);
                    return;
                }
            }
        }

        public void MapClicked()
        {
            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Map);
        }

        /// <summary>
        /// Panels are exclusive: each Open method turns on one of the shop, achievements, settings
        /// or _disableWhenShopActive and turns the rest off.
        /// </summary>
        public void OpenShop()
        {
            // открываем магазин
            _shop.SetActive(true);
            _disableWhenShopActive.SetActive(false);
            _achievements.Close();
            _settings.SetActive(false);

            Player player = Singleton<PlayerManager>.Instance.Player;

            // кнопки магазина подписок отображаем только если нет активных подписок
            _shopSubscriptionBuyButton.SetActive
            (
                !player.Currency._disableAds ||
                !player.Currency._currencyMultiplier
            );
            // The first button stays visible unless ads are disabled and the multiplier is active.
            // The second also stays visible while unlimited energy is missing. Example: with ads
            // disabled and the multiplier on but no unlimited energy, only the second button
            // shows.
            _shopSubscription2BuyButton.SetActive
            (
                !player.Currency._disableAds ||
                !player.Currency._currencyMultiplier ||
                !player.Currency._unlimitedEnergy
            );

            // кнопка "восстановить покупки" только на iOS, macOS и в редакторе под Windows
            _restorePurchasesButton.SetActive
            (
                Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.WindowsEditor
            );
        }

        /// <summary>
        /// Switches _disableWhenShopActive back on, which the shop, achievements and settings
        /// switch off.
        /// </summary>
        public void OpenMain()
        {
            _shop.SetActive(false);
            _disableWhenShopActive.SetActive(true);
            _achievements.Close();
            _settings.SetActive(false);
        }


        /// <summary>
        /// The achievements window is shown and hidden through its own Open and Close rather than
        /// SetActive.
        /// </summary>
        public void OpenAchievements()
        {
            _shop.SetActive(false);
            _disableWhenShopActive.SetActive(false);

            _achievements.Open();

            _settings.SetActive(false);
        }

        public void OpenSettings()
        {
            _shop.SetActive(false);
            _disableWhenShopActive.SetActive(false);
            _achievements.Close();

            _settings.SetActive(true);
        }

        /// <summary>
        /// Garage arguments carried through ScreenManager.InvokationArgs. Start and PlayClicked
        /// both cast InvokationArgs back to this type.
        /// </summary>
        public class InvocationParameters : UnityEngine.Object
        {
            /// <summary>
            /// Matched against Car._id in SelectCar(int), not used as an array index.
            /// </summary>
            public int _selectedCarId;
            /// <summary>
            /// Forwarded unchanged to the level screen by PlayClicked.
            /// </summary>
            public Level _selectedLevel;
            public bool _phantom; // use a phantom car on the map?

            /// <summary>
            /// Create a garage screen invokation argument. Can be passed to GameManager.LoadScreen() invokation.
            /// </summary>
            public InvocationParameters(int carId, Level level, bool phantom = false)
            {
                _selectedCarId = carId;
                _selectedLevel = level;
                _phantom = phantom;
            }
        }
    }
}
