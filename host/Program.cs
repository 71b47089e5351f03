// The start: does the engine's part for the first scene. It creates the GameManager object with
// its manager children as the first scene holds them, runs frames until GameManager asks for its
// first screen, reports it, and quits the way the engine does (so the player is saved).
using System;
using Assets;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private static int Main()
        {
            foreach (GameManager.ScreenType screen in Enum.GetValues(typeof(GameManager.ScreenType)))
            {
                Engine.Scenes[screen.ToString()] = () => new GameObject(screen + "Screen").AddComponent<FirstScreen>();
            }

            CreateFirstScene();

            bool started = Engine.RunUntil(() => FirstScreen.Shown != null, 10000);
            Engine.Quit();
            if (!started)
            {
                Console.Error.WriteLine("The game did not open a screen.");
                return 1;
            }
            Console.WriteLine(FirstScreen.Shown);
            Console.WriteLine("Saved to " + Application.persistentDataPath);
            return 0;
        }

        /// <summary>
        /// What the first scene holds: GameManager with its managers as child objects.
        /// </summary>
        public static void CreateFirstScene()
        {
            Engine.Build(() =>
            {
                var game = new GameObject("GameManager");
                game.AddComponent<GameManager>();
                Child<ContentManager>(game);
                Child<PlayerManager>(game)._saveFileName = "player.sav";
                var localization = Child<LocalizationManager>(game);
                localization.languageFiles.Add(Resources.Load<TextAsset>("Languages/English"));
                localization.languageFiles.Add(Resources.Load<TextAsset>("Languages/Russian"));
                Child<SocialManager>(game);
                Child<AdManager>(game)._androidAppKey = "stand-in-app-key";
                Child<AudioManager>(game);
            });
        }

        private static T Child<T>(GameObject parent) where T : Component
        {
            var child = new GameObject(typeof(T).Name);
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// Stands in for the screen scenes, which are not written: tells what GameManager asked for.
        /// </summary>
        private sealed class FirstScreen : ScreenManager
        {
            public static string Shown { get; private set; }

            private void Start()
            {
                var garage = InvokationArgs as GarageManager.InvocationParameters;
                var level = InvokationArgs as LevelManager.InvocationParameters;
                Shown = "First screen: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
                    + (garage != null ? ", car " + garage._selectedCarId + ", level " + garage._selectedLevel._id : string.Empty)
                    + (level != null ? ", car " + level._value1._id + ", level " + level._value2._id : string.Empty);
            }
        }
    }
}
