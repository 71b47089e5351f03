/*
 * Owns the Player object and its save file. BeginInit loads the file from the persistent data
 * path, falling back to defaults, then starts a coroutine that adds energy every real-time minute.
 * Save writes to a temporary "~"-prefixed file and then replaces the real one. It runs when the
 * app pauses or quits, and does nothing until Load has set Initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;


namespace Assets
{
    public sealed class PlayerManager : Singleton<PlayerManager>, IManager
    {
        public string _saveFileName;
        /// <summary>
        /// Invoked when Save catches an IOException.
        /// </summary>
        public UnityEvent _onSaveError;

        public Player Player { get; private set; }

        /// <summary>
        /// Indicates whether this manager is initialized.
        /// </summary>
        public bool Initialized { get; private set; }

        public bool Required
        {
            get { return true; }
        }

        public int Priority
        {
            get { return 1; }
        }

        /// <summary>
        /// Load runs before the energy coroutine starts, so the first tick already has a Player.
        /// </summary>
        public void BeginInit()
        {
            Load();
            StartCoroutine(EnergyGenerator());
        }

        /// <summary>
        /// Always leaves Player non-null and Initialized true: a missing file or an IOException
        /// while reading falls back to LoadDefault. Exceptions other than IOException propagate and
        /// leave Initialized false, so Save leaves the file as it is.
        /// </summary>
        private void Load()
        {
            // Player is created before reading, so ReadFrom fills a new object and both fallbacks
            // reset it with LoadDefault.
            Player = new Player();

            string path = Application.persistentDataPath + "/" + _saveFileName;
            if (File.Exists(path))
            {
                try
                {
                    using (FileSerializer serializer = new FileSerializer(path, FileSerializer.Direction.In))
                    {
                        Player.ReadFrom(serializer);
                    }
                    Debug.Log(Player._timestamp);
                }
                catch (IOException ex)
                {
                    Debug.LogError("Error while reading saved file. Corrupted? " + ex);
                    Player.LoadDefault();
                }
            }
            else
            {
                Debug.Log("No player save data is present. First-time launch?");
                Player.LoadDefault();
            }

            Initialized = true;
        }

        public void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Save();
            }
        }
        public void OnApplicationQuit()
        {
            Save();
        }

        public void RestorePurchases()
        {
            if (Player == null)
            {
                throw new InvalidOperationException("the player was not loaded");
            }
            // Passes an empty dictionary to Player.RestorePurchases.
            Player.RestorePurchases(new Dictionary<string, string>());
        }
        
        /// <summary>
        /// Writes the whole player to the "~" file first. The old file is deleted and the new one
        /// moved into place only after that succeeds, so a failed write leaves the previous save
        /// untouched. Only IOException is caught.
        /// </summary>
        public void Save()
        {
            if (!Initialized)
            {
                Debug.LogWarning("nothing to save yet");
                return;
            }

            string path = Application.persistentDataPath + "/" + _saveFileName;
            string newPath = Application.persistentDataPath + "/~" + _saveFileName;

            try
            {
                using (FileSerializer serializer = new FileSerializer(newPath, FileSerializer.Direction.Out))
                {
                    Player.WriteTo(serializer);
                }
                File.Delete(path);
                File.Move(newPath, path);
            }
            catch (IOException ex)
            {
                Debug.LogError("Error while writing saved file. " + ex);
                _onSaveError.Invoke();
            }
        }

        /// <summary>
        /// Uses a real-time wait, so Time.timeScale changes such as level pauses do not stop the
        /// energy gain.
        /// </summary>
        private IEnumerator EnergyGenerator()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(60);
                if (Player != null)
                {
                    Player.Currency.Energy += Player.ENERGY_PER_MINUTE;
                }
            }
        }
    }
}
