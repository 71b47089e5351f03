// Stand-in for the Unity engine's Resources, JsonUtility and serialization. Content data lies in
// a "Resources" folder beside the program: one JSON file per asset ("type" names the asset class;
// a file without it is a prefab: name, components by type with their fields, children) and XML or
// text files as TextAssets. Fields that refer to objects hold a Resources path, or "#A/B" for an
// object inside the same prefab.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets by path from the Resources folder; what isn't there loads as null.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly string[] _extensions = { ".json", ".xml", ".txt", ".bytes" };

        internal static bool LoadingAsset { get; private set; }

        public static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            path = path.Trim('/');
            var file = _extensions.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
            return file == null ? null : Pick(LoadFile(file), type);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(Root, path.Trim('/'));
            if (!Directory.Exists(folder))
            {
                return new T[0];
            }
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => _extensions.Contains(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Pick(LoadFile(f), typeof(T)) as T)
                .Where(a => a != null)
                .ToArray();
        }

        internal static void ClearCache()
        {
            _cache.Clear();
        }

        private static Object Pick(Object asset, Type type)
        {
            var go = asset as GameObject;
            if (go != null && type != typeof(GameObject) && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        private static Object LoadFile(string file)
        {
            Object asset;
            if (_cache.TryGetValue(file, out asset))
            {
                return asset;
            }
            var name = Path.GetFileNameWithoutExtension(file);
            if (Path.GetExtension(file) != ".json")
            {
                // Files ending in .bytes are read as text here too, and this stub's TextAsset
                // offers only text, unlike Unity's TextAsset, which also has a bytes property
                // holding the raw content.
                asset = new TextAsset(File.ReadAllText(file)) { name = name };
                _cache[file] = asset;
                return asset;
            }
            var json = JObject.Parse(File.ReadAllText(file));
            bool wasLoading = LoadingAsset;
            LoadingAsset = true;
            try
            {
                if (json["type"] != null)
                {
                    var type = Serializer.FindType((string)json["type"]);
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                    _cache[file] = asset;
                    Serializer.InitDefaults(asset);
                    Serializer.Populate(asset, json, null);
                    Engine.Send(asset, "OnEnable");
                }
                else
                {
                    var root = Serializer.BuildPrefab(json, name, out asset);
                    _cache[file] = root;
                    asset = root;
                }
            }
            finally
            {
                LoadingAsset = wasLoading;
            }
            return asset;
        }
    }

    /// <summary>
    /// Reads JSON into an object's serialized fields.
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, which ignores JSON keys that match no field and never sets
        /// properties, Populate here writes public settable properties and throws
        /// InvalidOperationException for any other unmatched key; this stub also creates
        /// MonoBehaviour and ScriptableObject types, which Unity refuses to deserialize into new
        /// instances.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            var result = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.InitDefaults(result);
            Serializer.Populate(result, JObject.Parse(json), null);
            return result;
        }
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset(string text)
        {
            _text = text;
        }

        public string text
        {
            get { return _text; }
        }
    }

    /// <summary>
    /// Unity's rules for which fields are serialized, used to read content data and to copy fields
    /// when instantiating.
    /// </summary>
    internal static class Serializer
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            Type found;
            if (_types.TryGetValue(name, out found))
            {
                return found;
            }
            found = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Object).IsAssignableFrom(t))
                .FirstOrDefault(t => t.FullName == name || t.Name == name);
            if (found == null)
            {
                throw new InvalidOperationException("Unknown asset type " + name);
            }
            _types[name] = found;
            return found;
        }

        private static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        /// <summary>
        /// Public or [SerializeField] instance fields of serializable types; for the engine's own
        /// components every field but the bookkeeping of its base classes.
        /// </summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly)
                    {
                        continue;
                    }
                    if (IsEngineType(t) && !f.IsPublic)
                    {
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            yield return f;
                        }
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            var element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }
            return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                && (t.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(t)) && !t.IsGenericType;
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetElementType();
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }
            return null;
        }

        private static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>
        /// Serialized arrays, lists and plain classes are never null in Unity: fills them empty.
        /// </summary>
        internal static void InitDefaults(object target)
        {
            InitDefaults(target, 0);
        }

        private static void InitDefaults(object target, int depth)
        {
            if (depth > 7 || IsEngineType(target.GetType()))
            {
                return;
            }
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t == typeof(string) || f.GetValue(target) != null)
                {
                    continue;
                }
                object value = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                if (ElementType(t) == null)
                {
                    InitDefaults(value, depth + 1);
                }
                f.SetValue(target, value);
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(source.GetType()))
            {
                f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map));
            }
        }

        private static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null || type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return value;
            }
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var element = ElementType(type);
            if (type.IsArray)
            {
                var source = (Array)value;
                var copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(Copy(source.GetValue(i), element, map), i);
                }
                return copy;
            }
            if (element != null)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(Copy(item, element, map));
                }
                return list;
            }
            var result = New(type);
            CopyFields(value, result, map);
            return result;
        }

        internal static void Populate(object target, JObject json, GameObject prefab)
        {
            var fields = Fields(target.GetType()).ToList();
            foreach (var property in json.Properties())
            {
                if (property.Name == "type")
                {
                    continue;
                }
                var field = fields.FirstOrDefault(f => f.Name == property.Name);
                if (field != null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, prefab));
                    continue;
                }
                var setter = target.GetType().GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (setter == null || !setter.CanWrite)
                {
                    throw new InvalidOperationException("No serialized field " + property.Name + " in " + target.GetType());
                }
                setter.SetValue(target, Convert(property.Value, setter.PropertyType, prefab));
            }
        }

        private static object Convert(JToken token, Type type, GameObject prefab)
        {
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Reference((string)token, type, prefab);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, token.Value<long>());
            }
            if (type.IsPrimitive || type == typeof(string))
            {
                return token.ToObject(type);
            }
            var element = ElementType(type);
            if (element != null)
            {
                var items = ((JArray)token).Select(t => Convert(t, element, prefab)).ToArray();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Length);
                    Array.Copy(items, array, items.Length);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items)
                {
                    list.Add(item);
                }
                return list;
            }
            var result = New(type);
            Populate(result, (JObject)token, prefab);
            return result;
        }

        private static Object Reference(string path, Type type, GameObject prefab)
        {
            if (path.StartsWith("#"))
            {
                var t = prefab.transform;
                foreach (var part in path.Substring(1).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    t = t.Find(part);
                    if (t == null)
                    {
                        throw new InvalidOperationException("No object " + path + " in prefab " + prefab.name);
                    }
                }
                return PickOn(t.gameObject, type);
            }
            var asset = Resources.Load(path, typeof(Object));
            var go = asset as GameObject;
            return go != null ? PickOn(go, type) : (type.IsInstanceOfType(asset) ? asset : null);
        }

        private static Object PickOn(GameObject go, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return go;
            }
            return go.GetComponent(type);
        }

        /// <summary>
        /// Makes the prefab's objects and components first, then fills the fields, so that
        /// references inside the prefab can be resolved.
        /// </summary>
        internal static GameObject BuildPrefab(JObject json, string name, out Object asset)
        {
            var filling = new List<KeyValuePair<Component, JObject>>();
            var root = BuildObject(json, filling);
            root.name = (string)json["name"] ?? name;
            asset = root;
            foreach (var pair in filling)
            {
                Populate(pair.Key, pair.Value, root);
            }
            return root;
        }

        private static GameObject BuildObject(JObject json, List<KeyValuePair<Component, JObject>> filling)
        {
            var go = new GameObject((string)json["name"] ?? "GameObject");
            go.layer = (int?)json["layer"] ?? 0;
            go._activeSelf = (bool?)json["active"] ?? true;
            if (json["localPosition"] != null)
            {
                go.transform.localPosition = (Vector3)Convert(json["localPosition"], typeof(Vector3), null);
            }
            if (json["localEulerAngles"] != null)
            {
                go.transform.localEulerAngles = (Vector3)Convert(json["localEulerAngles"], typeof(Vector3), null);
            }
            if (json["localScale"] != null)
            {
                go.transform.localScale = (Vector3)Convert(json["localScale"], typeof(Vector3), null);
            }
            foreach (JObject c in (JArray)json["components"] ?? new JArray())
            {
                var type = FindType((string)c["type"]);
                var component = go.GetComponent(type);
                if (component == null || component.GetType() != type)
                {
                    component = go.AddComponent(type);
                }
                Serializer.InitDefaults(component);
                filling.Add(new KeyValuePair<Component, JObject>(component, c));
            }
            foreach (JObject child in (JArray)json["children"] ?? new JArray())
            {
                BuildObject(child, filling).transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
