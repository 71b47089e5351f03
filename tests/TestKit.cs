using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AppodealAds.Unity.Api;
using Assets;
using Pool;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as the start program does, and builds screens as their scenes would hold
    /// them.
    /// </summary>
    internal static class Game
    {
        public static string DataDir { get; private set; }

        public static Player Player
        {
            get { return PlayerManager.Instance.Player; }
        }

        /// <summary>
        /// A fresh engine and stand-ins, English as the system language, and a save folder (a new
        /// empty one unless given).
        /// </summary>
        public static void Reset(string dataDir = null)
        {
            PoolManager.Clear();
            Engine.Reset();
            Appodeal.Reset();
            UnityPurchasing.Reset();
            VK.VkLeaderboards.Clear();
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(Application.DataDirVariable, DataDir);
        }

        /// <summary>
        /// Creates the first scene as the start program does and runs until the first screen has
        /// started.
        /// </summary>
        public static void Boot()
        {
            Host.Program.CreateFirstScene();
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name != string.Empty, 10000));
            Engine.Step();
        }

        /// <summary>
        /// Quits (which saves) and starts the game again on the same save folder, with the scenes
        /// the test gives.
        /// </summary>
        public static void Restart(Action scenes = null)
        {
            Engine.Quit();
            Reset(DataDir);
            if (scenes != null)
            {
                scenes();
            }
            Boot();
        }

        /// <summary>
        /// Opens a screen through GameManager and runs until its scene has started.
        /// </summary>
        public static void Open(GameManager.ScreenType screen, UnityEngine.Object args = null)
        {
            GameManager.Instance.LoadScreen(screen, args, true);
            Engine.Step(2);
        }

        /// <summary>
        /// Lets the named scene hold one object with a T whose reference fields are filled.
        /// </summary>
        public static void Scene<T>(string name, Action<T> setup = null) where T : Component
        {
            Engine.Scenes[name] = () =>
            {
                var component = Make<T>(name);
                if (setup != null)
                {
                    setup(component);
                }
            };
        }

        /// <summary>
        /// A new object with a T whose fields are filled before it wakes, as in a scene.
        /// </summary>
        public static T Make<T>(string name) where T : Component
        {
            Component made = null;
            Engine.Build(() => made = Fill(new GameObject(name).AddComponent(typeof(T)), 0));
            return (T)made;
        }

        /// <summary>
        /// Fills each public object field left empty with a fresh object, as a scene's are; the
        /// game's own components get theirs filled too. Screen managers are left to the test.
        /// </summary>
        public static Component Fill(Component component, int depth)
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = field.FieldType;
                var value = field.GetValue(component) as UnityEngine.Object;
                if (value != null || type.IsAbstract || typeof(ScreenManager).IsAssignableFrom(type))
                {
                    continue;
                }
                if (type == typeof(GameObject))
                {
                    field.SetValue(component, new GameObject(field.Name));
                }
                else if (type == typeof(Transform))
                {
                    field.SetValue(component, new GameObject(field.Name).transform);
                }
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    var made = new GameObject(field.Name).AddComponent(type);
                    field.SetValue(component, type.Namespace == "Assets" && depth < 3 ? Fill(made, depth + 1) : made);
                }
            }
            return component;
        }
    }
}
