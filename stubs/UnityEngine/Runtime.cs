// Stand-in for the Unity engine's runtime services: Time (a simulated clock), Input (nothing
// pressed unless a test presses it), Screen, Application (paths from the GAME_DATA_DIR setting,
// language from the culture), Debug (the console), SystemInfo, Caching, layers and attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The simulated clock; Engine.Step advances it one frame at a time.
    /// </summary>
    public static class Time
    {
        private static float _deltaTime;
        private static float _levelLoadTime;
        internal static bool _inFixedStep;

        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;

        public static float time { get; private set; }
        /// <summary>
        /// This advances only by the simulated frame time passed to BeginFrame, unscaled by
        /// timeScale, whereas Unity reports the real elapsed wall-clock time.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }

        public static float deltaTime
        {
            get { return _inFixedStep ? fixedDeltaTime : _deltaTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - _levelLoadTime; }
        }

        internal static void BeginFrame(float frameTime)
        {
            _deltaTime = frameTime * timeScale;
            time += _deltaTime;
            realtimeSinceStartup += frameTime;
        }

        internal static void LevelLoaded()
        {
            _levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = 0;
            _deltaTime = 0;
            _levelLoadTime = 0;
            realtimeSinceStartup = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Space = 32,
        UpArrow = 273,
        RightArrow = 275,
        LeftArrow = 276,
        LeftShift = 304
    }

    /// <summary>
    /// Keys and buttons are up and the device lies flat unless a test says otherwise.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<string> _keys = new HashSet<string>();
        private static readonly HashSet<int> _buttonsDown = new HashSet<int>();

        /// <summary>
        /// This is settable here so a test can tilt the device; Unity's Input.acceleration is
        /// read-only and comes from the hardware.
        /// </summary>
        public static Vector3 acceleration { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return _keys.Contains(key.ToString().ToLowerInvariant());
        }

        public static bool GetKey(string name)
        {
            return _keys.Contains(name.ToLowerInvariant());
        }

        public static bool GetMouseButtonDown(int button)
        {
            return _buttonsDown.Contains(button);
        }

        /// <summary>
        /// Holds a key (by KeyCode name or key name, e.g. "w") down or lets it go.
        /// </summary>
        public static void SetKey(string name, bool down)
        {
            if (down)
            {
                _keys.Add(name.ToLowerInvariant());
            }
            else
            {
                _keys.Remove(name.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Presses a mouse button (a tap): GetMouseButtonDown answers true during the next frame.
        /// </summary>
        public static void PressMouseButton(int button)
        {
            _buttonsDown.Add(button);
        }

        internal static void EndFrame()
        {
            _buttonsDown.Clear();
        }

        internal static void Reset()
        {
            _keys.Clear();
            _buttonsDown.Clear();
            acceleration = Vector3.zero;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable fields here; Unity's Screen.width and Screen.height are
        /// read-only and report the actual window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
        Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// The setting that points the game's data folder somewhere; default ~/.zombie-racer.
        /// </summary>
        public const string DataDirVariable = "GAME_DATA_DIR";

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(DataDirVariable);
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zombie-racer");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                // Unity places streaming assets in the build's data folder; this stub puts them
                // under persistentDataPath and creates the folder on every access.
                var dir = Path.Combine(persistentDataPath, "StreamingAssets");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// From the current UI culture's English name, e.g. "Russian (Russia)" gives Russian.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !Equals(culture.Parent, culture) && !Equals(culture.Parent, CultureInfo.InvariantCulture))
                {
                    culture = culture.Parent;
                }
                SystemLanguage language;
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class SystemInfo
    {
        public static bool supportsAccelerometer
        {
            // This is always false in this stub, whereas Unity reports whether the device really
            // has an accelerometer.
            get { return false; }
        }
    }

    /// <summary>
    /// No download cache to wait for.
    /// </summary>
    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }
    }

    /// <summary>
    /// The project's layer table.
    /// </summary>
    public struct LayerMask
    {
        private static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Car", "Road_bump", "Phantom" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(_layers, layerName);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            Types = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            Types = new[] { requiredComponent, requiredComponent2 };
        }

        public Type[] Types { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is discarded here; Unity's HeaderAttribute keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are discarded here; Unity's RangeAttribute keeps them in its min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}
