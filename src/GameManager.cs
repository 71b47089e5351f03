using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets
{
    /// <summary>
    /// Manager that globaly manages scenes and other managers.
    /// </summary>
    public sealed class GameManager : Singleton<GameManager>
    {
        /// <summary>
        /// The screen types supported by game
        /// </summary>
        public enum ScreenType
        {
			Splash = -1,
			Menu = 0,
            Map = 1,
			Garage = 2,
            Level = 3
        }

        public ScreenManager CurrentManager { get; private set; }
        public bool Busy
        {
            get { return _awaitingSceneLoadFlag; }
        }
        public bool Initialized { get; private set; }

        private bool _awaitingSceneLoadFlag;
        private UnityEngine.Object _currentArgs;
        private ScreenType _currentScreen = ScreenType.Splash;
        /// <summary>
        /// Loads the screen for the defined screenId.
        /// </summary>
        /// <param name="screenId">The screen identifier defined by ScreenType.</param>
		public void LoadScreen(int screenId)
		{
			LoadScreen((ScreenType)screenId);
		}

		/// <summary>
		/// Loads the screen. If screen is already active, does nothing.
		/// </summary>
		/// <param name="screen">The screen to load.</param>
		public void LoadScreen(ScreenType screen)
		{
			LoadScreen(screen, null);
		}

        /// <summary>
        /// Loads the screen passing additional setup arguments.
        /// </summary>
        /// <param name="screen">The screen to load.</param>
        /// <param name="invocationArgs">The aditional ScreenManager-specific information that controls it's state.</param>
        /// /// <param name="reload">Reload scene when loading screen recived.</param>
        public void LoadScreen(ScreenType screen, UnityEngine.Object invocationArgs = null, bool reload = false)
        {
            // The same screen is ignored unless reload is asked, so the current scene is not
            // reloaded by accident.
            if (_currentScreen == screen && !reload)
                return;

            // Only one scene load can be pending; a second request throws until sceneLoaded clears
            // the flag.
            if (_awaitingSceneLoadFlag)
                throw new InvalidOperationException("gamemanager is busy");

            // currently, we just stop everything before changing the scene
            if (CurrentManager)
                CurrentManager.Stop();

            _currentScreen = screen;
            _currentArgs = invocationArgs;
            _awaitingSceneLoadFlag = true;

            // Enum.GetName works very slow in the Unity Editor, so we should use ToString()
            // If it fails due to typos, well, this is REALLY ugly.
            SceneManager.LoadSceneAsync(screen.ToString());
        }

        /// <summary>
        /// Survives scene changes so the scene-loaded handler and the manager children stay alive.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += HandleSceneLoaded;
			BeginInit();
        }

        private void HandleSceneLoaded(Scene s, LoadSceneMode mode)
        {
            _awaitingSceneLoadFlag = false;

			// Arguments are handed to the new scene's screen manager only after the scene has
			// loaded, since it does not exist before.
			CurrentManager = Singleton<ScreenManager>.Instance;
            if (CurrentManager)
            {
                CurrentManager.InvokationArgs = _currentArgs;
            }
        }

        public void BeginInit()
        {
            StartCoroutine(InitInternal());
        }

        /// <summary>
        /// Child objects each hold a manager; required ones start one after another by ascending
        /// priority and are waited on, optional ones are only started.
        /// </summary>
        private IEnumerator InitInternal()
        {
            // A child without an IManager yields null here and would throw on the Required check.
            var managers = transform.Cast<Transform>().Select(t => t.GetComponent<IManager>()).ToArray();

			foreach (IManager manager in managers.Where(s => s.Required).OrderBy(s => s.Priority))
			{
				manager.BeginInit();
				while (!manager.Initialized)
					yield return null;
            }

			foreach (IManager manager in managers.Where(s => !s.Required).OrderBy(s => s.Priority))
            {
                manager.BeginInit();
            }

            foreach (var level in ContentManager.Instance.Levels)
            {
                // Player levels are indexed by level id; if level 0's next level is still closed
                // the game starts at level 0.
                if (level._id == 0 && PlayerManager.Instance.Player.Levels[level.NextLevel._id]._open == false)
                {
                    // The next level is still closed: start with the first level
                    Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Garage, new GarageManager.InvocationParameters(level._carID, level));
                    yield break;
                }
            }

            // Starts at the level after the last one played; out-of-range values fall back to 1,
            // so level 0 is only reached through the check above. Example: LastMap 3 with 10
            // levels gives 4.
            int startLevel = PlayerManager.Instance.Player.Statistics.LastMap + 1;

            if (startLevel >= ContentManager.Instance.Levels.Count() || startLevel <= 0)
            {
                startLevel = 1;
            }

            var startingLevel = ContentManager.Instance.Levels[startLevel];
            Singleton<GameManager>.Instance.LoadScreen(GameManager.ScreenType.Garage, new GarageManager.InvocationParameters(PlayerManager.Instance.Player.Cars.BestCarPurchased()._id, startingLevel));
        }
    }
}
