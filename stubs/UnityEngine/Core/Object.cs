// Stand-in for the Unity engine (UnityEngine): the object model - objects with Unity's null rule,
// Destroy at the end of the frame, Instantiate as a deep copy of a hierarchy, FindObjectsByType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        /// <summary>Every live object, in creation order.</summary>
        internal static readonly List<Object> All = new List<Object>();
        private static int _nextId;

        private string _name = "";
        internal int _id;
        internal bool _destroyed;
        internal bool _destroyQueued;

        public Object()
        {
            _id = ++_nextId;
            All.Add(this);
        }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;

        public override string ToString() => name + " (" + GetType().FullName + ")";
        /// <summary>
        /// Equality is by reference only, so a destroyed object does not equal null here, unlike
        /// Unity, whose Equals follows the same null rule as ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Takes effect at the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            // The delay t is ignored and the object always goes at the end of the frame, unlike
            // Unity, which waits t seconds first.
            if (IsNull(obj) || obj._destroyQueued) return;
            obj._destroyQueued = true;
            EngineLoop.Pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.DestroyNow(obj);
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, which moves the object to a scene that survives scene
        /// loads; EngineLoop.Reset still removes it with every other scene object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, position, rotation, parent);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, null, null, parent);

        /// <summary>
        /// The sort mode is not read.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in All.ToArray())
            {
                if (o is T t && !o._destroyed && (!(o is Component c) || c.gameObject.activeInHierarchy)
                    && (!(o is GameObject g) || g.activeInHierarchy))
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        // --- Instantiate: copy the hierarchy, remap references inside it, wake the copy ---------

        private static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                Object copy = (Object)CopyGraph(original, map, true);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
            List<GameObject> sources = new List<GameObject>();
            Collect(source.transform, sources);
            foreach (GameObject g in sources)
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and CopyGraph then deep-copies lists, dictionaries and hash sets, unlike Unity,
                // whose Instantiate copies only serialized fields.
                map[g] = ShallowCopy(g);
                foreach (Component c in g._components) map[c] = ShallowCopy(c);
            }
            foreach (GameObject g in sources)
            {
                GameObject clone = (GameObject)map[g];
                FixFields(clone, map);
                clone._components = new List<Component>();
                foreach (Component c in g._components)
                {
                    Component cc = (Component)map[c];
                    FixFields(cc, map);
                    clone._components.Add(cc);
                }
            }
            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            Transform t = root.transform;
            t._parent = null;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (root.activeInHierarchy) EngineLoop.Activated(root);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        private static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform child in t._children) Collect(child, into);
        }

        private static Object ShallowCopy(Object o)
        {
            Object copy = (Object)o.MemberwiseClone();
            copy._id = ++_nextId;
            copy._destroyQueued = false;
            if (copy is MonoBehaviour mb) { mb._awoken = false; mb._started = false; }
            All.Add(copy);
            return copy;
        }

        private static void FixFields(object target, Dictionary<object, object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)) continue;
                    object value = f.GetValue(target);
                    object copy = CopyGraph(value, map, false);
                    if (!ReferenceEquals(copy, value) || f.FieldType.IsValueType) f.SetValue(target, copy);
                }
            }
        }

        /// <summary>
        /// Objects of the copied hierarchy map to their copies, other engine objects (assets) stay
        /// shared; collections and the game's own plain classes are copied.
        /// </summary>
        private static object CopyGraph(object value, Dictionary<object, object> map, bool root)
        {
            if (value == null || value is string || value is Delegate || value is Type || value is MemberInfo) return value;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (map.TryGetValue(value, out object known)) return known;
            if (value is Object && !root) return value;
            if (type.IsValueType)
            {
                object boxed = value;
                FixFields(boxed, map);
                return boxed;
            }
            if (value is Array array)
            {
                Array a = (Array)array.Clone();
                map[value] = a;
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyGraph(array.GetValue(i), map, false), i);
                return a;
            }
            if (type.IsGenericType && (value is IList || value is IDictionary || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                object c = Activator.CreateInstance(type);
                map[value] = c;
                if (value is IDictionary d)
                {
                    foreach (DictionaryEntry e in d) ((IDictionary)c)[CopyGraph(e.Key, map, false)] = CopyGraph(e.Value, map, false);
                }
                else
                {
                    MethodInfo add = type.GetMethod("Add");
                    foreach (object item in (IEnumerable)value) add.Invoke(c, new[] { CopyGraph(item, map, false) });
                }
                return c;
            }
            if (type.Assembly == typeof(object).Assembly || (type.Namespace ?? "").StartsWith("System")) return value;
            object copy = value is Object o ? ShallowCopy(o) : MemberwiseCopy(value);
            map[value] = copy;
            FixFields(copy, map);
            return copy;
        }

        private static readonly MethodInfo Memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object MemberwiseCopy(object o) => Memberwise.Invoke(o, null);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs, unlike Unity, which also sends Awake and OnEnable to a new
        /// ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }
}
