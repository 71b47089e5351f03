using System;
using System.Collections;
using System.Linq;
using System.IO;
using UnityEngine;

namespace Assets
{
    /// <summary>
    /// Manages availability check, version check and loading of game content.
    /// This class also provides level and game object data at runtime.
    /// </summary>
    public sealed class ContentManager : Singleton<ContentManager>, IManager
    {


        /// <summary>
        /// Represents a file version manifest.
        /// </summary>
        [Serializable]
        public class Manifest : IEquatable<Manifest>
        {
            /// <summary>
            /// -1 marks a version not yet known.
            /// </summary>
            public int _carsVersion = -1;
            public int _levelsVersion = -1;
            public int _customizationsVersion = -1;

            /// <summary>
            /// Equality ignores the customizations version, so two manifests differing only there
            /// compare equal.
            /// </summary>
            public bool Equals(Manifest other)
            {
                return other != null && _carsVersion == other._carsVersion && _levelsVersion == other._levelsVersion;
            }

            public override string ToString()
            {
                return string.Format("Game Manifest: cars revision {0}, levels revision {1}, customizations revision {2}", _carsVersion, _levelsVersion, _customizationsVersion);
            }
        }


        private enum LoadError
        {
            None,
            BadManifest,
            NoInternet,
            NetworkError
        }

        public Preferences _prefs;

        [Space]
        [Header("Cached manifest, relative to persistentDataPath")]
        /// <summary>
        /// Represents the relative path where manifest will be stored and / or loaded from.
        /// This is relative to the apps streaming assets path.
        /// </summary>
        public string _localManifestPath = "manifest.json";
        [Header("Remote resources")]
        /// <summary>
        /// Represents the relative path of manifest that stores version info for remote content.
        /// This is relative to the bundles URL from Preferences
        /// </summary>
        public string _remoteManifest = "manifest.json";
        /// <summary>
        /// Represents the relative path of the cars asset bundle.
        /// This is relative to the bundles URL from Preferences
        /// </summary>
        public string _carsBundleId = "cars";
        /// <summary>
        /// Represents the relative path of the levels asset bundle.
        /// This is relative to the bundles URL from Preferences
        /// </summary>
        public string _levelsBundleId = "levels";
        /// <summary>
        /// Represents the relative path of the customizations asset bundle.
        /// This is relative to the bundles URL from Preferences
        /// </summary>
        public string _customizationsBundleId = "customizations";


        [Space]
        public string _levelsContentLocation = "Assets/Data/Levels/";
        public string _carsContentLocation = "Assets/Data/Cars/";

        private AssetBundle _carsBundle;
        private AssetBundle _levelsBundle;
        private AssetBundle _customizationsBundle;

        private Func<float> _progressReporter;
        private float _progress;
        private float _loadTime;
        /// <summary>
        /// Loading is held for at least this many seconds, presumably to keep the splash visible.
        /// </summary>
        private float _loadTimeMin = 5.0f;
        private bool _loaded;

        public float Progress
        {
            get { return _progress; }
        }
        public Car[] Cars { get; private set; }

        public Level[] Levels { get; private set; }

        public Customization[] Customizations { get; private set; }

        /// <summary>
        /// The manifest of the content loaded from remote bundles, if any.
        /// </summary>
        public Manifest ActiveManifest { get; private set; }


        public int Priority
        {
            get { return 0; }
        }
        public bool Initialized
        {
            get;
            private set;
        }
        public bool Required
        {
            get { return true; }
        }

        public void BeginInit()
        {
            StartCoroutine(Init());
        }

        /// <summary>
        /// Init waits for the cache, reads the cached manifest only for logging, then loads all
        /// content from Resources. The remote manifest is never fetched here, so remote stays null.
        /// </summary>
        private IEnumerator Init()
        {
            if (Initialized)
                yield break;

            while (!Caching.ready)
                yield return null;

            Manifest local = LoadLocalManifest();
            Manifest remote = null;

            if (local != null)
            {
                Debug.Log("Cached " + local);
            }

            if (remote != null)
            {
                Debug.Log("Remote " + remote);
            }

            // Load raw data 
            Debug.Log("Init loading assets");

            // Cars and levels are sorted by id so lookups by array index line up with ids;
            // customizations are not sorted and are searched by id instead.
            Cars = Resources.LoadAll<Car>("Assets/Data/Cars/Assets/").OrderBy(s => s._id).ToArray();
            Levels = Resources.LoadAll<Level>("Assets/Data/Levels/Assets/").OrderBy(s => s._id).ToArray();
            Customizations = Resources.LoadAll<Customization>("Assets/Data/Customizations/");

            // Waits out the remaining minimum time; when _loadTime already exceeds 5 the negative
            // wait ends at once.
            yield return new WaitForSecondsRealtime(_loadTimeMin - _loadTime);

            Initialized = true;
            if (local == null)
            {
                Debug.Log("Init loading assets N");
            }
            else
            {
                Debug.Log("Init loading assets 2");
            }
            yield break;
        }

