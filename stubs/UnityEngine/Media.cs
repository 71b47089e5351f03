// Stand-in for the Unity engine's rendering, audio, animation and particle types: plain holders
// (nothing is drawn or heard). Art files are absent, so none of these is ever loaded from disk.
// WWW and AssetBundle stand for the content server, which can't be reached: they fail at once.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader = new Shader { name = "Standard" };
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles;
        public Vector3[] normals;
        public Vector2[] uv;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class ParticleSystem : Component
    {
        private bool _emissionEnabled = true;

        /// <summary>
        /// Writes through to its particle system, as Unity's module does.
        /// </summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool enabled
            {
                get { return _system._emissionEnabled; }
                set { _system._emissionEnabled = value; }
            }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }
    }

    public sealed class RuntimeAnimatorController : Object
    {
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// Plays a clip: a looping one until stopped, another for the clip's length (real time).
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private float _playStarted = -1;
        public AudioClip clip;
        public bool loop;
        public float pitch = 1;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying
        {
            get
            {
                return _playStarted >= 0 && clip != null
                    && (loop || Time.realtimeSinceStartup - _playStarted < clip.length);
            }
        }

        public void Play()
        {
            _playStarted = Time.realtimeSinceStartup;
        }

        public void Stop()
        {
            _playStarted = -1;
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public static class Gizmos
    {
        public static Color color;
        public static Matrix4x4 matrix;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public sealed class AssetBundle : Object
    {
        public T[] LoadAllAssets<T>() where T : Object
        {
            return new T[0];
        }
    }

    /// <summary>
    /// A download from the content server, which isn't there: done at once with an error.
    /// </summary>
    public sealed class WWW : CustomYieldInstruction
    {
        public WWW(string url)
        {
            this.url = url;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public string url { get; private set; }

        public string error
        {
            get { return "Cannot connect to " + url; }
        }

        public float progress
        {
            get { return 1; }
        }

        public string text
        {
            get { return string.Empty; }
        }

        public AssetBundle assetBundle
        {
            get { return null; }
        }

        public override bool keepWaiting
        {
            get { return false; }
        }
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
    }
}
