using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using static Assets.Achievements;
#if UNITY_EDITOR
using UnityEditor;
#endif


namespace Assets
{
    public sealed class Player : ISerializable
    {
        public static readonly Single ENERGY_PER_MINUTE = 0.1f;
        public static readonly Int32 SHOW_AD_MAX_PLAY_TIMES = 3;

        private String _id;
        public DateTime _timestamp;

        public String ID
        {
            get
            {
                return _id;
            }
            private set
            {
                _id = value;
            }
        }

        public Player()
        {
            IAP = new ReceiptsCollection();
            Currency = new CurrencyInventory();
            Cars = new CarsInventory();
            Levels = new LevelsProgress();
            Statistics = new PlayerStatistics();
            Achievements = new AchievementsProgress();
            Settings = new PlayerSettings();
        }

        //  Player states.
        
        public ReceiptsCollection IAP { get; set; }             // In-App Purchases.
        public CurrencyInventory Currency { get; set; }
        public CarsInventory Cars { get; set; }
        public LevelsProgress Levels { get; set; }
        public PlayerStatistics Statistics { get; set; }
        public AchievementsProgress Achievements { get; set; }
        public PlayerSettings Settings { get; set; }

        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(DateTime.UtcNow);
            IAP.WriteTo(ctx);
            Currency.WriteTo(ctx);
            Cars.WriteTo(ctx);
            Levels.WriteTo(ctx);
            Statistics.WriteTo(ctx);
            Achievements.WriteTo(ctx);
            ctx.Write(Settings);
        }

        public void ReadFrom(FileSerializer ctx)
        {
            _timestamp = ctx.Read<DateTime>();
            IAP.ReadFrom(ctx);
            Currency.ReadFrom(ctx);
            CalculateEnergy(_timestamp);
            Cars.ReadFrom(ctx);
            Cars.SyncWithSchema();
            Cars.Purchaser = Purchaser;
            Levels.ReadFrom(ctx);
            Levels.SyncWithSchema();
            Statistics.ReadFrom(ctx);
            Achievements.ReadFrom(ctx);
            Settings = ctx.Read<PlayerSettings>();
        }

        public void LoadDefault()
        {
            IAP.LoadDefault();
            Currency.LoadDefault();
            Cars.Purchaser = Purchaser;
            Cars.LoadDefault();
            Levels.LoadDefault();
            Statistics.LoadDefault();
            Achievements.LoadDefault();
        }

        private void CalculateEnergy(DateTime prev)
        {
            var now = DateTime.UtcNow;
            if (prev > now)
            {
                // Unrecoverable state.
                
                Currency.Energy = 0;
                prev = now;
            }
            TimeSpan diff = now - prev;
            Currency.Energy += (Single)diff.TotalMinutes * ENERGY_PER_MINUTE;
        }

        private Boolean Purchaser(Int32 price)
        {
            if (!Currency.Lock(this))
            {
                return false;
            }
            if (!Currency.CanAfford(price))
            {
                Currency.Unlock(this);
                return false;
            }
            Currency.Transaction(this, -price);
            Currency.Unlock(this);
            return true;
        }

        public void RestorePurchases(IDictionary<String, String> receipts)
        {
            var rest = IAP.SyncWithRemote(receipts);
            Currency.ProcessIAP(rest.Select(s=> s.Value));
        }

        public void LevelComplete(
            Level level, 
            LevelManager.LevelStatistics statistics, 
            ReplayGrabber.ReplayData data, 
            Byte stars, 
            Boolean win = true)
        {
            AddMoneyForLevel(statistics.MoneyEarned);
            Statistics.RecordLevelStatistics(statistics);
            Levels.SetProgress(level, statistics, data, stars, win);
        }

        public void AddMoneyForLevel(Single moneyEarned)
        {
            Currency.Transaction(this, (Int32)moneyEarned);
            Achievements.IncrementAchievement(AchievementType.Money, (Int32)moneyEarned);
        }

