// Stand-in for the Unity engine (namespace UnityEngine): a plain object model with just the members the plugin uses, not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        internal Object CloneShallow() => (Object)MemberwiseClone();

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.Clone();
            if (original is Component c) return (T)(Object)c.gameObject.Clone().GetComponent(c.GetType());
            var copy = (T)original.CloneShallow();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original);
            Transform t = copy is GameObject go ? go.transform : ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// This one-argument overload includes inactive objects here, unlike Unity, where it finds
        /// only active ones; both overloads ignore the sort mode, while Unity sorts by instance ID
        /// when asked.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Include, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            GameObject.live.Where(go => findObjectsInactive == FindObjectsInactive.Include || go.activeSelf)
                .SelectMany(go => go.components.OfType<T>()).ToArray();

        /// <summary>
        /// Destruction takes effect at once here, while Unity defers it to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                GameObject.live.Remove(go);
                foreach (var c in go.components) c.destroyed = true;
                foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
            obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "New Game Object", params Type[] componentTypes)
        {
            this.name = name;
            transform = Attach(componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in componentTypes.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
            live.Add(this);
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>Adds the component and runs its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            // Only Awake runs here; Unity also calls OnEnable on a component added to an active
            // object.
            var component = Attach((Component)Activator.CreateInstance(type, true));
            Call(component, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal Component[] GetComponents() => components.ToArray();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        /// <summary>
        /// Only the flag changes here: no OnEnable or OnDisable runs and nothing tracks activity
        /// through the hierarchy, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Calls the method of that name on every component that has one, as a host calls Start or OnApplicationQuit.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var c in components.ToList()) Call(c, methodName);
        }

        private static void Call(object target, string methodName) =>
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);

        /// <summary>Copies the object, its components and children; references among them point at the copies.</summary>
        internal GameObject Clone()
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneInto(map);
            foreach (var component in map.Values.OfType<Component>())
                foreach (var field in AllFields(component.GetType()))
                    if (field.GetValue(component) is Object o && map.TryGetValue(o, out var mapped)) field.SetValue(component, mapped);
            return copy;
        }

        private GameObject CloneInto(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name + "(Clone)") { hideFlags = hideFlags, activeSelf = activeSelf };
            map[this] = copy;
            copy.components.Clear();
            foreach (var c in components)
            {
                var cc = (Component)c.CloneShallow();
                if (c is Transform t)
                {
                    var tt = (Transform)cc;
                    tt.children = new List<Transform>();
                    tt._parent = null;
                    copy.transform = tt;
                }
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in transform.children) child.gameObject.CloneInto(map).transform.parent = copy.transform;
            return copy;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (; type != null && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform _parent;
        /// <summary>
        /// A plain field with no link to the parent, whereas Unity's position is the world position
        /// derived through the parent chain.
        /// </summary>
        public Vector3 position;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Looks only at direct children by exact name; Unity's Find also follows paths separated
        /// by slashes.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    }

    public class RectTransform : Transform { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Max(float a, float b) => a > b ? a : b;
    }

    /// <summary>The engine's shared generator: the same seed gives the same draws; before any InitState it is unpredictable.</summary>
    public static class Random
    {
        /// <summary>
        /// Built on System.Random, so a seed yields a different sequence here than the same seed
        /// gives Unity's generator.
        /// </summary>
        private static System.Random state = new System.Random();
        public static void InitState(int seed) => state = new System.Random(seed);
        /// <summary>The maximum is excluded; an empty range gives the minimum.</summary>
        public static int Range(int minInclusive, int maxExclusive) => minInclusive >= maxExclusive ? minInclusive : state.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)state.NextDouble() * (maxInclusive - minInclusive);
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Straight lines between its keys, level before the first and after the last.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        /// <summary>
        /// Keys join with straight lines here; Unity interpolates along tangents, which
        /// Keyframe(time, value) sets flat, giving an eased curve.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
    }

    public static class Application
    {
        /// <summary>
        /// Settable and empty by default here; in Unity it is read-only and filled in by the
        /// engine.
        /// </summary>
        public static string persistentDataPath { get; set; } = "";
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Holds the text in memory rather than on the system clipboard that Unity uses.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.UIElements.Collections
{
    public static class DictionaryExtensions
    {
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue fallbackValue = default) =>
            dict.TryGetValue(key, out var value) ? value : fallbackValue;
    }
}
