/*
 * Runs one level attempt. Start reads the LevelManager.InvocationParameters: _value1 is the car,
 * _value2 the level and _value3 the phantom flag, as the uses here show. It builds the player car
 * and optional phantom replay, sets the weather, charges energy and starts a three-second
 * countdown that fixes LevelStartTime. Update pauses the game for map messages as the car passes
 * their x positions, and CloseMessage resumes it. CompleteLevel runs a coroutine that records time
 * and distance, opens the completion menu, reports statistics and hands results, stars and replay
 * data to Player.LevelComplete. LevelStatistics collects the run's numbers and turns them into
 * money.
 */
using Pool;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public sealed class LevelManager : ScreenManager
    {
        /// <summary>
        /// New in each Start. It is filled during play and read by CompleteLevel, CheckForStars and
        /// the completion menu.
        /// </summary>
        private LevelStatistics _statistics;

        private CarView _carView;
        /// <summary>
        /// Taken from the car GameObject after CarView setup in CreateCars. Update, ICompleteLevel
        /// and CalculateScoreCoeff read its body position.
        /// </summary>
        private CarController _carController;

        private PhantomControl _phantomControl;
        public CarUIController _carUIControl;
        public LevelView _levelView;

        public LevelCompleteMenu _completionMenu;

        /// <summary>
        /// Set to null in Start when no replay is recorded, so each later use is behind a Unity
        /// null check.
        /// </summary>
        public ReplayGrabber _replayGrabber;

        public GameObject _energyWarning;
        public AudioClip _musicClip;

        public GameObject _bloodEffect;
        public GameObject _explosion;

        private InvocationParameters _args;

        public InvocationParameters Args
        {
            get { return _args; }
        }

        public LevelStatistics Statistics
        {
            get { return _statistics; }
            set { _statistics = value; }
        }

        /// <summary>
        /// Pausing sets Time.timeScale to 0 and resuming sets it to 1. The flag is then passed to
        /// the car controller and the replay grabber when they exist.
        /// </summary>
        public bool Paused
        {
            get { return _paused; }
            set
            {
                _paused = value;
                Time.timeScale = value ? 0 : 1;
                // 1: стоп машинка и трапы
                if (_carController != null) _carController.Pause(value);
                // 2: стоп записи повтора
                if (_replayGrabber) _replayGrabber.Paused = value;
            }
        }

        private bool _paused;

        /// <summary>
        /// New for each level in Start. It is handed to LevelView and read by CheckForStars for the
        /// zombie count.
        /// </summary>
        public TargetManager TargetManager { get; private set; }

        // список для дизактивации и активации объектов - показ кнопки ПЛЕЙ при наличии 1 энергии
        public List<GameObject> _disableWhenZeroEnergy;
        public List<GameObject> _enableWhenZeroEnergy;

        // список для дизактивации и активации кнопок - выход в гараж или на карту после прохождения уровня
        public GameObject _endLevelGarageButton;
        public GameObject _endLevelMapButton;
        /// <summary>
        /// Captured once in Start from the player's progress and not updated during the run. It
        /// decides the end-of-level buttons and ShowLastLevelUnlocked.
        /// </summary>
        private bool _nextLevelLocked;

        // для сообщений в левел
        public GameObject _messageWindow;
        public Text _messageText;
        /// <summary>
        /// Number of messages already shown; the message at index i only fires while this is at
        /// most i.
        /// </summary>
        private int _messageShown;

        public List<GameObject> _messageShowGas;
        public List<GameObject> _messageShowGun;
        public List<GameObject> _messageShowNitro;
        
        /// <summary>
        /// Zero until Countdown finishes, so a level that ends within the first three seconds
        /// measures its time from level load.
        /// </summary>
        public float LevelStartTime { get; private set; }

        /// <summary>
        /// Candidate music tracks. PlayRandomSound picks one at random and does nothing when the
        /// list is null or empty.
        /// </summary>
        public List<AudioClip> clips;

        private void Start()
        {
            // Не выключать дисплей
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Singleton<AdManager>.Instance.ShowSkippableVideo();
            PlayRandomSound();

            // Restores Time.timeScale to 1 before anything else runs. The car does not exist yet,
            // so only the replay grabber also receives the flag.
            Paused = false;
            // Any other argument type casts to null, and the first use of _args below would then
            // throw.
            _args = InvokationArgs as InvocationParameters;

            _statistics = new LevelStatistics();

            TargetManager = new TargetManager();

            // Cars are created before the replay grabber setup, which needs _carController.
            CreateCars();

            // включение частиц погоды
            switch (_args._value2._id)
            {
                // Snow for level ids 1, 3, 7 and 10, rain for 2, 4 and 8, and no weather for every
                // other id.
                case 1:
                case 3:
                case 7:
                case 10:
                    WeatherEffect.Instance.ChangeWeather(WeatherEffect.weather.Snow);
                    break;
                case 2:
                case 4:
                case 8:
                    WeatherEffect.Instance.ChangeWeather(WeatherEffect.weather.Rain);
                    break;
                default:
                    WeatherEffect.Instance.ChangeWeather(WeatherEffect.weather.None);
                    break;
            }

            _levelView.InitWith(_args._value2, TargetManager);
            // Level ids 5 and 7 count towards StartedLevel1 and StartedLevel2 each time they
            // start.
            if (_args._value2._id == 5)
            {
                Singleton<PlayerManager>.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.StartedLevel1, 1);
            }
            if (_args._value2._id == 7)
            {
                Singleton<PlayerManager>.Instance.Player.Achievements.IncrementAchievement(Achievements.AchievementType.StartedLevel2, 1);
            }

            // A replay is recorded only when the driven car is the level's own car and the level
            // is not a tutorial. Otherwise the grabber is hidden and dropped.
            if ((_args._value1._id == _args._value2._carID) && (_args._value2._isTutorial == false))
            {
                _replayGrabber.gameObject.SetActive(true);
                _replayGrabber.InitWith(_args._value1, _carController);
            }
            else
            {
                _replayGrabber.gameObject.SetActive(false);
                _replayGrabber = null;
            }

            //При инициализации левелменеджера отнимем энергию
            // если это не туториал
            if (_args._value2._isTutorial == false)
                Singleton<PlayerManager>.Instance.Player.Currency.Energy -= 1;
            else
                // помечаем, что больше не нужно стартовать обучение
                Singleton<PlayerManager>.Instance.Player.Statistics.LastMap = -1;

            // проверяем - заблокирован ли следующий уровень относительно открытого в данный момент
            // и складываем это значение в переменную
            if (_args._value2.NextLevel != null)
                _nextLevelLocked = !Singleton<PlayerManager>.Instance.Player.Levels[_args._value2.NextLevel._id]._open;
            else
                _nextLevelLocked = false;

            // даём играть по умолчанию только если это обучение или если у нас есть хотя бы 1 энергия
            bool energy = (_args._value2._isTutorial || Singleton<PlayerManager>.Instance.Player.Currency.Energy > 0);
            
            // выключаем/включаем кнопки
            foreach (GameObject gameObject in _disableWhenZeroEnergy)
            {
                // Energy is checked after the deduction above, so starting with 1 energy leaves 0:
                // the play objects are hidden and their zero-energy replacements shown. Tutorials
                // always count as having energy.
                gameObject.SetActive(energy);
            }
            foreach (GameObject gameObject in _enableWhenZeroEnergy)
            {
                gameObject.SetActive(!energy);
            }

            StartCoroutine(Countdown());
        }

        /// <summary>
        /// Shows map messages by position. Example: with messages at x 10 and 50 and the car at 12,
        /// index 0 fires, _messageShown becomes 1 and message_0 is shown. At 55, index 0 is skipped
        /// because 1 &gt; 0, and index 1 fires and sets 2. The localization key uses the message
        /// index. Time stops and the car pauses until CloseMessage, without touching the Paused
        /// property.
        /// </summary>
        private void Update()
        {
            //покажем сообщение, если они есть для данной карты
            if (_args._value2._messages == null)
                return;

            for (int i = 0; i < _args._value2._messages.Count(); i++)
            {
                if ((_carController.Body.transform.position.x > _args._value2._messages[i]._x) 
                    && (_messageShown <= i) )
                {
                    // In tutorials, the count before the update picks the pointer set: 0 shows
                    // gas, 1 swaps gas for gun, and 2 swaps gun for nitro.
                    if (_args._value2._isTutorial == true)
                    {
                        if (_messageShown == 0)
                        {
                            ActivatePointers(_messageShowGas, true);
                        }
                        if (_messageShown == 1)
                        {
                            ActivatePointers(_messageShowGun, true);
                            ActivatePointers(_messageShowGas, false);
                        }
                        if (_messageShown == 2)
                        {
                            ActivatePointers(_messageShowNitro, true);
                            ActivatePointers(_messageShowGun, false);
                        }
                    }

                    // Raised before the window opens, so the same message does not fire again on
                    // the next frame.
                    _messageShown = i+1;
                    _messageText.text = LocalizationManager.Instance.GetText("message_" + i);
                    _messageWindow.SetActive(true);
                    Time.timeScale = 0;
                    if (_carController != null)
                    {
                        _carController.Pause(true);
                    }
                }
            }
        }

        /// <summary>
        /// active defaults to false, so a call without the flag hides the objects.
        /// </summary>
        public void ActivatePointers(List<GameObject> pointers, bool active = false)
        {
            foreach (GameObject gameObject in pointers)
            {
                gameObject.SetActive(active);
            }
        }

        public void PlayRandomSound()
        {
            if (clips is null || clips.Count == 0)
            {
                return;
            }
            Singleton<AudioManager>.Instance.ChangeMainMusic(clips[UnityEngine.Random.Range(0, clips.Count)], true);
        }

        /// <summary>
        /// Undoes what Update did when it showed a message; it leaves the Paused property as it
        /// was.
        /// </summary>
        public void CloseMessage()
        {
            _messageWindow.SetActive(false);
            // 3: снова запускаем время
            Time.timeScale = 1;
            // 4: снова запускаем машинку
            if (_carController != null)
            {
                _carController.Pause(false);
            }
        }

        /// <summary>
        /// Waits three seconds of real time, unaffected by timeScale, then stores the level clock
        /// as the start point that ICompleteLevel subtracts.
        /// </summary>
        private System.Collections.IEnumerator Countdown()
        {
            for (int i = 0; i < 3; i++)
            {
                yield return new WaitForSecondsRealtime(1);
            }
            LevelStartTime = Time.timeSinceLevelLoad;
        }

        /// <summary>
        /// Builds the player's car from _value1 on the "Car" layer, then the phantom on the
        /// "Phantom" layer when _value3 is set.
        /// </summary>
        private void CreateCars()
        {
            GameObject c = new GameObject("Car");
            c.transform.SetParent(transform, false);
            c.AddComponent<FlipsCounter>().enabled = false;
            _carView = c.AddComponent<CarView>();
            _carView.InitWith(_args._value1, false);

            //Start of layers
            _carView.SetLayerRecursively(LayerMask.NameToLayer("Car"));
            // A car with a lower _id than the level's own car gets the nerf flag. Example: car 2
            // on a level built for car 4 gives true.
            bool nerfCar = _args._value1._id < _args._value2._carID;

            //End of layers
            _carController = c.GetComponent<CarController>();
            // The controller receives the body, wheel joints, wheel radius, chassis bindings and
            // weapon from the view just initialized.
            _carController.InitWith(_args._value1,
                new CarController.InitPack
                {
                    _body = _carView.Body,
                    _frontWheelJoint = _carView.FrontWheelJoint,
                    _rearWheelJoint = _carView.RearWheelJoint,
                    _wheelRadius = _carView.WheelRadius,
                    _carChassisBindings = _carView.CarChassisBindings,
                    _weapon = _carView.Weapon
                }, nerfCar);

            _carUIControl.InitWith(_carController);

            if (_args._value3) // показывать ли призрака на карте?
            {
                // The phantom replay comes from the player's saved progress entry for this level
                // id.
                LevelsProgress.ProgressEntry entry = Singleton<PlayerManager>.Instance.Player.Levels[_args._value2._id];

                GameObject phantomObject = new GameObject("Phantom");
                phantomObject.transform.SetParent(transform, false);
                _phantomControl = phantomObject.AddComponent<PhantomControl>();

                //Start of layer
                CarView cv = phantomObject.AddComponent<CarView>();
                Car car = _args._value1;

                // Finds the car recorded in the replay by _id. If none matches, the phantom uses
                // the player's current car; with duplicate ids the last match wins.
                foreach (Car currentCar in Singleton<ContentManager>.Instance.Cars)
                {
                    if (currentCar._id == entry._replayData.CarID)
                    {
                        car = currentCar;
                    }
                }
                // The phantom view is built with the recorded car progress, not the player's
                // current progress.
                cv.InitWith(car, false, entry._replayData.CarProgress);
                cv.SetLayerRecursively(LayerMask.NameToLayer("Phantom"));
                //End of layers

                _phantomControl.InitWith(cv, entry._replayData);
            }
        }

        /// <summary>
        /// Returns the zero vector when no controller exists.
        /// </summary>
        public Vector3 CarPosition
        {
            get 
              {
                if (_carController != null)
                  return _carController.Position;
                else
                  return Vector3.zero;
              }
        }

        public override void Stop()
        {
            Debug.LogWarning("todo implement Stop() explicitly");
        }

        /// <summary>
        /// Needs at least 1 energy, otherwise only the energy warning is shown. The reload reuses
        /// the same invocation arguments, so Start charges energy again for non-tutorial levels.
        /// </summary>
        public void ReStart()
        {
            float energy = Singleton<PlayerManager>.Instance.Player.Currency.Energy;

            if (energy < 1)
            {
                _energyWarning.SetActive(true);
                return;
            }

            // PlayTimesUntilAdShown++
            Player player = Singleton<PlayerManager>.Instance.Player;
            player.Statistics.PlayTimesUntilAdShown++;
            Debug.Log("PlayTimesUntilAdShown++  ReStart()");

            // The pool is cleared before every screen change made here, in ReStart, GoBack and
            // GoMap.
            PoolManager.Clear();

            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Level, InvokationArgs as InvocationParameters, true);
        }

        /// <summary>
        /// A tutorial whose next level was already open goes to the map instead. Every other case
        /// returns to the garage with the same car and level, with the phantom off.
        /// </summary>
        public void GoBack()
        {
            if (!_nextLevelLocked && _args._value2._isTutorial) 
            {
                GoMap();
                return;
            }

            // PlayTimesUntilAdShown++
            Player player = Singleton<PlayerManager>.Instance.Player;
            player.Statistics.PlayTimesUntilAdShown++;
            Debug.Log("PlayTimesUntilAdShown++  GoBack()");

            PoolManager.Clear();

            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Garage, new GarageManager.InvocationParameters(_args._value1._id, _args._value2, false), false);
        }

        public void GoMap()
        {
            // PlayTimesUntilAdShown++
            Player player = Singleton<PlayerManager>.Instance.Player;
            player.Statistics.PlayTimesUntilAdShown++;
            Debug.Log("PlayTimesUntilAdShown++  GoMap()");

            PoolManager.Clear();

            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Map);
        }

        /// <summary>
        /// Starts the completion coroutine and returns at once.
        /// </summary>
        public void CompleteLevel(CompletionReason reason)
        {
            StartCoroutine(ICompleteLevel(reason));
        }

        private System.Collections.IEnumerator ICompleteLevel(CompletionReason reason)
        {
            // Time is taken before the two-second real-time wait, so the wait is not counted.
            _statistics.Time = Time.timeSinceLevelLoad - LevelStartTime;
            yield return new WaitForSecondsRealtime(2);

            Player player = Singleton<PlayerManager>.Instance.Player;

            // Distance is the car body's x position at this moment, after the wait.
            SetTraveledDistance(_carController.Body.transform.position.x);
            _carUIControl.gameObject.SetActive(false);
            _completionMenu.Open(reason, _statistics, _args._value2);

            // Send Stats to AppMetrica
            var eventDic = _statistics.ToDictionary();
            // The level id comes from the Level accessor of the invocation arguments.
            eventDic.Add("LevelID", (InvokationArgs as InvocationParameters).Level._id);
            AppMetrica.Instance.ReportEvent("levelComplete", eventDic);

            // Only a finish passes replay data and stars. Every other reason reports zero stars
            // and no replay.
            if (reason == CompletionReason.PassedFinishLine)
            {
                if (_replayGrabber)
                {
                    _replayGrabber.Paused = true;
                    player.LevelComplete(_args._value2, _statistics, _replayGrabber.Data, CheckForStars(), true);
                }
                else
                {
                    player.LevelComplete(_args._value2, _statistics, null, CheckForStars(), true);
                }

                // A level whose next level was locked at start sets ShowLastLevelUnlocked.
                // Whenever that flag is set, even from an earlier level, or the level is a
                // tutorial, the garage button is replaced by the map button.
                if (_nextLevelLocked)
                {
                    Singleton<PlayerManager>.Instance.Player.Statistics.ShowLastLevelUnlocked = true;
                }
                if (Singleton<PlayerManager>.Instance.Player.Statistics.ShowLastLevelUnlocked || _args._value2._isTutorial)
                {
                    // либо вернули уровень, либо это туториал
                    _endLevelGarageButton.SetActive(false);
                    _endLevelMapButton.SetActive(true);
                }

                // Finishing makes the next level's car available.
                if(_args._value2.NextLevel != null)
                    player.Cars.SetCarAvailability(_args._value2.NextLevel._carID, true);

                if (_phantomControl)
                {
                    // The phantom counts as beaten when its body is behind the player's body on x
                    // at the finish.
                    if (_phantomControl.CarView.Body.position.x < _carController.Body.position.x)
                    {
                        player.Achievements.IncrementAchievement(Achievements.AchievementType.DefeatPhantom, 1);
                    }
                }
            }
            else
            {
                player.LevelComplete(_args._value2, _statistics, null, 0, false);

                // Only Destroyed and FlippedOver count towards Die; OutOfFuel, ActionAbsence and
                // None do not.
                if (reason == CompletionReason.Destroyed || reason == CompletionReason.FlippedOver)
                {
                    player.Achievements.IncrementAchievement(Achievements.AchievementType.Die, 1);
                }

                if (!_nextLevelLocked && _args._value2._isTutorial)
                {
                    _endLevelGarageButton.SetActive(false);
                    _endLevelMapButton.SetActive(true);
                }
            }

            // Runs for every reason, so a failed run also updates the car's score coefficient that
            // MoneyEarned reads.
            player.Cars.SetScoreCoefficient(_args._value1, CalculateScoreCoeff());
        }

        private void SetTraveledDistance(float distance)
        {
            _statistics.Distance = distance;
        }

        /// <summary>
        /// The coefficient falls as the car gets closer to the finish x. Examples: at 20% or 29% of
        /// the way it is 1, at 30% it is 0.7, at 50% it is 0.5, and at 90% the result of 0.1 is
        /// raised to the 0.25 floor.
        /// </summary>
        private float CalculateScoreCoeff()
        {
            float relativeDist = _carController.Body.transform.position.x / _args._value2._winXCoordinate;
            if (relativeDist <= 0.29f)
            {
                return 1;
            }

            return Mathf.Max(1 - relativeDist, 0.25f);
        }

        /// <summary>
        /// One star each for reaching the level's flip target, running over exactly as many targets
        /// as TargetManager counted as zombies, and killing at least one paratrooper, for at most
        /// 3.
        /// </summary>
        private byte CheckForStars()
        {
            byte stars = 0;

            if (_statistics.Flips >= _args._value2._flipsAmount)
                stars += 1;
            if (_statistics.Roadkills == TargetManager.ZombiesAmount)
                stars += 1;
            if (_statistics.ParatrooperKills >= 1u)
                stars += 1;

            return stars;
        }


        [Serializable]
        public class LevelStatistics
        {
            public LevelStatistics()
            {
            }

            public uint Score { get; set; }

            public float Distance { get; set; }

            public uint Flips { get; set; }

            public uint Roadkills { get; set; }

            public float Destruction { get; set; }

            public float Airtime { get; set; }

            public uint ParatrooperKills { get; set; }
            
            public float Time { get; set; }

            /// <summary>
            /// Returns 0 in tutorials. Otherwise it is Score times the car's stored coefficient
            /// when the car is the level's own, or 0.25 when it is not, doubled with the currency
            /// multiplier. Example: Score 400, coefficient 0.5 and multiplier on give 400.
            /// </summary>
            public float MoneyEarned
            {
                get
                {
                    // Reads arguments through the shared ScreenManager Instance. If that is not a
                    // LevelManager, the cast gives null and this throws.
                    InvocationParameters param = (Instance as LevelManager)._args;

                    if (param._value2._isTutorial)
                    {
                        return 0;
                    }

                    float coeff = (param._value1._id == param._value2._carID) ?
                                Singleton<PlayerManager>.Instance.Player.Cars[param._value1]._carScoreCoefficient : 0.25f;

                    Player player = Singleton<PlayerManager>.Instance.Player;

                    float multiplier = player.Currency._currencyMultiplier ?
                                  2f :
                                  1;

                    return Score * coeff * multiplier;
                }
            }

            public int MoneyEarnedAd
            {
                get
                {
                    // пролузано (м) / длина трассы (м) = % пройденного растояния
                    // это умножаем на 100 и округляем до целых
                    // итог: % пройденного растояния с шагом 10.
                    //
                    // к % пройденного расстояния добавляем двадцатку
                    // тоесть значения теперь от 20 до 120
                    //
                    // выбираем макс. между минимумом (50) и полученным значением

                    InvocationParameters param = (Instance as LevelManager)._args;
                    // Example: Distance 730 on a 1000 track gives 0.73, rounded to 0.7, then 70 +
                    // 20 = 90. Distance 100 gives 0.1, then 10 + 20 = 30, which is raised to 50.
                    float percent = (Distance / param._value2._winXCoordinate);
                    // округляем до десятых
                    percent = Mathf.Round(percent * 10) / 10;
                    return Mathf.RoundToInt(Mathf.Max(percent * 100 + 20, 50));
                }
            }

            /// <summary>
            /// Keys match the property names, and ICompleteLevel adds LevelID before reporting.
            /// </summary>
            public Dictionary<string, object> ToDictionary()
            {
                Dictionary<string, object> data = new Dictionary<string, object>();

                data.Add("Score", Score);
                data.Add("Distance", Distance);
                data.Add("Flips", Flips);
                data.Add("Roadkills", Roadkills);
                data.Add("Destruction", Destruction);
                data.Add("Airtime", Airtime);
                data.Add("ParatrooperKills", ParatrooperKills);
                data.Add("Time", Time);

                return data;
            }
        }

        public enum CompletionReason
        {
            /// <summary>
            /// None is -1, so the remaining reasons start at 0.
            /// </summary>
            None = -1,
            PassedFinishLine,
            Destroyed,
            FlippedOver,
            OutOfFuel,
            ActionAbsence
        }

        /// <summary>
        /// The base tuple holds the car, level and phantom flag in that order. The level is also
        /// kept in _level for the Level accessor.
        /// </summary>
        public class InvocationParameters : UnityTuple<Car, Level, bool>
        {
            // higher-level accessors for base constructors
            public InvocationParameters(Car c, Level l, bool phantom) : base(c, l, phantom)
            {
                _level = l;
            }

            public Level Level
            {
                get { return _level; }
            }

            private Level _level;
        }
    }
}