        public Customization FindCustomization(Customization.ID id)
        {
            return Customizations.FirstOrDefault(s => s._id == id);
        }

        /// <summary>
        /// Loads asset bundles form the server, and initializes the manager.
        /// </summary>
        /// <param name="manifest">The manifest that is used to load assets from remote.</param>
        /// <returns></returns>
        private IEnumerator LoadContent(Manifest manifest)
        {
            Debug.Log("Init loading assets 3");
            Debug.Log(_prefs.GetContentUrl(_carsBundleId));
            WWW carsWWW = WWW.LoadFromCacheOrDownload(_prefs.GetContentUrl(_carsBundleId), manifest._carsVersion);
            // Each bundle is one third of overall progress: while levels download at 0.5, progress
            // is (0.5 + 2) / 3 ≈ 0.83.
            _progressReporter = () => carsWWW.progress / 3.0f;
            yield return carsWWW;

            WWW customizationsWWW = WWW.LoadFromCacheOrDownload(_prefs.GetContentUrl(_customizationsBundleId), manifest._customizationsVersion);
            // This reports the cars progress again, not the customizations download, so this stage
            // stays at its top value.
            _progressReporter = () => (carsWWW.progress + 1.0f) / 3.0f;
            yield return customizationsWWW;

            WWW levelsWWW = WWW.LoadFromCacheOrDownload(_prefs.GetContentUrl(_levelsBundleId), manifest._levelsVersion);
            _progressReporter = () => (levelsWWW.progress + 2.0f) / 3.0f;
            yield return levelsWWW;

            _progressReporter = null;

            // Errors are checked only after all three downloads, so a failed first download still
            // lets the others run.
            if (!string.IsNullOrEmpty(carsWWW.error) || !string.IsNullOrEmpty(levelsWWW.error) || !string.IsNullOrEmpty(customizationsWWW.error))
            {
                Fatal();
                yield break;
            }

            _carsBundle = carsWWW.assetBundle;
            _levelsBundle = levelsWWW.assetBundle;
            _customizationsBundle = customizationsWWW.assetBundle;

            Cars = _carsBundle.LoadAllAssets<Car>().OrderBy(s => s._id).ToArray();
            Levels = _levelsBundle.LoadAllAssets<Level>().OrderBy(s => s._id).ToArray();
            Customizations = _customizationsBundle.LoadAllAssets<Customization>();

            Debug.Log("Game content loaded");

            ActiveManifest = manifest;
            SaveLocalManifest(manifest);
            // If content arrives before the minimum time, _loaded defers Initialized to Update.
            if (_loadTime < _loadTimeMin)
            {
                _loaded = true;
            }
            else
            {
                Initialized = true;
            }

            yield break;
        }

        /// <summary>
        /// Called when fatal exception occurs. 
        /// </summary>
        private void Fatal()
        {
            
        }

        private void SaveLocalManifest(Manifest manifest)
        {
            // The manifest is read from and written to the streaming assets path, not
            // persistentDataPath as the header says.
            string path = Application.streamingAssetsPath +  "/" + _localManifestPath;
            
            try
            {
                using (var fserial = new FileSerializer(path, FileSerializer.Direction.Out))
                {
                    fserial.Write(manifest);
                }
                Debug.Log("Manifest was cached");
            }
            catch (IOException e)
            {
                Debug.LogError("Unable to write local manifest - " + e.Message);
            }
        }

