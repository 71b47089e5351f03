using System;
using System.Reflection;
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
            return Prefab<AchievementButton>("AchievementButton").gameObject;
        }

        /// <summary>
        /// A template to clone: a UI object whose filled parts are its children, so each clone
        /// gets its own.
        /// </summary>
        public static T Prefab<T>(string name) where T : Component
        {
            var made = Game.Make<T>(name);
            made.gameObject.AddComponent<RectTransform>();
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var part = field.GetValue(made) as Component;
                if (part != null)
                {
                    part.transform.SetParent(made.transform, false);
                }
            }
            return made;
        }

        /// <summary>
        /// Opens the garage through GameManager on the car and level.
        /// </summary>
        public static GarageManager OpenGarage(int carId, int levelId, bool phantom = false)
        {
            Game.Open(GameManager.ScreenType.Garage, new GarageManager.InvocationParameters(carId, ContentManager.Instance.Levels[levelId], phantom));
            return (GarageManager)ScreenManager.Instance;
        }
    }
}
