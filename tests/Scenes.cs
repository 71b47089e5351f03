using System;
using Assets;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>
    /// What the screen scenes hold, built as Game.Scene fills them plus the parts a field can't
    /// say (the button on a play button object, the achievement button template).
    /// </summary>
    internal static class Scenes
    {
        public static void Garage(Action<GarageManager> setup = null)
        {
            Game.Scene<GarageManager>("Garage", garage =>
            {
                garage._playButton.AddComponent<Button>();
                garage._achievements._achievementButton = AchievementButton();
                if (setup != null)
                {
                    setup(garage);
                }
            });
        }

        public static GameObject AchievementButton()
        {
            var template = Game.Make<AchievementButton>("AchievementButton");
            template.gameObject.AddComponent<RectTransform>();
            return template.gameObject;
        }
    }
}