        private Manifest LoadLocalManifest()
        {
            string path = Application.streamingAssetsPath + "/" + _localManifestPath;


            // A missing file is the normal first launch case and returns null without error.
            if (!File.Exists(path))
            {
                Debug.LogWarning(
                    "No cached manifest available. This seems to be a first-time or clean launch");
                return null;
            }
            try
            {
                using (var fserial = new FileSerializer(path, FileSerializer.Direction.In))
                {
                    return fserial.Read<Manifest>();
                }
            }
            catch (IOException e)
            {
                Debug.LogError("Unable to read local manifest - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads remote revision manifest.
        /// </summary>
        /// <param name="then">The action to perform after content manifest was download successfully.</param>
        /// <returns></returns>
        private IEnumerator LoadRemoteManifest(Action<Manifest> then)
        {
            Debug.Log("Load remote manifest");

            WWW www = new WWW(_prefs.GetContentUrl(_remoteManifest));

            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    // Parse failures and exceptions thrown by the callback both end up reported as
                    // BadManifest.
                    then(JsonUtility.FromJson<Manifest>(www.text));
                }
                catch (Exception e)
                {
                    HandleError(LoadError.BadManifest, e);
                }
            }
            else
            {
                HandleError(LoadError.NetworkError);
            }
        }

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="remoteError">The error value.</param>
        /// <param name="e">The exception that might have led to the error.</param>
        private void HandleError(LoadError remoteError, Exception e = null)
        {
            switch (remoteError)
            {
                case LoadError.None:
                    return;
                case LoadError.BadManifest:
                case LoadError.NoInternet:
                case LoadError.NetworkError:
                    Debug.LogError("Error occured: " + remoteError);
                    if (e != null)
                    {
                        Debug.LogError("Attached exception: " + e);
                    }
                    break;

            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        private void Update()
        {
            // Counts time since this component started updating; Initialized is set here once the
            // minimum time has passed and bundle content is loaded.
            _loadTime += Time.deltaTime;
            if (_loadTime > _loadTimeMin)
            {
                if (_loaded)
                {
                    Initialized = true;
                }
            }
            if (_progressReporter != null)
            {
                _progress = _progressReporter();
            }
            else
            {
                // Without an active download, progress jumps straight from 0 to 1.
                _progress = Initialized ? 1 : 0;
            }
        }


        /// <summary>
        /// Loads the specified asset from file. An object at key should exist under assets folder.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="key">The object path.</param>
        /// <returns>The loaded object; throws if the manager is not initialized.</returns>
        private T LoadLevelsAsset<T>(string key) where T : UnityEngine.Object
        {
            if (!Initialized)
                throw new InvalidOperationException("Content manager was not initialized");


            // Resources.Load paths are relative to a Resources folder, so content must sit under
            // Resources at this relative path.
            return Resources.Load<T>(_levelsContentLocation + key);
        }

        /// <summary>
        /// Loads the level material specified by key.
        /// </summary>
        /// <param name="key">The path to material without Assets/Data/Levels/</param>
        /// <returns>The loaded material, null if none was found.</returns>
        public Material LoadLevelsMaterial(string key)
        {
            // Unlike the generic helper, this loader does not check Initialized.
            return Resources.Load<Material>(_levelsContentLocation + "Materials/" + key);
        }

        /// <summary>
        /// Loads the level prefab specified by key.
        /// </summary>
        /// <param name="key">The path to prefab without Assets/Data/Levels/ and extension.</param>
        /// <returns>The loaded prefab, null if none was found.</returns>
        public GameObject LoadLevelsPrefab(string key)
        {
            return Resources.Load(_levelsContentLocation + "Prefabs/" + key) as GameObject;
        }

        /// <summary>
        /// Loads the specified asset from file. An object at key should exist under assets folder.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="key">The object path.</param>
        /// <returns>The loaded object; throws if the manager is not initialized.</returns>
        private T LoadCarsAsset<T>(string key) where T : UnityEngine.Object
        {
            if (!Initialized)
                throw new InvalidOperationException("Content manager was not initialized");


            return Resources.Load<T>(_carsContentLocation + key);
        }

        /// <summary>
        /// Loads the car prefab specified by key.
        /// </summary>
        /// <param name="key">The key to the prefab without Assets/Data/Cars/ and extension.</param>
        /// <returns>The loaded prefab, null if none was found.</returns>
        public GameObject LoadCarsPrefab(string key)
        {
            return Resources.Load(_carsContentLocation + "Prefabs/" + key) as GameObject;
        }

        public AudioClip LoadCarsAudio(string key)
        {
            return Resources.Load<AudioClip>(_carsContentLocation + "Audio/" + key);
        }

        public AudioClip LoadLevelsAudio(string key)
        {
            return Resources.Load<AudioClip>(_levelsContentLocation + "Audio/" + key);
        }
    }
}
