/*
 * Tests the start sequence, content loading, saving and reloading, energy over time, and
 * localization. Most tests boot, call Engine.Quit to write the save, change it with RewriteSave,
 * then call Game.Reset with the same DataDir and boot again, so the next start reads the changed
 * file. RewriteSave reads the save's objects in order until a SerializationException. It hands
 * each one, with its index, to the test, and writes the results back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Assets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Start, content, save and load, energy and localization, through GameManager and its
    /// managers as the start program joins them.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The save lives in the folder Game.Reset chose, so each test has its own unless it passes
        /// DataDir back.
        /// </summary>
        private static string SavePath
        {
            get { return Path.Combine(Game.DataDir, "player.sav"); }
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the current screen was opened with
        /// arguments of another type, so call this only with the garage open.
        /// </summary>
        private static GarageManager.InvocationParameters GarageArgs()
        {
            return (GarageManager.InvocationParameters)ScreenManager.Instance.InvokationArgs;
        }

        /// <summary>
        /// Reads every object of the save in order, lets the test change them, writes them back.
        /// </summary>
        private static void RewriteSave(Func<int, object, object> change)
        {
            var parts = new List<object>();
            using (var reader = new FileSerializer(SavePath, FileSerializer.Direction.In))
            {
                try
                {
                    // Reading as object keeps each part's runtime type for the change to test; the
                    // SerializationException ends the loop as the end of the file.
                    while (true)
                    {
                        parts.Add(reader.Read<object>());
                    }
                }
                catch (SerializationException)
                {
                }
            }
            // Opened only after the reader is disposed, so the file is no longer held open while
            // it is written.
            using (var writer = new FileSerializer(SavePath, FileSerializer.Direction.Out))
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    writer.Write(change(i, parts[i]));
                }
            }
        }

        /// <summary>
        /// A fresh save opens the garage on car 0 and level 0, the tutorial. After car 1 is bought
        /// and LastMap is 1, the restart selects car 1 and level 2, the level after the last map.
        /// </summary>
        [Fact]
        public void FirstRunOpensTheGarageWithTheTutorialThenTheLevelAfterTheLastMap()
        {
            Game.Reset();
            Scenes.Garage();
            Game.Boot();
            Assert.Equal(0, GarageArgs()._selectedCarId);
            Assert.Equal(0, GarageArgs()._selectedLevel._id);

            Game.Player.Levels[1]._open = true;
            Game.Player.Cars[1]._isAvailable = true;
            Game.Player.Cars[1]._wasBought = true;
            Game.Player.Statistics.LastMap = 1;
            // The scene setup is passed to Restart so that it runs after the Reset inside it and
            // before Boot.
            Game.Restart(() => Scenes.Garage());
            Assert.Equal(1, GarageArgs()._selectedCarId);
            Assert.Equal(2, GarageArgs()._selectedLevel._id);

            // After the tutorial LastMap is -1: out of range, so level 1.
            Game.Player.Statistics.LastMap = -1;
            Game.Restart(() => Scenes.Garage());
            Assert.Equal(1, GarageArgs()._selectedLevel._id);
        }

        [Fact]
        public void ContentComesOrderedByIdAndLevelsLinkById()
        {
            Game.Reset();
            Game.Boot();
            var content = ContentManager.Instance;
            Assert.Equal(new[] { 0, 1, 2 }, content.Cars.Select(c => c._id));
            Assert.Equal(new[] { 0, 1, 2 }, content.Levels.Select(l => l._id));
            Assert.Equal(5, content.Customizations.Length);
            Assert.Same(content.Levels[2], content.Levels[1].NextLevel);
            Assert.Same(content.Levels[0], content.Levels[1].PreviousLevel);
            Assert.Null(content.Levels[0].PreviousLevel);
            Assert.Null(content.Levels[2].NextLevel);
            Assert.Same(content.Levels[1], content.Cars[2].UnlockLevel);
            Assert.Null(content.Cars[0].UnlockLevel);
        }

        /// <summary>
        /// Money is the starting 300 plus 450, less the 200 the assertion takes car 1 to cost.
        /// Recording the same statistics twice gives score 40 + 40 = 80 and roadkills 2 + 2 = 4.
        /// Two stars on level 1 open level 2.
        /// </summary>
        [Fact]
        public void WhatThePlayerHasSurvivesQuitAndStart()
        {
            Game.Reset();
            Game.Boot();
            var player = Game.Player;
            player.Currency.Transaction(this, 450);
            player.Currency.Energy = 3;
            player.Cars.SetCarAvailability(1, true);
            Assert.True(player.Cars.PurchaseCar(ContentManager.Instance.Cars[1]));
            var stats = new LevelManager.LevelStatistics { Score = 40, Roadkills = 2, Flips = 1, ParatrooperKills = 1, Time = 65 };
            var replay = new ReplayGrabber.ReplayData(ContentManager.Instance.Cars[1], player.Cars[1]) { _data = new ReplayGrabber.Rigidbody2DState[3] };
            player.Levels.SetProgress(ContentManager.Instance.Levels[1], stats, replay, 2, true);
            player.Statistics.RecordLevelStatistics(stats);
            player.Statistics.RecordLevelStatistics(stats);
            player.Statistics.LastMap = 1;
            player.Achievements.IncrementAchievement(Achievements.AchievementType.KillZombie, 3);
            // The player's progress is a copy: the asset it came from still holds none.
            Assert.Equal(0, (Resources.Load("Achievements") as Achievements)._achievements[0]._currentProgress);
            player.Settings.Music = false;

            Game.Restart();

            player = Game.Player;
            Assert.Equal(300 + 450 - 200, player.Currency.Money);
            // A range rather than exactly 3, because energy grows with time while the game runs.
            Assert.InRange(player.Currency.Energy, 3f, 3.01f);
            Assert.False(player.Cars.IsCarLocked(ContentManager.Instance.Cars[1]));
            Assert.True(player.Levels[2]._open);
            Assert.Equal(2, player.Levels[1]._stars);
            Assert.Equal(65, player.Levels[1]._time);
            Assert.Equal(3, player.Levels[1]._replayData._data.Length);
            Assert.Equal(1, player.Levels[1]._replayData.CarID);
            Assert.Equal(80UL, player.Statistics.Data.Score);
            Assert.Equal(4UL, player.Statistics.Data.Roadkills);
            Assert.Equal(1, player.Statistics.LastMap);
            Assert.Equal(3, player.Achievements.Achievements.First(a => a._type == Achievements.AchievementType.KillZombie)._currentProgress);
            Assert.False(player.Settings.Music);
        }

        /// <summary>
        /// A save held open without sharing cannot be read, so the boot starts a new player with
        /// 300 money, not the 1300 saved. A save whose levels part is replaced by a string makes
        /// the boot throw InvalidCastException. The quit after that must leave the file's bytes as
        /// they were.
        /// </summary>
        [Fact]
        public void AnUnreadableSaveStartsANewPlayerAndABrokenOneIsNotWrittenOver()
        {
            Game.Reset();
            Game.Boot();
            Game.Player.Currency.Transaction(this, 1000);
            Engine.Quit();

            // Passing DataDir back keeps the save written by the quit above.
            Game.Reset(Game.DataDir);
            // Held open without sharing, the save can't be opened: an IOException.
            using (File.Open(SavePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Game.Boot();
            }

            Assert.Equal(300, Game.Player.Currency.Money);
            Assert.True(Game.Player.Levels[0]._open);

            Engine.Quit();
            RewriteSave((i, part) => part is Dictionary<int, LevelsProgress.ProgressEntry> ? "broken" : part);
            var saved = File.ReadAllBytes(SavePath);
            Game.Reset(Game.DataDir);
            Assert.Throws<InvalidCastException>(() => Game.Boot());
            Engine.Quit();
            Assert.Equal(saved, File.ReadAllBytes(SavePath));
        }

        /// <summary>
        /// Car 2's entry is moved to id 9 and level 2's entry is removed. After loading there are
        /// still three of each, so the unknown id is dropped. Car 2 comes back with Nitro at -1,
        /// and level 2 comes back closed.
        /// </summary>
        [Fact]
        public void ASaveFromOtherContentIsSynced()
        {
            Game.Reset();
            Game.Boot();
            Engine.Quit();
            RewriteSave((i, part) =>
            {
                var cars = part as Dictionary<int, CarsInventory.CarProgress>;
                if (cars != null)
                {
                    cars[9] = cars[2];
                    cars.Remove(2);
                }
                var levels = part as Dictionary<int, LevelsProgress.ProgressEntry>;
                if (levels != null)
                {
                    levels.Remove(2);
                }
                return part;
            });

            Game.Reset(Game.DataDir);
            Game.Boot();

            Assert.Equal(3, Game.Player.Cars.Count());
            Assert.Equal(-1, Game.Player.Cars[2]._customizationLevels[Customization.ID.Nitro]);
            Assert.False(Game.Player.Levels[2]._open);
            Assert.Equal(3, Game.Player.Levels.Count());
        }

        /// <summary>
        /// The save's first part is read as the time it was written. Twenty minutes earlier with
        /// energy 1 gives 1 + 20 × 0.1 = 3. Ten hours adds 60, which is capped at 7.
        /// </summary>
        [Fact]
        public void EnergyComesBackWithTimeCappedAtSeven()
        {
            Game.Reset();
            Game.Boot();
            Game.Player.Currency.Energy = 1;
            Engine.Quit();
            RewriteSave((i, part) => i == 0 ? DateTime.UtcNow.AddMinutes(-20) : part);
            Game.Reset(Game.DataDir);
            Game.Boot();
            Assert.InRange(Game.Player.Currency.Energy, 3f, 3.01f);

            // The running game adds 0.1 a minute.
            Engine.FrameTime = 1;
            // Sixty-one one-second steps pass a full minute, which adds 0.1 to make 3.1.
            Engine.Step(61);
            Assert.InRange(Game.Player.Currency.Energy, 3.1f, 3.11f);

            Engine.Quit();
            RewriteSave((i, part) => i == 0 ? DateTime.UtcNow.AddHours(-10) : part);
            Game.Reset(Game.DataDir);
            Game.Boot();
            Assert.Equal(7f, Game.Player.Currency.Energy);

            // A save from the future (the clock was moved back) leaves no energy, and none below.
            Engine.Quit();
            RewriteSave((i, part) => i == 0 ? DateTime.UtcNow.AddHours(10) : part);
            Game.Reset(Game.DataDir);
            Game.Boot();
            Assert.Equal(0f, Game.Player.Currency.Energy);
        }

        /// <summary>
        /// Reset sets en-US, so texts come in English, image paths end in _en, and an unknown key
        /// gives Undefined.
        /// </summary>
        [Fact]
        public void TextsAndImagesComeInTheSystemLanguage()
        {
            Game.Reset();
            Game.Boot();
            Assert.Equal("Not enough energy", LocalizationManager.Instance.GetText("no_energy"));
            Assert.Equal("Images/logo_en", LocalizationManager.Instance.GetImagePath("logo"));
            Assert.Equal("Undefined", LocalizationManager.Instance.GetText("no_such_key"));
            // A LocalizationManager made after the AudioManager leaves the sounds working.
            new GameObject("Localization").AddComponent<LocalizationManager>();
            // The clip is 4410 samples of one channel at 44100 Hz, a tenth of a second.
            Assert.NotNull(AudioManager.Instance.PlaySound(AudioClip.Create("click", 4410, 1, 44100, false), null, false, false));

            Game.Reset();
            // Set after Reset, since Reset puts the culture back to en-US.
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
            Game.Boot();
            Assert.Equal("Images/logo_ru", LocalizationManager.Instance.GetImagePath("logo"));
        }
    }
}
