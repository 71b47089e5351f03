/*
 * Exercises the menu, map, garage, achievements, settings, audio and localization screens through
 * the Game and Engine test harness. Screens adds what each scene needs beyond Scenes: a tyre
 * upgrade button, stars on the level card, hidden windows and read-back helpers. Each test follows
 * the same order: Game.Reset, register scene builders, Game.Boot, then change Game.Player data.
 * After that it calls screen methods, steps the engine so scene loads and coroutines run, and
 * asserts on active flags, texts and Opened().
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The menu, map and garage scenes as they hold their screens (a part's texts are its
    /// children, so clones get their own), and what the tests read back.
    /// </summary>
    internal static class Screens
    {
        /// <summary>
        /// Builds the garage as Scenes.Garage does, then adds one tyre upgrade button and hides the
        /// pop-up windows, before the caller's setup runs.
        /// </summary>
        public static void Garage(Action<GarageManager> setup = null)
        {
            Scenes.Garage(garage =>
            {
                var buy = garage._buyUpgrades;
                // Five plain icons; the upgrade test expects icon 1 to be active while its confirm
                // window is open.
                buy._upgradeIcon = Enumerable.Range(0, 5).Select(i => new GameObject("Icon" + i)).ToList();
                var tyres = Game.Make<BuyUpgradesButton>("Tyres");
                tyres._customizationID = Customization.ID.Tyres;
                tyres._garageManager = garage;
                tyres._buyUpgrades = buy;
                // The button's click must call BuyUpgrade so tests can press it through
                // onClick.Invoke as a player would.
                tyres._buyButton.onClick.AddListener(tyres.BuyUpgrade);
                buy._buyUpgradesButtons.Add(tyres);
                // Every window starts hidden, so a later activeSelf of true shows that the screen
                // code opened it.
                foreach (var window in new[] { garage._energyWarning, garage._noMoneyWindow, garage._garageHelp, buy._confirmWindow, buy._noMoneyWindow })
                {
                    window.SetActive(false);
                }
                if (setup != null)
                {
                    setup(garage);
                }
            });
        }

        /// <summary>
        /// The menu needs a MenuManager on its object and an achievement button template; setup
        /// here is required, not optional.
        /// </summary>
        public static void Menu(Action<MainMenu> setup)
        {
            Game.Scene<MainMenu>("Menu", menu =>
            {
                menu.gameObject.AddComponent<MenuManager>();
                menu._achievements._achievementButton = Scenes.AchievementButton();
                setup(menu);
            });
        }

        public static void Map(Action<MapMenu> setup)
        {
            Game.Scene<MapMenu>("Map", map =>
            {
                // The level card template gets three star children so each cloned card owns its
                // own stars, matching the three-entry star asserts.
                map._levelPrefab = Scenes.Prefab<MapMenuButton>("LevelCard");
                for (int i = 0; i < 3; i++)
                {
                    var star = new GameObject("Star" + i);
                    star.transform.SetParent(map._levelPrefab.transform, false);
                    map._levelPrefab._stars.Add(star);
                }
                setup(map);
            });
        }

        /// <summary>
        /// Defaults to level 1, which every garage test here uses unless it passes another.
        /// </summary>
        public static GarageManager OpenGarage(int carId, int levelId = 1)
        {
            return Scenes.OpenGarage(carId, levelId);
        }

        public static void Own(int carId)
        {
            // The chained assignment sets both the available and bought flags to true.
            Game.Player.Cars[carId]._isAvailable = Game.Player.Cars[carId]._wasBought = true;
        }

        public static string Scene()
        {
            return SceneManager.GetActiveScene().name;
        }

        /// <summary>
        /// Reads each object's own activeSelf flag, not whether its parents are active, so panels
        /// under a hidden parent still report their own state.
        /// </summary>
        public static bool[] Active(params GameObject[] objects)
        {
            return objects.Select(o => o.activeSelf).ToArray();
        }

        /// <summary>
        /// The screen open and the car and level it was given, e.g. "Garage car 1 level 1".
        /// </summary>
        public static string Opened()
        {
            // Only garage and level arguments add text; any other arguments leave just the scene
            // name. A GarageManager argument with car 1, level 1 and phantom set gives "Garage car
            // 1 level 1 phantom".
            var args = ScreenManager.Instance.InvokationArgs;
            var garage = args as GarageManager.InvocationParameters;
            var level = args as LevelManager.InvocationParameters;
            return Scene() + (garage != null ? " car " + garage._selectedCarId + " level " + garage._selectedLevel._id + (garage._phantom ? " phantom" : string.Empty) : string.Empty)
                + (level != null ? " car " + level._value1._id + " level " + level._value2._id : string.Empty);
        }

        public static AudioClip Clip(string name, float seconds = 1)
        {
            // One channel at 1000 samples per second, so seconds times 1000 samples lasts the
            // given seconds: 0.1f gives 100 samples.
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        public static bool Playing(AudioClip clip)
        {
            // A clip counts as playing if any AudioSource on the audio manager holds it and is
            // playing.
            return AudioManager.Instance.GetComponents<AudioSource>().Any(s => s.clip == clip && s.isPlaying);
        }
    }

    /// <summary>
    /// The main menu and unlocking everything.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void MainMenuShowsOnePanelAndTheBestBoughtCarAndPlayOpensTheMap()
        {
            Game.Reset();
            MainMenu menu = null;
            Screens.Menu(m => menu = m);
            Game.Boot();
            Screens.Own(1);
            // Car 2 is made available but not bought, so the menu must still show the chassis of
            // car 1, the bought one.
            Game.Player.Cars.SetCarAvailability(2, true);

            Game.Open(GameManager.ScreenType.Menu);
            Assert.Equal("Chassis_Buggy(Clone)", menu._carView.CarChassisBindings.name);
            var panels = new[] { menu._mainMenu, menu._achievements.gameObject, menu._settings };
            // Exactly one of main, achievements and settings panels is active at a time; each Open
            // call swaps which.
            Assert.Equal(new[] { true, false, false }, Screens.Active(panels));
            menu.OpenAchievements();
            Assert.Equal(new[] { false, true, false }, Screens.Active(panels));
            menu.OpenSettings();
            Assert.Equal(new[] { false, false, true }, Screens.Active(panels));

            menu.PlayClicked();
            // Two steps give the scene load time to finish before the active scene is read.
            Engine.Step(2);
            Assert.Equal("Map", Screens.Scene());
        }

        [Fact]
        public void UnlockAllMakesEveryCarBoughtAndEveryLevelOpenThenOpensTheMap()
        {
            Game.Reset();
            Game.Boot();
            // Unlock is called directly on a fresh component, without any scene setup before Boot.
            Game.Make<UnlockCarsLevels>("Unlock").Unlock();
            Engine.Step(2);
            Assert.Equal("Map", Screens.Scene());
            var cars = Game.Player.Cars;
            // Every car must be both available and not locked, not just one of the two.
            Assert.All(ContentManager.Instance.Cars, car => Assert.True(cars.IsCarAvailable(car) && !cars.IsCarLocked(car)));
            Assert.All(Game.Player.Levels, level => Assert.True(level._open));
        }
    }

    /// <summary>
    /// The map of levels, its cards and the level popup.
    /// </summary>
    public class MapTests
    {
        /// <summary>
        /// Registers the map scene, opens it and steps twenty frames before returning the captured
        /// MapMenu.
        /// </summary>
        private static MapMenu OpenMap()
        {
            MapMenu map = null;
            Screens.Map(m => map = m);
            Game.Open(GameManager.ScreenType.Map);
            Engine.Step(20);
            return map;
        }

        [Fact]
        public void MapShowsACardPerLevelAndItsPopupOffersThePhantomRaceOnlyWithAReplay()
        {
            Game.Reset();
            Screens.Garage();
            Game.Boot();
            Screens.Own(1);
            // Progress is set on Levels[1] before the map opens, so the cards are built from these
            // values.
            var progress = Game.Player.Levels[1];
            progress._open = true;
            progress._kills = 3;
            progress._flips = 1;
            progress._time = 3725;

            var map = OpenMap();
            var cards = map._levelsView.GetComponentsInChildren<MapMenuButton>(true);
            // Passing true includes inactive children, so every card is counted whether shown or
            // not.
            Assert.Equal(2, cards.Length);
            Assert.Equal("Frozen highway", cards[0]._LevelName.text);
            Assert.Equal("A snowy road full of walkers.", cards[0]._description.text);
            Assert.Equal("3/3", cards[0]._kills.text);
            // 3725 seconds is 1 hour, 2 minutes and 5 seconds, which the card renders as "01 : 02
            // : 05".
            Assert.Equal("01 : 02 : 05", cards[0]._time.text);
            // Two of three stars are lit for this progress.
            Assert.Equal(new[] { true, true, false }, Screens.Active(cards[0]._stars.ToArray()));
            // Only the first card shows its description.
            Assert.Equal(new[] { true, false }, cards.Select(c => c._description.gameObject.activeSelf));

            var levels = ContentManager.Instance.Levels;
            var phantom = map._playLevelMenu._phantomRace.gameObject;
            map.SelectLevel(levels[1]);
            Assert.False(phantom.activeSelf);
            // Giving every level a replay shows the phantom button depends on more than the
            // replay: level 0 still hides it while level 1 shows it.
            foreach (var level in Game.Player.Levels)
            {
                level._replayData = new ReplayGrabber.ReplayData(ContentManager.Instance.Cars[1], Game.Player.Cars[1]);
            }
            map.SelectLevel(levels[0]);
            Assert.False(phantom.activeSelf);
            map.SelectLevel(levels[1]);
            Assert.True(phantom.activeSelf);
            // Passing true starts the phantom race, which reaches the garage with the phantom flag
            // set.
            map._playLevelMenu.PlayClicked(true);
            Engine.Step(2);
            Assert.Equal("Garage car 1 level 1 phantom", Screens.Opened());
        }

        [Fact]
        public void NextPreviousAndSwipeSelectACardAndPlayFollowsItsOpenState()
        {
            Game.Reset();
            Screens.Garage();
            Game.Boot();
            Game.Player.Levels[1]._open = true;
            var map = OpenMap();
            Assert.True(map._playButton.interactable);
            // On the first card the left arrow is hidden.
            Assert.False(map._buttonLeft.activeSelf);

            map.NextItem();
            Engine.Step(20);
            // On the last card both the play button and the right arrow are off.
            Assert.False(map._playButton.interactable || map._buttonRight.activeSelf);
            map.PrevItem();
            Engine.Step(20);
            Assert.True(map._playButton.interactable);

            map.OnBeginDrag(null);
            // The drag is simulated by setting the scroll position between begin and end; on
            // release the test expects it to settle at exactly 1, the second card.
            map._scrollRect.horizontalNormalizedPosition = 0.7f;
            Engine.Step();
            map.OnEndDrag(null);
            Engine.Step(20);
            Assert.Equal(1f, map._scrollRect.horizontalNormalizedPosition);
            Assert.False(map._playButton.interactable);

            map.PlayClicked();
            Engine.Step(2);
            Assert.Equal("Garage car 2 level 2", Screens.Opened());
            // LastMap records the selected card's index, 1 here.
            Assert.Equal(1, Game.Player.Statistics.LastMap);
        }
    }

    /// <summary>
    /// The garage: cars, buying, upgrades, play, the tutorial and the panels.
    /// </summary>
    public class GarageTests
    {
        /// <summary>
        /// Stands for the level scene's manager, to receive its arguments.
        /// </summary>
        private sealed class LevelScreen : ScreenManager
        {
        }

        /// <summary>
        /// Builds the garage, registers a Level scene whose manager is LevelScreen so Opened can
        /// read the level arguments, and boots; this must precede every garage test.
        /// </summary>
        private static void Start()
        {
            Game.Reset();
            Screens.Garage();
            Engine.Scenes["Level"] = () => new GameObject("Level").AddComponent<LevelScreen>();
            Game.Boot();
        }

        private static string Shown(GarageManager garage)
        {
            return garage._buyUpgrades._levelForUnlock.text;
        }

        [Fact]
        public void GarageShowsTheCarMoneyAndEnergyAndPlayNeedsOneEnergyToOpenTheLevel()
        {
            Start();
            Screens.Own(1);
            var garage = Screens.OpenGarage(1);
            // Car 1 shows level 0 as its unlock level; money starts at 300 and energy at 7 of 7.
            Assert.Equal("Unlocked by level 0", Shown(garage));
            Assert.Equal("300", garage._currencyView._currencyValue.text);
            Assert.Equal("7/7", garage._currencyView._currencyEnergy.text);

            // Half an energy is less than the one needed, so play shows the warning instead of
            // loading; exactly 1 is enough.
            Game.Player.Currency.Energy = 0.5f;
            garage.PlayClicked();
            Assert.True(garage._energyWarning.activeSelf);
            Assert.Equal("Not enough energy", garage._energyWarningText.text);
            Game.Player.Currency.Energy = 1;
            garage.PlayClicked();
            Engine.Step(2);
            Assert.Equal("Level car 1 level 1", Screens.Opened());
        }

        [Fact]
        public void ACarShowsItsUnlockLevelOrItsPriceAndBuyOrItsUpgrades()
        {
            Start();
            var garage = Screens.OpenGarage(2);
            var buy = garage._buyUpgrades;
            var play = garage._playButton.GetComponent<Button>();
            var tabs = new[] { buy._unlockCar, buy._buyCarTab, buy._buyUpgradesTab };
            // The three tabs are exclusive: a car not yet available shows only the unlock tab, and
            // play stays disabled.
            Assert.Equal(new[] { true, false, false }, Screens.Active(tabs));
            Assert.Equal("Unlocked by level 1", Shown(garage));
            Assert.False(play.interactable);

            Game.Player.Cars.SetCarAvailability(2, true);
            // UpdateCar re-reads availability; without it the tabs keep the old car state.
            garage.UpdateCar();
            Assert.Equal(new[] { false, true, false }, Screens.Active(tabs));
            Assert.Equal("1000", buy._carCostLabel.text);
            Assert.False(play.interactable);
            garage.BuyCar();
            Assert.True(garage._noMoneyWindow.activeSelf);
            // Car 2 costs 1000 and the player has 300, so buying only opens the no-money window
            // and leaves money unchanged.
            Assert.Equal(300, Game.Player.Currency.Money);

            Game.Player.Currency.Transaction(this, 800);
            garage.BuyCar();
            // 300 plus 800 is 1100; buying at 1000 leaves 100 and switches to the upgrades tab
            // with play enabled.
            Assert.Equal(100, Game.Player.Currency.Money);
            Assert.Equal(new[] { false, false, true }, Screens.Active(tabs));
            Assert.True(play.interactable);
        }

        [Fact]
        public void AnUpgradeIsConfirmedThenChargedAndShowsMaxAtTheTop()
        {
            Start();
            Screens.Own(1);
            var garage = Screens.OpenGarage(1);
            var buy = garage._buyUpgrades;
            var tyres = buy._buyUpgradesButtons[0];
            var levels = Game.Player.Cars[1]._customizationLevels;
            Assert.Equal("150", tyres._costText.text);

            // Pressing buy only opens the confirm window; money stays 300 until confirm.
            tyres._buyButton.onClick.Invoke();
            Assert.True(buy._confirmWindow.activeSelf && buy._upgradeIcon[1].activeSelf);
            Assert.Equal("150", buy._costLabel.text);
            Assert.Equal(300, Game.Player.Currency.Money);
            var oldView = garage._carView;
            buy._confirmButton.onClick.Invoke();
            Assert.Equal(150, Game.Player.Currency.Money);
            Assert.Equal(0, levels[Customization.ID.Tyres]);
            // Converting the old car view to bool tests Unity's destroyed check, so the confirm
            // must have replaced the car view.
            Assert.False(buy._confirmWindow.activeSelf || oldView);
            // After the first tyre upgrade at 150 the next costs 300.
            Assert.Equal("300", tyres._costText.text);

            tyres._buyButton.onClick.Invoke();
            buy._confirmButton.onClick.Invoke();
            // 300 exceeds the 150 left, so confirm opens the no-money window and neither level nor
            // money change.
            Assert.True(buy._noMoneyWindow.activeSelf);
            Assert.Equal(0, levels[Customization.ID.Tyres]);
            Assert.Equal(150, Game.Player.Currency.Money);

            buy._confirmWindow.SetActive(false);
            // With the tyre level set to 2, UpdateCar shows the max text instead of a cost, and
            // pressing buy hides the confirm button.
            levels[Customization.ID.Tyres] = 2;
            garage.UpdateCar();
            Assert.Equal(new[] { true, false }, Screens.Active(tyres._maxText.gameObject, tyres._costText.gameObject));
            tyres._buyButton.onClick.Invoke();
            Assert.False(buy._confirmButton.gameObject.activeSelf);
        }

        [Fact]
        public void NextAndPreviousSkipTheHiddenCar()
        {
            Start();
            var garage = Screens.OpenGarage(1);
            // From car 1, previous lands on car 2's unlock text, passing over the hidden car; next
            // returns to car 1.
            garage.SelectPreviousCar();
            Assert.Equal("Unlocked by level 1", Shown(garage));
            garage.SelectNextCar();
            Assert.Equal("Unlocked by level 0", Shown(garage));
            Assert.False(garage._tutorialGarageInterface.activeSelf);
        }

        [Fact]
        public void TheTutorialCanBeSkippedToLevelOneOrPlayed()
        {
            Start();
            // A fresh player boots straight into the garage in tutorial mode, with the normal
            // interface hidden.
            var garage = (GarageManager)ScreenManager.Instance;
            Assert.Equal(new[] { true, false }, Screens.Active(garage._tutorialGarageInterface, garage._normalGarageInterface));

            // Skipping opens level 1 and makes car 1 available, then reopens the garage on car 1
            // and level 1.
            garage.SkipTutorial();
            Engine.Step(2);
            Assert.Equal("Garage car 1 level 1", Screens.Opened());
            Assert.True(Game.Player.Levels[1]._open && Game.Player.Cars[1]._isAvailable);

            // Opening car 0 on level 0 and playing the tutorial loads the level scene with those
            // ids.
            Screens.OpenGarage(0, 0).PlayTutorial();
            Engine.Step(2);
            Assert.Equal("Level car 0 level 0", Screens.Opened());
        }

        [Fact]
        public void ShopAchievementsSettingsAndHelpPanels()
        {
            Start();
            var garage = Screens.OpenGarage(1);
            // Help shows on first opening; after HelpClose, UpdateCar must not bring it back.
            Assert.True(garage._garageHelp.activeSelf);
            garage.HelpClose();
            garage.UpdateCar();
            Assert.False(garage._garageHelp.activeSelf);

            // The last entry is the main garage content, active only when shop, achievements and
            // settings are all closed.
            var panels = new[] { garage._shop, garage._achievements.gameObject, garage._settings, garage._disableWhenShopActive };
            garage.OpenShop();
            Assert.Equal(new[] { true, false, false, false }, Screens.Active(panels));
            Assert.True(garage._shopSubscriptionBuyButton.activeSelf);
            garage.OpenAchievements();
            Assert.Equal(new[] { false, true, false, false }, Screens.Active(panels));
            garage.OpenSettings();
            Assert.Equal(new[] { false, false, true, false }, Screens.Active(panels));
            garage.OpenMain();
            Assert.Equal(new[] { false, false, false, true }, Screens.Active(panels));
        }
    }

    /// <summary>
    /// Achievement progress and the achievements window.
    /// </summary>
    public class AchievementsTests
    {
        [Fact]
        public void TheWindowListsEachAchievementWithItsTextsProgressAndTheUnlockedCount()
        {
            Game.Reset();
            Screens.Garage();
            Game.Boot();
            var all = Game.Player.Achievements.Achievements;
            // Adding 25 kills stops progress at 10, the goal of this achievement.
            Game.Player.Achievements.IncrementAchievement(Achievements.AchievementType.KillZombie, 25);
            Assert.Equal(10, all.First(a => a._type == Achievements.AchievementType.KillZombie)._currentProgress);

            var window = ((GarageManager)ScreenManager.Instance)._achievements;
            // Opening twice must not duplicate the list: the button count still equals the
            // achievement count.
            window.Open();
            window.Open();
            // One step lets the window fill its container before the buttons are read.
            Engine.Step();
            var buttons = window._container.GetComponentsInChildren<AchievementButton>();
            Assert.Equal(all.Length, buttons.Length);
            Assert.Equal("Zombie hunter", buttons[0]._achievementName.text);
            Assert.Equal("Kill 10 zombies.", buttons[0]._description.text);
            Assert.Equal("10/10", buttons[0]._progress.text);
            // The capped achievement counts as the one unlocked.
            Assert.Equal("1/" + all.Length, window._progressText.text);
        }
    }

    /// <summary>
    /// The settings buttons and the audio manager.
    /// </summary>
    public class SettingsAndAudioTests
    {
        /// <summary>
        /// Builds a settings button with one state per value: _value is true for any non-zero value
        /// and the sensitivity is the value itself.
        /// </summary>
        private static SettingsChangeButton Button(SettingsChangeButton.Setting setting, params float[] values)
        {
            var button = new GameObject(setting.ToString()).AddComponent<SettingsChangeButton>();
            button._setting = setting;
            button._buttonStates = values.Select(v => new SettingsChangeButton.ButtonState
            {
                _activeObject = new GameObject("State" + v),
                _value = v != 0,
                _accelerometerSensitivity = v
            }).ToArray();
            return button;
        }

        private static bool[] Shown(SettingsChangeButton button)
        {
            return Screens.Active(button._buttonStates.Select(s => s._activeObject).ToArray());
        }

        [Fact]
        public void SettingsButtonsShowTheSavedStateAndCycleBothWays()
        {
            Game.Reset();
            Game.Boot();
            var settings = Game.Player.Settings;
            settings.Sound = false;
            // Values 1 then 0 make state 0 mean on and state 1 mean off, so with Sound saved as
            // false the second state shows.
            var sound = Button(SettingsChangeButton.Setting.Sound, 1, 0);
            var sensitivity = Button(SettingsChangeButton.Setting.AccelerometerSensitivity, 0.1f, 0.15f, 0.3f);
            // One step runs the buttons' start code so they show the saved settings.
            Engine.Step();
            Assert.Equal(new[] { false, true }, Shown(sound));
            // The sensitivity button starts on its middle state, 0.15.
            Assert.Equal(new[] { false, true, false }, Shown(sensitivity));

            sound.Next();
            Assert.True(settings.Sound);
            Assert.Equal(new[] { true, false }, Shown(sound));
            sound.Prev();
            Assert.False(settings.Sound);
            // Next from the middle state moves to 0.3 and writes it to the settings.
            sensitivity.Next();
            Assert.Equal(0.3f, settings.accelerometerSensitivity);
            Assert.Equal(new[] { false, false, true }, Shown(sensitivity));
        }

        [Fact]
        public void TheMainMusicFollowsTheScreenAndIdleSourcesAreReused()
        {
            Game.Reset();
            var garageMusic = Screens.Clip("garage");
            var menuMusic = Screens.Clip("menu");
            // Music clips are set on the scene managers before Boot, since Boot opens the garage
            // and starts its music.
            Screens.Garage(g => g._musicClip = garageMusic);
            Screens.Menu(m => m._musicClip = menuMusic);
            Game.Boot();
            Assert.True(Screens.Playing(garageMusic));
            Game.Open(GameManager.ScreenType.Menu);
            // Switching screens replaces the main music instead of layering it.
            Assert.True(Screens.Playing(menuMusic) && !Screens.Playing(garageMusic));

            var audio = AudioManager.Instance;
            var hit = Screens.Clip("hit", 0.1f);
            var first = audio.PlaySound(hit, audio.gameObject, false, false);
            // A second sound while the first still plays gets a new source.
            Assert.NotSame(first, audio.PlaySound(hit, audio.gameObject, false, false));
            Engine.Step(10);
            // After ten steps the 0.1-second hit has ended, so its idle source is handed out again
            // for a different clip.
            Assert.Same(first, audio.PlaySound(Screens.Clip("fire"), audio.gameObject, false, false));
        }

        [Fact]
        public void SoundAndMusicStopWhenSwitchedOffAndPlayWhenSwitchedOn()
        {
            Game.Reset();
            var music = Screens.Clip("garage");
            Screens.Garage(g => g._musicClip = music);
            Game.Boot();
            var audio = AudioManager.Instance;
            var click = audio._buttonPress = Screens.Clip("click");
            var settings = Game.Player.Settings;
            // The engine clip passes false as the third argument and stops when Sound is switched
            // off; the song passes true and stops only when Music is switched off.
            var engine = audio.PlaySound(Screens.Clip("engine"), audio.gameObject, false, true);
            var song = audio.PlaySound(Screens.Clip("song"), audio.gameObject, true, true);

            settings.Sound = false;
            Engine.Step();
            Assert.False(engine.isPlaying);
            Assert.True(song.isPlaying);
            // While sound is off, PlaySound returns null instead of a source.
            Assert.Null(audio.PlaySound(Screens.Clip("hit"), audio.gameObject, false, false));
            settings.Sound = true;
            Engine.Step();
            // Turning sound back on plays the button press clip.
            Assert.True(Screens.Playing(click));

            settings.Music = false;
            Engine.Step();
            Assert.False(song.isPlaying || Screens.Playing(music));
            settings.Music = true;
            Engine.Step();
            // Turning music back on restarts the garage music.
            Assert.True(Screens.Playing(music));
        }
    }

    /// <summary>
    /// Texts, images and animators localized by the system language, and the small UI helpers.
    /// </summary>
    public class UiHelperTests
    {
        [Fact]
        public void LocalizedTextImageAndAnimatorFollowTheSystemLanguage()
        {
            // The whole check runs once per culture, with a full reset each time so nothing
            // carries over.
            foreach (var culture in new[] { "en-US", "ru-RU" })
            {
                Game.Reset();
                // The culture is set before Boot and before the localized components are made.
                CultureInfo.CurrentUICulture = new CultureInfo(culture);
                Game.Boot();
                var text = new GameObject("Text").AddComponent<LocalizationUIText>();
                text.key = "no_energy";
                var download = new GameObject("Download").AddComponent<LocalizationUIText>();
                download.key = "download_text";
                var image = new GameObject("Logo").AddComponent<Image>();
                image.sprite = new Sprite();
                image.gameObject.AddComponent<LocalizationImg>().imageName = "logo";
                var anim = new GameObject("Title").AddComponent<LocalizationAnim>();
                anim.gameObject.AddComponent<Animator>();
                anim.englishAnimator = new RuntimeAnimatorController();
                anim.russianAnimator = new RuntimeAnimatorController();
                // One step runs the components' start code, which applies the language.
                Engine.Step();

                bool english = culture == "en-US";
                Assert.Equal(english ? "Not enough energy" : "Недостаточно энергии", text.GetComponent<Text>().text);
                Assert.Equal(english ? "The game downloads data from the Internet" : "Игра загружает данные из интернета", download.GetComponent<Text>().text);
                // The test expects the localized image to clear the sprite it was given.
                Assert.Null(image.sprite);
                Assert.Same(english ? anim.englishAnimator : anim.russianAnimator, anim.GetComponent<Animator>().runtimeAnimatorController);
            }
        }

        [Fact]
        public void LoadBarClickSoundTapToHidePointerStatesAndShaderRefresh()
        {
            Game.Reset();
            // Starts from the first scene instead of Game.Boot, so the load bar sees loading from
            // the start.
            Host.Program.CreateFirstScene();
            var bar = Game.Make<ProgressReporter>("Bar");
            // Kept across scene loads so the bar survives the switch to the first screen.
            UnityEngine.Object.DontDestroyOnLoad(bar);
            bar._target.anchorMax = new Vector2(0.5f, 1);
            Engine.Step(5);
            // After five steps the bar is reset to 0 from the 0.5 set before, then reaches 1 once
            // content has loaded.
            Assert.Equal(0f, bar._target.anchorMax.x);
            // Waits up to 10000 for content loading to finish.
            Assert.True(Engine.RunUntil(() => ContentManager.Instance.Initialized, 10000));
            Engine.Step();
            Assert.Equal(1f, bar._target.anchorMax.x);
            // Waits until a scene with a name is active.
            Assert.True(Engine.RunUntil(() => Screens.Scene() != string.Empty));

            var click = AudioManager.Instance._buttonPress = Screens.Clip("click");
            var button = new GameObject("Button").AddComponent<Button>();
            button.gameObject.AddComponent<ButtonClickPlaySound>();
            var overlay = new GameObject("Overlay");
            overlay.AddComponent<HideOnTapAnywhere>();
            var road = new GameObject("Road").AddComponent<MeshRenderer>();
            road.materials = new[] { new Material { shader = Shader.Find("Custom/Road") } };
            var shader = road.materials[0].shader;
            road.gameObject.AddComponent<ShaderRefresher>();
            Engine.Step();
            // The refresher swaps in a different shader object on the road's material.
            Assert.NotSame(shader, road.materials[0].shader);
            Assert.False(Screens.Playing(click));
            button.onClick.Invoke();
            Assert.True(Screens.Playing(click));
            Assert.True(overlay.activeSelf);
            // Any mouse press hides the overlay on the next step.
            Input.PressMouseButton(0);
            Engine.Step();
            Assert.False(overlay.activeSelf);

            var states = new List<bool>();
            var gas = button.gameObject.AddComponent<PointerUpDownHandler>();
            // Pointer down then up reports true then false, in that order.
            gas.onStateChanged += states.Add;
            gas.OnPointerDown(null);
            gas.OnPointerUp(null);
            Assert.Equal(new[] { true, false }, states);
        }
    }
}
