// Stand-in for the Unity engine's player loop. Not part of Unity's API: the start program and the
// tests drive the game through it. One Step is one frame: scene switch, Start, FixedUpdate with
// the plain physics step, Update, coroutines, LateUpdate, then the destroys due.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The simulated engine: object registry, life cycle, coroutines, clock and scene switching.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Component> _components = new List<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        private static int _deferDepth;
        private static float _fixedAccumulator;
        private static string _pendingScene;
        private static AsyncOperation _pendingOperation;

        /// <summary>
        /// What each named scene holds: the builder creates the scene's objects when it loads.
        /// </summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// <summary>
        /// Unscaled seconds one frame lasts.
        /// </summary>
        public static float FrameTime = 0.02f;

        public static int FrameCount { get; private set; }

        /// <summary>
        /// Runs one frame.
        /// </summary>
        public static void Step()
        {
            FrameCount++;
            Time.BeginFrame(FrameTime);
            LoadPendingScene();
            RunStarts();
            _fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0 && _fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time._inFixedStep = true;
                try
                {
                    Call("FixedUpdate");
                    Physics.Step(_components, Time.fixedDeltaTime);
                }
                finally
                {
                    Time._inFixedStep = false;
                }
            }
            Call("Update");
            RunCoroutines();
            Call("LateUpdate");
            RunDestroys(false);
            Input.EndFrame();
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds; false if it did not within maxFrames.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }

        /// <summary>
        /// Creates objects as a scene load does: every Awake and OnEnable runs after the builder has
        /// made all of them and filled their fields.
        /// </summary>
        public static void Build(Action builder)
        {
            BeginDeferAwake();
            try
            {
                builder();
            }
            finally
            {
                EndDeferAwake();
            }
        }

        /// <summary>
        /// Quitting the application: OnApplicationQuit reaches every live script.
        /// </summary>
        public static void Quit()
        {
            // Only OnApplicationQuit is sent here; Unity, on quitting, goes on to disable and
            // destroy the scene's objects, so OnDisable and OnDestroy follow there but never
            // follow this call.
            foreach (var b in Behaviours().Where(b => b._awake))
            {
                Send(b, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// The application going to (or back from) the background.
        /// </summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours().Where(b => b._awake))
            {
                Send(b, "OnApplicationPause", paused);
            }
        }

        /// <summary>
        /// Forgets every object, coroutine, scene and loaded asset, and restarts the clock.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToArray())
            {
                go._destroyed = true;
                foreach (var c in go._components)
                {
                    c._destroyed = true;
                }
            }
            _objects.Clear();
            _components.Clear();
            _coroutines.Clear();
            _destroys.Clear();
            _pendingAwake.Clear();
            _deferDepth = 0;
            _fixedAccumulator = 0;
            _pendingScene = null;
            _pendingOperation = null;
            Scenes.Clear();
            FrameCount = 0;
            FrameTime = 0.02f;
            Time.Reset();
            Input.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            AudioListener.volume = 1;
            Resources.ClearCache();
            SceneManager.Reset();
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static IEnumerable<GameObject> Objects
        {
            get { return _objects.Where(o => !o._destroyed); }
        }

        private static MonoBehaviour[] Behaviours()
        {
            return _components.OfType<MonoBehaviour>().Where(b => !b._destroyed).ToArray();
        }

        internal static void BeginDeferAwake()
        {
            _deferDepth++;
        }

        internal static void EndDeferAwake()
        {
            if (--_deferDepth > 0)
            {
                return;
            }
            var pending = _pendingAwake.ToArray();
            _pendingAwake.Clear();
            foreach (var b in pending)
            {
                if (!b._destroyed && b.gameObject.activeInHierarchy)
                {
                    Wake(b);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            _components.Add(c);
            var b = c as MonoBehaviour;
            if (b == null)
            {
                return;
            }
            if (_deferDepth > 0)
            {
                _pendingAwake.Add(b);
            }
            else if (b.gameObject.activeInHierarchy)
            {
                Wake(b);
            }
        }

        private static void Wake(MonoBehaviour b)
        {
            if (!b._awake)
            {
                b._awake = true;
                Send(b, "Awake");
            }
            if (b._enabled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                Send(b, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var behaviours = new List<MonoBehaviour>();
            Affected(go, behaviours);
            foreach (var b in behaviours)
            {
                if (active)
                {
                    if (_deferDepth > 0)
                    {
                        _pendingAwake.Add(b);
                    }
                    else
                    {
                        Wake(b);
                    }
                }
                else if (b._awake)
                {
                    StopCoroutines(b);
                    if (b._enabled)
                    {
                        Send(b, "OnDisable");
                    }
                }
            }
        }

        private static void Affected(GameObject go, List<MonoBehaviour> found)
        {
            found.AddRange(go._components.OfType<MonoBehaviour>().Where(b => !b._destroyed));
            foreach (Transform child in go.transform)
            {
                if (child.gameObject._activeSelf)
                {
                    Affected(child.gameObject, found);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            var b = behaviour as MonoBehaviour;
            if (b == null || !b._awake || b._destroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            Send(b, b._enabled ? "OnEnable" : "OnDisable");
        }

        private static void RunStarts()
        {
            for (int round = 0; round < 100; round++)
            {
                var due = _components.OfType<MonoBehaviour>().Where(b => b._awake && !b._started && b.isActiveAndEnabled).ToArray();
                if (due.Length == 0)
                {
                    return;
                }
                foreach (var b in due)
                {
                    if (b._started || !b.isActiveAndEnabled)
                    {
                        continue;
                    }
                    b._started = true;
                    var routine = Send(b, "Start") as IEnumerator;
                    if (routine != null)
                    {
                        StartCoroutine(b, routine);
                    }
                }
            }
        }

        private static void Call(string message)
        {
            foreach (var b in Behaviours())
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>
        /// Calls a message method by name, as Unity does: the most derived declaration, of any
        /// visibility, with the arguments if it takes them.
        /// </summary>
        internal static object Send(Object target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message);
            if (method == null)
            {
                return null;
            }
            // An exception thrown inside a message method is rethrown here with its own stack
            // trace and leaves Step, so the scripts after it get no call that frame; Unity instead
            // logs such an exception and goes on calling the other scripts.
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo found;
            if (_methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (found != null)
                {
                    break;
                }
            }
            _methods[key] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co._done = true;
                return co;
            }
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines)
            {
                if (ReferenceEquals(co._owner, owner))
                {
                    co._done = true;
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (!co._done && IsReady(co))
                {
                    Advance(co);
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }

        private static bool IsReady(Coroutine co)
        {
            var wait = co._waitFor;
            if (wait == null)
            {
                return FrameCount > co._waitFrame;
            }
            var seconds = wait as WaitForSeconds;
            if (seconds != null)
            {
                return Time.time >= co._resumeAt;
            }
            var realtime = wait as WaitForSecondsRealtime;
            if (realtime != null)
            {
                return Time.realtimeSinceStartup >= co._resumeAt;
            }
            var other = wait as Coroutine;
            if (other != null)
            {
                return other._done;
            }
            var custom = wait as CustomYieldInstruction;
            if (custom != null)
            {
                return !custom.keepWaiting;
            }
            var operation = wait as AsyncOperation;
            if (operation != null)
            {
                return operation.isDone;
            }
            return FrameCount > co._waitFrame;
        }

        private static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                if (co._owner._destroyed || !co._owner.gameObject.activeInHierarchy)
                {
                    co._done = true;
                    return;
                }
                var routine = co._stack.Peek();
                if (!routine.MoveNext())
                {
                    co._stack.Pop();
                    if (co._stack.Count == 0)
                    {
                        co._done = true;
                    }
                    continue;
                }
                var current = routine.Current;
                var nested = current as IEnumerator;
                if (nested != null)
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._waitFor = current;
                co._waitFrame = FrameCount;
                if (current is WaitForSeconds)
                {
                    co._resumeAt = Time.time + ((WaitForSeconds)current)._seconds;
                }
                else if (current is WaitForSecondsRealtime)
                {
                    co._resumeAt = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)current)._seconds;
                }
                return;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, float>(obj, delay <= 0 ? float.NegativeInfinity : Time.time + delay));
        }

        private static void RunDestroys(bool all)
        {
            var due = _destroys.Where(d => all || d.Value <= Time.time).ToArray();
            _destroys.RemoveAll(d => all || d.Value <= Time.time);
            foreach (var d in due)
            {
                if (!Object.IsNull(d.Key))
                {
                    DestroyNow(d.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                var parent = go.transform.parent;
                DestroyTree(go);
                if (parent != null && !parent._destroyed)
                {
                    go.transform.SetParent(null, false);
                }
                return;
            }
            var transform = obj as Transform;
            // A Transform passed to Destroy takes its whole GameObject down here; Unity refuses to
            // destroy a Transform component, logs an error and leaves the object in place.
            if (transform != null)
            {
                DestroyNow(transform.gameObject);
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                Retire(component);
                component.gameObject._components.Remove(component);
                return;
            }
            obj._destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform)
            {
                DestroyTree(child.gameObject);
            }
            foreach (var c in go._components.ToArray())
            {
                Retire(c);
            }
            go._destroyed = true;
            _objects.Remove(go);
        }

        private static void Retire(Component c)
        {
            var b = c as MonoBehaviour;
            if (b != null && !b._destroyed && b._awake)
            {
                StopCoroutines(b);
                if (b._enabled && b.gameObject.activeInHierarchy)
                {
                    Send(b, "OnDisable");
                }
                Send(b, "OnDestroy");
            }
            c._destroyed = true;
            _components.Remove(c);
        }

        /// <summary>
        /// Asked by SceneManager.LoadSceneAsync; the switch happens at the start of the next frame.
        /// </summary>
        internal static void RequestScene(string name, AsyncOperation operation)
        {
            _pendingScene = name;
            _pendingOperation = operation;
        }

        private static void LoadPendingScene()
        {
            if (_pendingScene == null)
            {
                return;
            }
            var name = _pendingScene;
            var operation = _pendingOperation;
            _pendingScene = null;
            _pendingOperation = null;
            foreach (var root in Objects.Where(o => o.transform.parent == null && !o._dontDestroyOnLoad).ToArray())
            {
                DestroyNow(root);
            }
            Action builder;
            if (Scenes.TryGetValue(name, out builder))
            {
                Build(builder);
            }
            Time.LevelLoaded();
            operation.isDone = true;
            SceneManager.Loaded(name);
        }
    }

    /// <summary>
    /// A running coroutine; it can be yielded to wait for its end.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal object _waitFor;
        internal int _waitFrame;
        internal float _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>
    /// Derives from YieldInstruction here, whereas Unity's WaitForSecondsRealtime is a
    /// CustomYieldInstruction; the engine loop checks it by its own resume time instead of by
    /// keepWaiting.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSecondsRealtime(float time)
        {
            _seconds = time;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    /// <summary>
    /// Holds only isDone, set by the scene switch; Unity's AsyncOperation also has progress,
    /// priority, allowSceneActivation and a completed event, none of which exist here.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
