/*
 * Drives the level screen through the test engine. Boot resets the game and registers the scene
 * factories, and Play opens the garage and presses Play. The other helpers find the car, its
 * chassis and obstacles by name and simulate contacts, shots, finishes and fuel running out. A
 * scene switch takes effect on a later frame, so helpers step two frames before reading
 * ScreenManager.Instance, and WaitForResults steps until the results menu shows. Pause is static
 * and is replaced each time the Level scene loads, so it refers to the latest run's menu;
 * LevelRulesTests reuses these helpers through a static import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets;
using Pool;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The level screen as GarageManager opens it: the start of a run, driving, hits, flips, the
    /// end, replay and phantom, pause and leaving, the tutorial and the results menu.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// The pause menu of the Level scene last loaded.
        /// </summary>
        internal static PauseMenu Pause { get; private set; }

        /// <summary>
        /// What the Level scene holds: LevelManager with its UI, the weather and the pause menu;
        /// windows, pointers and the map button start hidden.
        /// </summary>
        internal static void LevelScene()
        {
            // Registers a factory that runs each time the Level scene loads, so each run gets
            // fresh objects and a new Pause.
            Engine.Scenes["Level"] = () =>
            {
                var level = Game.Make<LevelManager>("LevelManager");
                // Objects the level hides or shows when energy reaches zero; both start active.
                level._disableWhenZeroEnergy = new List<GameObject> { new GameObject("Restart") };
                level._enableWhenZeroEnergy = new List<GameObject> { new GameObject("NoEnergy") };
                // Each tutorial message has two pointer objects; Message checks that they show and
                // hide together.
                level._messageShowGas = Hidden("GasPointer", "GasPointer2");
                level._messageShowGun = Hidden("GunPointer", "GunPointer2");
                level._messageShowNitro = Hidden("NitroPointer", "NitroPointer2");
                // Objects LevelManager already holds are hidden here, so a test can tell when the
                // level shows them.
                Hidden(level._messageWindow, level._energyWarning, level._endLevelMapButton, level._completionMenu._menuObject);
                Game.Make<WeatherEffect>("Weather");
                Pause = Game.Make<PauseMenu>("PauseMenu");
                // The pause menu starts hidden; PauseGame shows it.
                Hidden(Pause._pauseMenu);
            };
        }

        private static List<GameObject> Hidden(params string[] names)
        {
            // Makes one new object for each name and hands them to the overload below.
            return Hidden(names.Select(n => new GameObject(n)).ToArray());
        }

        private static List<GameObject> Hidden(params GameObject[] objects)
        {
            // Deactivates each object and returns them as a list in the order given; where the
            // level needs no list, the factory ignores it.
            foreach (var o in objects)
            {
                o.SetActive(false);
            }
            return objects.ToList();
        }

        /// <summary>
        /// A first run, with the garage and level scenes: the garage holds the tutorial.
        /// </summary>
        internal static void Boot()
        {
            // Game.Reset clears the saved player, so each test starts as a first run with 7 energy
            // and no map seen, as the tutorial test checks.
            Game.Reset();
            Scenes.Garage();
            LevelScene();
            Game.Boot();
        }

        /// <summary>
        /// Opens the garage on the level and car and presses Play.
        /// </summary>
        internal static LevelManager Play(int levelId, int carId, bool phantom = false)
        {
            // Two frames let the scene switch take effect before ScreenManager.Instance is read;
            // if another screen is still current, the cast throws InvalidCastException.
            Scenes.OpenGarage(carId, levelId, phantom).PlayClicked();
            Engine.Step(2);
            return (LevelManager)ScreenManager.Instance;
        }

        internal static CarView Car(LevelManager level)
        {
            // The car is the level's child named Car; a phantom run adds another one named
            // Phantom.
            return level.transform.Find("Car").GetComponent<CarView>();
        }

        internal static CarController Controller(LevelManager level)
        {
            return Car(level).GetComponent<CarController>();
        }

        internal static GameObject Obstacle(LevelManager level, string name)
        {
            return level._levelView._obstaclesParent.transform.Find(name).gameObject;
        }

        internal static GameObject Chassis(LevelManager level)
        {
            // The chassis is the object that car contacts in these tests are simulated on.
            return Car(level).CarChassisBindings.gameObject;
        }

        internal static void Hit(GameObject a, GameObject b)
        {
            // A 3D contact message; the road and wheel contacts use the 2D messages instead.
            Physics.SimulateContact("OnCollisionEnter", a, b);
        }

        /// <summary>
        /// A bullet from the pool, fired as the weapon fires it, hitting the target.
        /// </summary>
        internal static void Shoot(GameObject target)
        {
            // The bullet is taken from the pool at the target's own position and started before
            // the contact, so it hits at once.
            var bullet = PoolManager.Get(1, target.transform.position, Quaternion.identity).GetComponent<Bullet>();
            bullet.startBullet();
            Hit(bullet.gameObject, target);
        }

        internal static void WaitForResults(LevelManager level)
        {
            // Steps up to 1000 frames, 20 seconds at 50 a second, until the results menu is
            // active; RunUntil gives false on a timeout and the assert fails.
            Assert.True(Engine.RunUntil(() => level._completionMenu._menuObject.activeSelf, 1000));
        }

        internal static void Finish(LevelManager level)
        {
            // Placing the car on the level's win coordinate is enough for the level to register a
            // finish.
            Car(level).Body.position = new Vector2(level.Args._value2._winXCoordinate, 0);
            WaitForResults(level);
        }

        internal static void RunOutOfFuelAt(LevelManager level, float x)
        {
            // The position is set first, so the distance, progress and coefficient of the run come
            // from x.
            Car(level).Body.position = new Vector2(x, 0);
            Controller(level)._fuel = 0;
            WaitForResults(level);
        }

        internal static int Progress(Achievements.AchievementType type)
        {
            // First throws if the player has no achievement of that type.
            return Game.Player.Achievements.Achievements.First(a => a._type == type)._currentProgress;
        }

        /// <summary>
        /// What the game writes to the log while the action runs.
        /// </summary>
        internal static string Logged(Action action)
        {
            var log = new StringWriter();
            // Console.Out is swapped for a StringWriter while the action runs and restored in
            // finally, so an assert failing inside does not leave later output captured.
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void ARunBuildsTheUpgradedCarOnTheLevelsRoadAndSpendsOneEnergy()
        {
            Boot();
            var upgrades = Game.Player.Cars[1]._customizationLevels;
            // ToList copies the keys first, so the dictionary is not changed while its key
            // collection is being enumerated.
            foreach (var id in upgrades.Keys.ToList())
            {
                upgrades[id] = 1;
            }
            Game.Player.Settings.enableAccelerometer = true;
            // 1024 by 768 with tilt on gives the narrow screen layout checked at the end.
            Screen.width = 1024;
            Screen.height = 768;

            // Car 1 on level 2, whose own car is 2: nerfed, and not recorded.
            var level = Play(2, 1);
            var car = Car(level);
            var mounts = car.CarChassisBindings;
            // Each part is an instantiated prefab, hence the (Clone) suffixes.
            Assert.Equal("Chassis_Buggy(Clone)", mounts.name);
            Assert.NotNull(car.FrontWheelJoint.connectedBody.transform.Find("Wheel_Offroad(Clone)"));
            Assert.NotNull(mounts[Customization.ID.Nitro].Find("Nitro_Small(Clone)"));
            Assert.Same(car.Weapon, mounts[Customization.ID.Weapon].GetComponentInChildren<AimedWeapon>());
            Assert.Contains(mounts.CollisionSource._dependants, d => d.name == "Plow_Light(Clone)");
            // 15 × 1.5 × 0.7 = 15.75 fuel, and 3 × 0.75 = 2.25 nitro below.
            Assert.Equal(15 * 1.5f * 0.7f, Controller(level)._maxFuel, 3);
            Assert.Equal(3 * 0.75f, Controller(level)._maxNitro, 3);
            Assert.Equal(20, car.Weapon._ammo);
            // No recorder, since car 1 is not level 2's car.
            Assert.Null(level._replayGrabber);

            var levelData = ContentManager.Instance.Levels[2];
            Assert.Equal(levelData._points, level._levelView.GetComponent<EdgeCollider2D>().points);
            // One child for each segment between consecutive road points, so n points give n - 1
            // children.
            Assert.Equal(levelData._points.Length - 1, level._levelView.transform.childCount);
            // Obstacles are made in the level data's order and named by their prefab keys, which
            // is how Obstacle finds them.
            Assert.Equal(levelData._obstacles.Select(o => o._prefabKey), level._levelView._obstaclesParent.transform.Cast<Transform>().Select(t => t.name));
            // The wall can't be broken, so it is no target; the zinger, spitter and zombie count.
            Assert.Equal(6, level.TargetManager.Targets.Count);
            Assert.Equal(3, level.TargetManager.ZombiesAmount);

            Assert.True(WeatherEffect.Instance._rain.activeSelf);
            Assert.False(WeatherEffect.Instance._snow.activeSelf);
            // 7 energy at the start less 1 for the run; the upper bound leaves room for energy
            // regained during the frames stepped.
            Assert.InRange(Game.Player.Currency.Energy, 6f, 6.01f);
            // The camera starts 1 above the car and 10 back.
            Assert.Equal((Vector3)car.Body.position + new Vector3(0, 1, -10), level._carUIControl._camera.transform.position);
            // A narrow screen with tilt steering: two rows without tilt buttons.
            Assert.True(level._carUIControl._twoRow.activeSelf);
            Assert.False(level._carUIControl._oneRow.activeSelf);
            Assert.False(level._carUIControl._twoRowFull.activeSelf);
        }

        [Fact]
        public void GasNitroTiltAndFireDriveTheCarAndTheHudFollows()
        {
            Boot();
            // Nitro and weapon at level 0, so the nitro tank and ammo below are the base ones.
            Game.Player.Cars[1]._customizationLevels[Customization.ID.Nitro] = 0;
            Game.Player.Cars[1]._customizationLevels[Customization.ID.Weapon] = 0;
            var level = Play(1, 1);
            var car = Car(level);
            var controller = Controller(level);
            var ui = level._carUIControl;

            // The controls accept null event data.
            ui._gas.OnPointerDown(null);
            Engine.Step(5);
            // Gas turns the rear motor with a negative speed, which is forward here, and gives it
            // torque.
            Assert.True(car.RearWheelJoint.motor.motorSpeed < 0);
            Assert.True(car.RearWheelJoint.motor.maxMotorTorque > 0);
            // 0.1 fuel in 5 frames, which is 0.02 a frame.
            Assert.Equal(controller._maxFuel - 0.1f, controller._fuel, 3);
            ui._gas.OnPointerUp(null);

            ui._nitro.OnPointerDown(null);
            Engine.Step(5);
            Assert.True(car.Body.velocity.x > 0);
            // The base tank holds 2, the divisor of the nitro gauge below, and loses 0.1 in 5
            // frames as fuel does.
            Assert.Equal(2 - 0.1f, controller._nitro, 3);
            ui._nitro.OnPointerUp(null);

            ui._rotateLeft.OnPointerDown(null);
            Engine.Step();
            // Rotate left gives a positive, counterclockwise angular velocity.
            Assert.True(car.Body.angularVelocity > 0);
            ui._rotateLeft.OnPointerUp(null);

            // A zombie high ahead is the closest target: the gun turns up to its limit.
            var zombie = Obstacle(level, "Zombie");
            // Kinematic, so it stays where it is put, 5 ahead of and 3 above the car.
            zombie.GetComponent<Rigidbody>().isKinematic = true;
            zombie.transform.position = car.Body.position + new Vector2(5, 3);
            ui._fire.OnPointerDown(null);
            Engine.Step();
            // After one frame exactly one bullet lies within 0.2 of the firing point, and it moves
            // at 30.
            var bullet = Physics.OverlapSphere(car.Weapon._firingPoint.position, 0.2f).Select(c => c.GetComponent<Bullet>()).Single(b => b != null);
            Assert.Equal(30, bullet.GetComponent<Rigidbody>().velocity.magnitude, 3);
            Engine.Step(24);
            // Holding fire for 25 frames in all leaves 7 rounds.
            Assert.Equal(7, car.Weapon._ammo);
            // A straight line to a target 5 ahead and 3 up would give a forward y near 0.51; 0.16
            // to 0.18 is where the turn stops.
            Assert.InRange(car.Weapon.transform.forward.y, 0.16f, 0.18f);
            ui._fire.OnPointerUp(null);

            // The car is moved to x 50 of level 1 and run at 5 for one frame before the HUD is
            // read.
            car.Body.position = new Vector2(50, 0);
            car.Body.velocity = new Vector2(5, 0);
            Engine.Step();
            var hud = ui._carSpeedDisplay;
            Assert.InRange(int.Parse(hud._speedDisplay.text), 49, 50);
            // x 50 on level 1 reads as 0.5 progress, the same half the results menu shows for it.
            Assert.InRange(hud._progressDisplay.value, 0.5f, 0.51f);
            Assert.Equal(controller._fuel / controller._maxFuel, hud._fuelDisplay.value);
            // The nitro gauge fills by the tank's share of 2.
            Assert.Equal(controller._nitro / 2, hud._nitroDisplay.fillAmount);
            Assert.Equal("7", hud._ammo.text);
            // The camera has not caught up with a car moved 50 along, so it lies between the start
            // and the car.
            Assert.InRange(ui._camera.transform.position.x, 1, 49);
        }

        [Fact]
        public void TheCarKillsZombiesTheGunKillsSkydiversAndAMineBlowsUpWhatIsNear()
        {
            Boot();
            var level = Play(2, 2);
            var car = Car(level);
            var chassis = Chassis(level);

            car.Body.velocity = new Vector2(5, 0);
            var spitter = Obstacle(level, "Spitter").GetComponent<Enemy>();
            // The car entering the spitter's trigger makes it spit; the one Enemy within 0.1 of
            // the spit point is the spit.
            Physics.SimulateContact("OnTriggerEnter", chassis, spitter.gameObject);
            var spit = Physics.OverlapSphere(spitter._spitPoint.position, 0.1f).Select(c => c.GetComponent<Enemy>()).Single(e => e != null);
            Engine.Step();
            car.Body.velocity = new Vector2(5, 0);
            Hit(chassis, spit.gameObject);
            // Running into spit slows the car from 5 to 4.
            Assert.Equal(4, car.Body.velocity.x, 3);

            car.Body.velocity = new Vector2(5, 0);
            Hit(chassis, Obstacle(level, "Zombie"));
            Assert.Equal(1u, level.Statistics.Roadkills);
            // Running over a zombie counts a roadkill worth 12 and slows the car from 5 to 4.5.
            Assert.Equal(12u, level.Statistics.Score);
            Assert.Equal(4.5f, car.Body.velocity.x, 3);

            Shoot(Obstacle(level, "Skydiver"));
            Assert.Equal(1u, level.Statistics.ParatrooperKills);
            // A skydiver shot down adds 20.
            Assert.Equal(32u, level.Statistics.Score);

            var mine = Obstacle(level, "Mine");
            // With the spitter 1 right of the mine and the car 1 left of it, the blast kills the
            // spitter for 22 more and throws the car up.
            spitter.transform.position = mine.transform.position + Vector3.right;
            car.Body.position = (Vector2)(mine.transform.position - Vector3.right);
            car.Body.velocity = Vector2.zero;
            Hit(chassis, mine);
            Assert.False(mine.transform.Find("Normal").gameObject.activeSelf);
            Assert.True(mine.transform.Find("Blast").gameObject.activeSelf);
            Assert.Equal(2u, level.Statistics.Roadkills);
            Assert.Equal(32u + 22u, level.Statistics.Score);
            Assert.True(car.Body.velocity.y > 0);
            // KillZombie counts both kills and KillZombie2 only one of them.
            Assert.Equal(2, Progress(Achievements.AchievementType.KillZombie));
            Assert.Equal(1, Progress(Achievements.AchievementType.KillZombie2));

            WaitForResults(level);
            // The blast also destroyed the car, which ends the run.
            Assert.Equal("Car destroyed", level._completionMenu._reasonText.text);
            Assert.False(car.gameObject.activeSelf);
        }

        [Fact]
        public void AFullTurnWithAllWheelsInTheAirCountsAFlip()
        {
            Boot();
            var level = Play(1, 1);
            var car = Car(level);
            var road = level._levelView.gameObject;
            // Child 0 of each wheel body is the object whose road contacts are simulated.
            var wheels = new[] { car.FrontWheelJoint, car.RearWheelJoint }.Select(j => j.connectedBody.transform.GetChild(0).gameObject).ToArray();

            foreach (var wheel in wheels)
            {
                Physics.SimulateContact("OnCollisionExit2D", wheel, road);
            }
            // With both wheels off the road, 90, 200 and then 350 make one whole turn forward.
            Turn(car, 90, 200, 350);
            Assert.Equal(1u, level.Statistics.Flips);
            Assert.Equal(1, Progress(Achievements.AchievementType.Flip));

            Physics.SimulateContact("OnCollisionEnter2D", wheels[0], road);
            // A wheel touching down again switches the counter off.
            Assert.False(car.GetComponent<FlipsCounter>().enabled);
        }

        internal static void Turn(CarView car, params float[] angles)
        {
            // One frame per angle, so the flip counter sees each one.
            foreach (var angle in angles)
            {
                car.Body.rotation = angle;
                Engine.Step();
            }
        }

        [Fact]
        public void AFinishEndsTheRunOnceAndPaysTheLevelsRewards()
        {
            Boot();
            var level = Play(1, 1);
            var car = Car(level);
            level.Statistics.Score = 100;
            level.Statistics.Roadkills = 2;
            level.Statistics.Flips = 1;
            // 65 s of slow driving, since standing still would end the run; the time counts from
            // the end of the three second countdown.
            for (int i = 0; i < 3250; i++)
            {
                // The velocity is set again each frame, so the car keeps crawling.
                car.Body.velocity = new Vector2(0.01f, 0);
                Engine.Step();
            }

            var log = Logged(() =>
            {
                Finish(level);
                Engine.Step(50);
            });

            // Only one levelComplete event, although 50 more frames ran after the results showed.
            Assert.Single(Regex.Matches(log, "AppMetrica event levelComplete "));
            Assert.Contains(" Score=100 ", log);
            Assert.Contains(" Roadkills=2 ", log);
            Assert.Contains(" LevelID=1", log);
            // At the end the front motor stops and the rear one is held with infinite torque.
            Assert.Equal(0, car.FrontWheelJoint.motor.motorSpeed);
            Assert.Equal(float.PositiveInfinity, car.RearWheelJoint.motor.maxMotorTorque);
            var menu = level._completionMenu;
            Assert.Equal("Level complete", menu._reasonText.text);
            // 3250 frames plus the 2 in Play are 65.04 s at 50 a second; less the 3 s countdown
            // this is 62 s, shown here and saved below.
            Assert.Equal("00 : 01 : 02", menu._timeText.text);

            var player = Game.Player;
            // 300 starting money plus the score of 100 at car 1's coefficient of 1.
            Assert.Equal(300 + 100, player.Currency.Money);
            Assert.Equal(2, player.Levels[1]._kills);
            Assert.Equal(1, player.Levels[1]._flips);
            Assert.Equal(62, player.Levels[1]._time);
            // One star: the flip earns it, but the run has only 2 of the 3 zombies and no
            // paratrooper.
            Assert.Equal(1, player.Levels[1]._stars);
            Assert.True(player.Levels[2]._open);
            Assert.True(player.Cars[2]._isAvailable);
            // Reaching the win line lowers the coefficient to 0.25, as a run to 90 does.
            Assert.Equal(0.25f, player.Cars[1]._carScoreCoefficient);
        }

        [Fact]
        public void ARunWithTheLevelsCarIsRecordedAndRacedAsAPhantom()
        {
            Boot();
            var level = Play(1, 1);
            // At 20 the car reaches the end while WaitForResults steps; car 1 is level 1's car, so
            // the run is recorded.
            Car(level).Body.velocity = new Vector2(20, 0);
            WaitForResults(level);
            var replay = Game.Player.Levels[1]._replayData;
            Assert.Equal(1, replay.CarID);
            Assert.Equal(0, replay._data[0].Position.x);
            Assert.True(replay._data.Last().Position.x >= 100);

            // The third argument opens the garage in phantom mode.
            level = Play(1, 1, true);
            var phantom = level.transform.Find("Phantom").GetComponent<CarView>();
            Assert.Equal(LayerMask.NameToLayer("Phantom"), phantom.CarChassisBindings.gameObject.layer);
            Engine.Step(50);
            // 50 frames into the race the phantom lies between frames 40 and 60 of the recording,
            // which leaves room for the frames spent starting.
            Assert.InRange(phantom.Body.position.x, replay._data[40].Position.x, replay._data[60].Position.x);

            Finish(level);
            // Finishing against a phantom counts one DefeatPhantom.
            Assert.Equal(1, Progress(Achievements.AchievementType.DefeatPhantom));
        }

        [Fact]
        public void PauseFreezesRestartCostsEnergyAndTheButtonsLeave()
        {
            Boot();
            var level = Play(1, 1);
            var car = Car(level);
            car.Body.velocity = new Vector2(10, 0);
            Pause.PauseGame();
            var x = car.Body.position.x;
            Engine.Step(5);
            // Pausing sets timeScale to 0, and the car does not move across 5 frames.
            Assert.Equal(0, Time.timeScale);
            Assert.Equal(x, car.Body.position.x);
            Assert.True(Pause._pauseMenu.activeSelf);
            Pause.UnPauseGame();
            Engine.Step();
            Assert.True(car.Body.position.x > x);
            Assert.False(Pause._pauseMenu.activeSelf);

            // A restart spends one more energy, from 6 to 5, and loads a new LevelManager.
            level.ReStart();
            Engine.Step(2);
            Assert.NotSame(level, ScreenManager.Instance);
            Assert.InRange(Game.Player.Currency.Energy, 5f, 5.01f);
            level = (LevelManager)ScreenManager.Instance;
            // Half an energy is too little: the restart keeps the same level and shows the
            // warning.
            Game.Player.Currency.Energy = 0.5f;
            level.ReStart();
            Engine.Step(2);
            Assert.Same(level, ScreenManager.Instance);
            Assert.True(level._energyWarning.activeSelf);

            Pause.MenuClicked();
            Engine.Step(2);
            // The garage is opened on the run's car and level.
            var garage = (GarageManager.InvocationParameters)ScreenManager.Instance.InvokationArgs;
            Assert.Equal(1, garage._selectedCarId);
            Assert.Equal(1, garage._selectedLevel._id);

            // Energy is raised back to 7 so that Play can start another run.
            Game.Player.Currency.Energy = 7;
            Play(1, 1).GoMap();
            Engine.Step(2);
            Assert.Equal("Map", SceneManager.GetActiveScene().name);

            // Back from the tutorial once the next level is open goes to the map.
            Game.Player.Levels[1]._open = true;
            Play(0, 0).GoBack();
            Engine.Step(2);
            Assert.Equal("Map", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TutorialMessagesFreezeTimeAndPointAtTheirControlUntilUsed()
        {
            Boot();
            ((GarageManager)ScreenManager.Instance).PlayTutorial();
            Engine.Step(2);
            var level = (LevelManager)ScreenManager.Instance;
            var car = Car(level);
            var ui = level._carUIControl;
            // The tutorial is level 0 and costs no energy, and LastMap stays -1.
            Assert.Equal(0, level.Args._value2._id);
            Assert.Equal(7f, Game.Player.Currency.Energy);
            Assert.Equal(-1, Game.Player.Statistics.LastMap);

            // Messages come at x 6, 16 and 26, each pointing at its own control.
            Message(level, 6, "Hold the gas pedal to drive.", level._messageShowGas, ui._gas);
            Message(level, 16, "Press fire to shoot the zombies ahead.", level._messageShowGun, ui._fire);
            // The gas pointers are still hidden after the gun message.
            Assert.False(level._messageShowGas[0].activeSelf);
            Message(level, 26, "Press nitro for a burst of speed.", level._messageShowNitro, ui._nitro);
        }

        /// <summary>
        /// Moves the car to x and steps one frame: the message must show its text with time stopped
        /// and all its pointers on, and closing it and then pressing and releasing the control must
        /// bring back timeScale 1 and hide the window and pointers.
        /// </summary>
        private static void Message(LevelManager level, float x, string text, List<GameObject> pointers, PointerUpDownHandler control)
        {
            Car(level).Body.position = new Vector2(x, 0);
            Engine.Step();
            Assert.True(level._messageWindow.activeSelf);
            Assert.Equal(text, level._messageText.text);
            Assert.Equal(0, Time.timeScale);
            Assert.True(pointers.All(p => p.activeSelf));

            level.CloseMessage();
            control.OnPointerDown(null);
            Engine.Step();
            control.OnPointerUp(null);
            Assert.Equal(1, Time.timeScale);
            Assert.False(level._messageWindow.activeSelf);
            Assert.True(pointers.All(p => !p.activeSelf));
        }

        [Fact]
        public void TheResultsMenuShowsTheRunAndAVideoPaysItsBonus()
        {
            Boot();
            var level = Play(1, 1);
            var stats = level.Statistics;
            stats.Score = 120;
            stats.Roadkills = 2;
            stats.Flips = 1;
            stats.ParatrooperKills = 1;
            // A loss at x 50 for a fresh player.
            RunOutOfFuelAt(level, 50);

            var menu = level._completionMenu;
            Assert.Equal("Out of fuel", menu._reasonText.text);
            Assert.Equal("120", menu._scoresText.text);
            // Money of 120 equals the score: the coefficient this run lowers to 0.5 is not applied
            // to its own payout.
            Assert.Equal("120", menu._moneyText.text);
            Assert.Equal("2", menu._zombieKillsText.text);
            // Level 1 has 3 zombies, one flip and one paratrooper to get.
            Assert.Equal("2/3", menu._kills.text);
            Assert.Equal("1/1", menu._flips.text);
            Assert.Equal("1/1", menu._skyKills.text);
            Assert.Equal("50", menu._distanceText.text);
            Assert.Equal("50%", menu._progressText.text);
            Assert.Equal(0.5f, menu._progress.value);
            // The video pays 20 plus the percent driven, at least 50.
            Assert.Equal("+70", menu._rewardedVideoButtonMoneyText.text);
            // 120 earned plus the 70 offered.
            Assert.Equal("190", menu._moneySumText.text);
            // The driving controls are hidden once the results show.
            Assert.False(level._carUIControl.gameObject.activeSelf);

            var money = Game.Player.Currency.Money;
            menu.ShowRewardedVideo();
            Engine.Step();
            Assert.Equal(money + 70, Game.Player.Currency.Money);
            Assert.False(menu._rewardedVideoButton.activeSelf);
            // The bonus is paid once: a later video started elsewhere pays the menu nothing.
            AdManager.Instance.ShowRewarded();
            Engine.Step();
            Assert.Equal(money + 70, Game.Player.Currency.Money);

            var plays = Game.Player.Statistics.PlayTimesUntilAdShown;
            menu.MenuClicked();
            Engine.Step(2);
            Assert.Equal("Map", SceneManager.GetActiveScene().name);
            // Leaving the menu moves to the Map and counts one more play toward an ad.
            Assert.Equal(plays + 1, Game.Player.Statistics.PlayTimesUntilAdShown);
        }
    }
}
