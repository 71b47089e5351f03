// Stand-in for the Unity engine's GameObject: a Transform, components added with
// [RequireComponent] honoured, component look-ups (also by interface), and activation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene (or, when loaded by Resources, a prefab asset that never wakes).
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _dontDestroyOnLoad;
        private Transform _transform;

        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            _isAsset = Resources.LoadingAsset;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!_isAsset)
            {
                Engine.Register(this);
            }
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return !_destroyed && _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (!_isAsset && wasActive != activeInHierarchy)
            {
                Engine.ActiveChanged(this, value);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return AddComponentInternal(type, true);
        }

        internal Component AddComponentInternal(Type type, bool withRequired)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            }
            if (withRequired)
            {
                foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (var required in require.Types)
                    {
                        if (required != null && typeof(Component).IsAssignableFrom(required) && GetComponent(required) == null)
                        {
                            AddComponentInternal(required, true);
                        }
                    }
                }
            }
            if (type == typeof(Transform))
            {
                return _transform;
            }
            if (type == typeof(RectTransform))
            {
                if (!(_transform is RectTransform))
                {
                    var rect = new RectTransform();
                    rect._gameObject = this;
                    rect.TakeOver(_transform);
                    _components[_components.IndexOf(_transform)] = rect;
                    _transform._destroyed = true;
                    _transform = rect;
                }
                return _transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            if (!_isAsset)
            {
                Serializer.InitDefaults(component);
                Engine.ComponentAdded(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Walks this object and its parents with no activity check; Unity's
            // GetComponentInParent without includeInactive skips components on inactive objects.
            for (var t = _transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Calls the method of that name on every MonoBehaviour of this object.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            // A message that no script answers passes silently here; Unity's SendMessage with its
            // default options logs an error when no receiver is found.
            foreach (var b in _components.OfType<MonoBehaviour>().ToArray())
            {
                Engine.Send(b, methodName, value);
            }
        }
    }
}