        public Boolean IsPlayAdNeeded
        {
            get
            {
                return Statistics.PlayTimesUntilAdShown >= SHOW_AD_MAX_PLAY_TIMES && !Currency._disableAds;
            }
        }
        public void PlayAdNeededReset()
        {
            Statistics.PlayTimesUntilAdShown = 0;
        }

        [Serializable]
        public class PlayerSettings
        {
            public Boolean Sound;
            public Boolean Music;
            public Boolean enableAccelerometer;
            public Single accelerometerSensitivity;

            public PlayerSettings()
            {
                Sound = true;
                Music = true;

                if (SystemInfo.supportsAccelerometer)
                {
                    enableAccelerometer = true;
                }

                else
                {
                    enableAccelerometer = false;
                }
                accelerometerSensitivity = 0.15f;

            }
        }
    }

    public sealed class PlayerStatistics : ISerializable
    {
        public PlayerStatistics()
        {
            
        }
        
        public Statistics Data { get; set; }                // Common level statistics.
        public Int32 PlayTimesUntilAdShown { get; set; }
        public Int32 LastMap { get; set; }
        public Boolean ShowLastLevelUnlocked { get; set; }
        public Boolean ShowGarageHelp { get; set; }

        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Statistics
        {
            public UInt64 Score { get; set; }
            public UInt64 Roadkills { get; set; }
            public UInt32 Paratroopers { get; set; }
            public UInt32 Flips { get; set; }
            public Single SurvivalRecord { get; set; }
        }

        /// <summary>
        /// Serializes all stats' info to prepare for save.
        /// </summary>
        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(Data);
            ctx.Write(PlayTimesUntilAdShown);
            ctx.Write(LastMap);
            ctx.Write(ShowLastLevelUnlocked);
            ctx.Write(ShowGarageHelp);
        }
        
        /// <summary>
        /// From save file: gets all stats' info.
        /// </summary>
        public void ReadFrom(FileSerializer ctx)
        {
            Data = ctx.Read<Statistics>();
            PlayTimesUntilAdShown = ctx.Read<Int32>();
            LastMap = ctx.Read<Int32>();
            ShowLastLevelUnlocked = ctx.Read<Boolean>();
            ShowGarageHelp = ctx.Read<Boolean>();
        }

        public void LoadDefault()
        {
            Data = new Statistics();
            PlayTimesUntilAdShown = 0;
            LastMap = 0;
            ShowLastLevelUnlocked = false;
            ShowGarageHelp = false;
            
        }

        /// <summary>
        /// After every level complete this method invokes.
        /// </summary>
        public void RecordLevelStatistics(LevelManager.LevelStatistics stats)
        {
            Data = new Statistics() {
                Score = Data.Score + stats.Score,
                Paratroopers = Data.Paratroopers + stats.ParatrooperKills,
                Roadkills = Data.Roadkills + stats.Roadkills,
                Flips = Data.Flips + stats.Flips,
                SurvivalRecord = Data.SurvivalRecord
            };
        }
    }

    public sealed class ReceiptsCollection : ISerializable
    {
        public ReceiptsCollection()
        {
        }
        
        internal Dictionary<String, String> Purchases { get; private set; }

        public void ReadFrom(FileSerializer ctx)
        {
            Purchases = ctx.Read<Dictionary<String, String>>();
        }

        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(Purchases);
        }

        public void LoadDefault()
        {
            Purchases = new Dictionary<String, String>();
        }


        internal IEnumerable<KeyValuePair<String, String>> SyncWithRemote(IEnumerable<KeyValuePair<String, String>> src)
        {
            foreach (var kvp in src)
            {
                if (!Purchases.ContainsKey(kvp.Key))
                {
                    Purchases.Add(kvp.Key, kvp.Value);
                    yield return kvp;
                }
            }
        }        
    }
}
