/*
 * Plays game sounds and music from a pool of AudioSource components on this object. PlaySound
 * reuses the first pooled source that is not playing, or adds a new one, and routes it to the
 * music, z or regular sound mixer group. Main music uses one separate looping source managed by
 * ChangeMainMusic. Update polls the player's settings every frame and reacts to at most one on/off
 * change per frame: it stops sounds or music when they are disabled, resumes main music when music
 * is enabled, and clicks when sound returns. When no setting has changed, it stops looping sources
 * whose creator has been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets
{
    /// <summary>
    /// Represents a manager implementation that enables audio playback.
    /// It is intended to be a component of the global game manager.
    /// You should only use this class after the game was initialized.
    /// </summary>
    public class AudioManager : Singleton<AudioManager>, IManager
    {
        /// <summary>
        /// Pool entry. _creatorObject is compared to null in Update, which is true for a destroyed
        /// Unity object, so looping sounds can be stopped once their owner is gone.
        /// </summary>
        public class PlayAudio
        {
            public AudioSource _audioSource;
            public bool _isMusic;
            public GameObject _creatorObject;
        }

        /// <summary>
        /// The three routing targets chosen by PlaySound: music, sounds flagged with z, and all
        /// other sounds.
        /// </summary>
        [SerializeField]
        private AudioMixerGroup _audioMixerSound;
        [SerializeField]
        private AudioMixerGroup _audioZMixerSound;
        [SerializeField]
        private AudioMixerGroup _audioMixerMusic;

        public int Priority
        {
            get { return 3; }
        }
        public bool Initialized
        {
            get;
            private set;
        }
        public bool Required
        {
            get { return false; }
        }

        /// <summary>
        /// Grows whenever every existing source is busy. Nothing here removes entries, so its size
        /// is the peak number of simultaneous sounds.
        /// </summary>
        private List<PlayAudio> _audioSourceArray = new List<PlayAudio>();
        private AudioSource _mainMusicAudioSource;
        /// <summary>
        /// These cached flags are compared against the player's settings each frame to detect
        /// changes. Music starts false, so on the first frame with Music on, Update takes the
        /// enable branch and starts main music.
        /// </summary>
        private bool _soundEnabled = true;
        private bool _musicEnabled = false;

        [SerializeField]
        public AudioClip _buttonPress; 

        [SerializeField]
        private List<AudioClip> _zombieDead = new List<AudioClip>();
        [SerializeField]
        private List<AudioClip> _zombieHit = new List<AudioClip>();
        [SerializeField]
        private List<AudioClip> _fire = new List<AudioClip>();
        [SerializeField]
        private List<AudioClip> _destroyCar = new List<AudioClip>();

        public void BeginInit()
        {
        }

        private void Start()
        {
            
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        private void Update()
        {
            Player player = PlayerManager.Instance.Player;
            if (player == null || player.Settings == null)
            {
                return;
            }
            // BeginInit does nothing, so the manager becomes ready here, on the first frame the
            // player and its settings exist.
            Initialized = true;

            Player.PlayerSettings settings = player.Settings;

            // Because this is an else-if chain, only one change is handled per frame. For example,
            // if sound and music are both switched off together, sounds stop this frame and music
            // stops on the next.
            if (_soundEnabled && !settings.Sound)
            {
                foreach (PlayAudio audioSource in _audioSourceArray)
                {
                    if (audioSource._isMusic == false)
                    {
                        // Only pooled non-music sources are stopped. The main music source is not
                        // in the pool and is unaffected.
                        audioSource._audioSource.Stop();
                    }
                }

                _soundEnabled = false;
            }
            else if (!_soundEnabled && settings.Sound)
            {
                _soundEnabled = true;

                // _soundEnabled is set first, because PlaySound refuses non-music clips while
                // sound is disabled.
                PlayButtonPress();
            }
            else if (_musicEnabled && !settings.Music)
            {
                foreach (PlayAudio audioSource in _audioSourceArray)
                {
                    if (audioSource._isMusic)
                    {
                        audioSource._audioSource.Stop();
                    }
                }

                if (_mainMusicAudioSource != null)
                {
                    _mainMusicAudioSource.Stop();
                }

                _musicEnabled = false;
            }
            else if (!_musicEnabled && settings.Music)
            {
                // Only main music resumes. Pooled music sources stopped earlier are not restarted.
                _musicEnabled = true;

                if (_mainMusicAudioSource != null)
                {
                    _mainMusicAudioSource.Play();
                }
            }
            else
            {
                // With no setting change this frame, looping sounds whose creator has been
                // destroyed are stopped so their sources become free. Non-looping sounds end on
                // their own.
                foreach (PlayAudio audioSource in _audioSourceArray)
                {
                    if (audioSource._creatorObject == null)
                    {
                        if (audioSource._audioSource.loop)
                        {
                            audioSource._audioSource.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays a sound.
        /// </summary>
        /// <param name="clip">The audio clip.</param>
        /// <param name="creator">The object to which the sound is attached.</param>
        /// <param name="isMusic">Does this sound represent music</param>
        /// <param name="loop">Whether or not is should be looped</param>
        /// <param name="z">Does z-zombie turned it on?</param>
        public AudioSource PlaySound(AudioClip clip, GameObject creator, bool isMusic, bool loop, bool z = false)
        {
            if (clip == null) return null;

            // A clip plays only if its category is enabled. Otherwise the method returns null
            // below, so callers must handle a null source.
            if ((_musicEnabled && isMusic) || (_soundEnabled && !isMusic))
            {
                // Linear scan for an idle source. For example, with three pooled sources where
                // only index 1 is stopped, index 1 is reused and no component is added.
                for (int i = 0; i < _audioSourceArray.Count; i++)
                {
                    if (!_audioSourceArray[i]._audioSource.isPlaying)
                    {
                        _audioSourceArray[i]._audioSource.clip = clip;
                        _audioSourceArray[i]._audioSource.loop = loop;
                        if (isMusic)
                        {
                            _audioSourceArray[i]._audioSource.outputAudioMixerGroup = _audioMixerMusic;
                        }
                        else if (z)
                        {
                            _audioSourceArray[i]._audioSource.outputAudioMixerGroup = _audioZMixerSound;
                        }
                        else
                        {
                            _audioSourceArray[i]._audioSource.outputAudioMixerGroup = _audioMixerSound;
                        }
                        _audioSourceArray[i]._audioSource.Play();
                        // The owner and music flag are overwritten, so Update's checks follow the
                        // new sound rather than the previous one.
                        _audioSourceArray[i]._creatorObject = creator;
                        _audioSourceArray[i]._isMusic = isMusic;
                        // Resetting pitch stops a reused source from carrying over a pitch change
                        // made through a previously returned reference.
                        _audioSourceArray[i]._audioSource.pitch = 1;
                        return _audioSourceArray[i]._audioSource;
                    }
                }

                // Every source in the pool is busy, so a new component is added to this GameObject
                // and kept for later reuse.
                AudioSource newAudioSource = gameObject.AddComponent<AudioSource>();
                PlayAudio audio = new PlayAudio();
                audio._audioSource = newAudioSource;
                audio._isMusic = isMusic;
                audio._creatorObject = creator;

                _audioSourceArray.Add(audio);

                newAudioSource.playOnAwake = false;
                newAudioSource.loop = loop;
                if (isMusic)
                {
                    newAudioSource.outputAudioMixerGroup = _audioMixerMusic;
                }
                else if (z)
                {
                    newAudioSource.outputAudioMixerGroup = _audioZMixerSound;
                }
                else
                {
                    newAudioSource.outputAudioMixerGroup = _audioMixerSound;
                }
                newAudioSource.clip = clip;
                newAudioSource.Play();
                return newAudioSource;
            }

            return null;
        }

        /// <summary>
        /// Changes the main music.
        /// </summary>
        /// <param name="clip">The audio clip.</param>
        /// <param name="restart">Should we play it from start if it already playing</param>
        public void ChangeMainMusic(AudioClip clip, bool restart = false)
        {
            // if main music player is not created
            if (_mainMusicAudioSource == null)
            {
                // create it and make it looping
                AudioSource newAudioSource = gameObject.AddComponent<AudioSource>();
                // This dedicated source loops and goes to the music group. Since it is outside the
                // pool, PlaySound never reuses it.
                newAudioSource.playOnAwake = false;
                newAudioSource.loop = true;
                newAudioSource.outputAudioMixerGroup = _audioMixerMusic;
                _mainMusicAudioSource = newAudioSource;
            }

            // if we are playing the other than required sound
            if (_mainMusicAudioSource.clip != clip || restart)
            {
                // do it
                _mainMusicAudioSource.clip = clip;
                // if music is enabled
                if (_musicEnabled)
                {
                    // play it
                    _mainMusicAudioSource.Play();
                }
            }
        }

        /// <summary>
        /// The integer overload of Random.Range excludes its upper bound, so the index falls
        /// between 0 and Count minus 1. A null or empty list plays nothing.
        /// </summary>
        public void PlayRandomSound(List<AudioClip> clips, GameObject creator, bool isMusic, bool loop, bool z = false)
        {
            if (clips != null && clips.Count > 0)
            {
                PlaySound(clips[Random.Range(0, clips.Count)], creator, isMusic, loop, z);
            }
        }

        public void PlayButtonPress()
        {
            // The creator is the manager's own GameObject, so Update never treats these sounds as
            // orphaned while the manager exists.
            PlaySound(_buttonPress, gameObject, false, false);
        }

        public void PlayZombieDie()
        {
            // Two clips play together, each taking its own pool source: the hit on the regular
            // sound group and the death on the z group.
            PlayRandomSound(_zombieHit, gameObject, false, false);
            PlayRandomSound(_zombieDead, gameObject, false, false, true);
        }

        public void PlayFire()
        {
            PlayRandomSound(_fire, gameObject, false, false);
        }

        public void PlayDestroyCar()
        {
            PlayRandomSound(_destroyCar, gameObject, false, false);
        }
    }
}
