/*
 * Holds the player's copy of every achievement and advances its progress. LoadDefault builds the
 * copy from the "Achievements" resource, ReadFrom and WriteTo pass the same array through a
 * FileSerializer, and IncrementAchievement adds progress to the entries of a given type.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Assets
{
    public sealed class AchievementsProgress : ISerializable
    {
        public AchievementsProgress()
        {
        }

        public Achievements.Achievement[] Achievements { get; set; }

        #region ISerializable Members

        public void LoadDefault()
        {
            // ToArray on an array of structs copies each element, so zeroing progress below leaves
            // the loaded asset untouched.
            Achievements = (Resources.Load("Achievements") as Achievements)._achievements.ToArray();
            for (int i = 0; i < Achievements.Count(); i++)
            {
                Achievements[i]._currentProgress = 0;
            }
        }

        public void ReadFrom(FileSerializer ctx)
        {
            Achievements = ctx.Read<Achievements.Achievement[]>();
        }

        public void WriteTo(FileSerializer ctx)
        {
            ctx.Write(Achievements);
        }
        #endregion
        
        public void IncrementAchievement(Achievements.AchievementType type, int value)
        {
            for (int i = 0; i < Achievements.Count(); i++)
            {
                var achievement = Achievements[i];
                // Every entry with this type advances, not just the first one.
                if (achievement._type == type)
                {
                    // Clamped to the maximum: with max 10, current 8 and value 5, the result is
                    // 10.
                    Achievements[i]._currentProgress = Mathf.Min(achievement._maxProgress,
                        achievement._currentProgress + value);
                    // achievement is the struct copied before the update, so this is true only on
                    // the call that reaches the maximum.
                    if (Achievements[i]._currentProgress == achievement._maxProgress &&
                        achievement._currentProgress != achievement._maxProgress)
                    {
                        ShowAchievementReached(type);
                    }
                }
            }
        }

        private void ShowAchievementReached(Achievements.AchievementType type)
        {
        }
    }
}
