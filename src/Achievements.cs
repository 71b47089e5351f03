/*
 * Defines, as an editor-created asset, the list of achievements with their sprites, text and
 * target counts. AchievementsProgress loads an asset of this type by the resource name
 * "Achievements" and copies its array as the player's starting progress.
 */
using UnityEngine;

namespace Assets
{
    [CreateAssetMenu(menuName = "Chernobyl/Achievement object")]
    public sealed class Achievements : ScriptableObject
    {
        public enum AchievementType
        {
            KillZombie,
            StartedLevel1,
            StartedLevel2,
            StartedLevel3,
            DefeatPhantom,
            Star3,
            Flip,
            AllStars,
            AllCars,
            Designer,
            Die,
            Money,
            KillZombie2,
            FinishAllLevels,
        }

        [System.Serializable]
        public struct Achievement
        {
            public AchievementType _type;
            public string _spriteNameActive;
            public string _spriteNameNotActive;
            [Space]
            public string _key;
            [Space]
            public string _name;
            [Multiline]
            public string _description;
            public int _maxProgress;
            public int _currentProgress;
            /// <summary>
            /// This uses exact equality, so with _maxProgress 5 it becomes true only at 5. The
            /// clamp in IncrementAchievement keeps progress from going past that value.
            /// </summary>
            public bool Unlocked { get { return _currentProgress == _maxProgress; } }
        }

        public Achievement[] _achievements;
    }
}
