// Stand-in for the Unity engine (UnityEngine): a plain scene of GameObjects whose components get
// Unity's Awake message when they come alive and FixedUpdate when the host calls Engine.Step. No
// renderer, no real physics: only what the mod and its host call. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Unity's Instantiate with a parent keeps the original's local position and rotation under
        /// that parent; this overload always uses zero and identity.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, Vector3.zero, Quaternion.identity, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Copy(original, position, rotation, null);

        /// <summary>Copies the object with its children and components; references inside the copy point at the copy.</summary>
        static T Copy<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // The cast limits Instantiate to GameObjects: a component passed in throws
            // InvalidCastException here, while Unity copies its whole GameObject and returns the
            // matching component.
            var source = (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            foreach (Object o in map.Values) o.Remap(map);
            copy.name = source.name + "(Clone)";
            copy.transform.parent = parent;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            scene.Add(copy);
            // Only Awake is sent to the copies; Unity would also send OnEnable and later Start,
            // and this stub never sends either.
            if (copy.activeInHierarchy)
                foreach (var pair in map) if (pair.Value is MonoBehaviour b) b.Send("Awake");
            return (T)(Object)copy;
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)source.MemberwiseClone();
            map[source] = copy;
            copy.components = new List<Component>();
            foreach (Component c in source.components)
            {
                var cc = (Component)c.MemberwiseClone();
                map[c] = cc;
                copy.components.Add(cc);
            }
            foreach (Transform child in source.transform.children) CopyHierarchy(child.gameObject, map);
            return copy;
        }

        void Remap(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType != typeof(List<Component>)) f.SetValue(this, RemapValue(f.GetValue(this), map));
        }

        static object RemapValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object c) ? c : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dictionary) copy[e.Key] = RemapValue(e.Value, map);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(RemapValue(item, map));
                return copy;
            }
            return value;
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj) timedDestroys.Add(new KeyValuePair<float, Object>(Time.fixedTime + t, obj));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                scene.Remove(go);
                foreach (Component c in go.components) c.destroyed = true;
                foreach (Transform child in go.transform.children) DestroyImmediate(child.gameObject);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }

        internal static IEnumerable<GameObject> Live() =>
            scene.Where(g => g.transform.parent == null).ToArray().SelectMany(g => g.transform.SelfAndDescendants())
                .Select(t => t.gameObject).Where(g => g.activeInHierarchy);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live().SelectMany(g => new Object[] { g }.Concat(g.components)).OfType<T>().ToArray();

        static GameObject prefabRoot;

        /// <summary>An inactive holder: what stands under it is a prefab, which copies are made from and which never runs.</summary>
        internal static Transform PrefabRoot
        {
            get
            {
                if (!prefabRoot) { prefabRoot = new GameObject("Prefabs"); prefabRoot.SetActive(false); }
                return prefabRoot.transform;
            }
        }
    }

    /// <summary>The engine's loop, which the host drives: one call is one fixed step of the world.</summary>
    public static class Engine
    {
        public static void Step()
        {
            foreach (MonoBehaviour b in Object.Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
                if (b && b.enabled) b.Send("FixedUpdate");
            Time.fixedTime += Time.fixedDeltaTime;
            foreach (var due in Object.timedDestroys.Where(d => d.Key <= Time.fixedTime + 1e-4f).ToArray())
            {
                Object.timedDestroys.Remove(due);
                Object.DestroyImmediate(due.Value);
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            scene.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag: activating an object sends no Awake to components that missed it
        /// while inactive, unlike Unity, which sends Awake the first time an object becomes active.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && c is MonoBehaviour b) b.Send("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are included here; Unity's GetComponentsInChildren and
        /// GetComponentInChildren skip inactive objects unless includeInactive is passed.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            m?.Invoke(this, null);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T));
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        /// <summary>
        /// A plain field kept apart from the hierarchy: moving a parent leaves its children where
        /// they were, unlike Unity, where position is the world position worked out through the
        /// parents.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public void SetParent(Transform p) => parent = p;

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void Rotate(Vector3 axis, float angle) => rotation = rotation * Quaternion.AngleAxis(angle, axis);

        internal IEnumerable<Transform> SelfAndDescendants() => new[] { this }.Concat(children.ToArray().SelectMany(c => c.SelfAndDescendants()));
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    /// <summary>
    /// OverlapSphere treats any collider but a SphereCollider as one point at its transform and
    /// ignores offset and scale, unlike Unity's shape tests.
    /// </summary>
    public static class Physics
    {
        /// <summary>Colliders on the mask's layers whose sphere reaches within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0
                && (c.transform.position - position).magnitude <= radius + ((c as SphereCollider)?.radius ?? 0f)).ToArray();
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly List<string> layers = new List<string> { "Base Layer" };
        /// <summary>Every state played, as "layer:state", so a host can show them (the engine's renderer would).</summary>
        public List<string> played = new List<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetBool(string name, bool value) => bools[name] = value;

        /// <summary>
        /// An unknown name is added as a new layer and its index returned, unlike Unity, which
        /// returns -1.
        /// </summary>
        public int GetLayerIndex(string layerName)
        {
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }

        public string GetLayerName(int layerIndex) => layers[layerIndex];
        /// <summary>
        /// Records the state instead of playing it; a layer of -1, which Unity takes as any layer,
        /// throws here.
        /// </summary>
        public void Play(string stateName, int layer) => played.Add(GetLayerName(layer) + ":" + stateName);
    }

    public class RuntimeAnimatorController : Object { }
    public class Material : Object { }
    public class Texture : Object { }

    public class Sprite : Object
    {
        public Texture texture { get; internal set; }
    }

    /// <summary>Reads the stand-in bundle format: a text file of "Type name" lines, one blank asset each.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                    Type type = parts.Length == 2 ? typeof(Object).Assembly.GetType("UnityEngine." + parts[0]) : null;
                    if (type == null) continue;
                    var asset = (Object)Activator.CreateInstance(type);
                    asset.name = parts[1];
                    if (asset is Sprite sprite) sprite.texture = new Texture { name = parts[1] };
                    if (asset is GameObject prefab) prefab.transform.parent = PrefabRoot;
                    bundle.assets[parts[1]] = asset;
                }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type) => assets.TryGetValue(name, out Object a) && type.IsInstanceOfType(a) ? a : null;
    }

    /// <summary>The game's resource folder: the prefab paths the mod loads, and "@prefix:name" paths through R2API's providers.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object
        {
            if (path.StartsWith("@")) return R2API.ResourcesAPI.Load(path, typeof(T)) as T;
            if (!prefabs.TryGetValue(path, out GameObject prefab) && (path == "Prefabs/Projectiles/GravSphere" || path == "Prefabs/Projectiles/MageIceBolt"))
            {
                prefabs[path] = prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
                prefab.transform.parent = Object.PrefabRoot;
                prefab.AddComponent<RoR2.Projectile.ProjectileController>();
                prefab.AddComponent<RoR2.Projectile.ProjectileDamage>();
            }
            return prefab as T;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        /// <summary>Unity's order: z, then x, then y, in degrees.</summary>
        public static Quaternion Euler(Vector3 e) => AngleAxis(e.y, Vector3.up) * AngleAxis(e.x, new Vector3(1, 0, 0)) * AngleAxis(e.z, Vector3.forward);

        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            if (f == Vector3.zero) return identity;
            float yaw = (float)(Math.Atan2(f.x, f.z) * 180.0 / Math.PI);
            float pitch = (float)(-Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) * 180.0 / Math.PI);
            return Euler(new Vector3(pitch, yaw, 0));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        public void Write(byte value) => stream.WriteByte(value);
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int position;
        public NetworkReader(byte[] buffer) { this.buffer = buffer; }
        public byte ReadByte() => buffer[position++];
    }
}
