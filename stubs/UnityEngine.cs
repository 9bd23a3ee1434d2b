// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, maths, assets and a frame loop; no picture, sound, physics or editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Gone(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) ? Gone(b) : !Gone(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Gone(o);
        internal Object Shallow() => (Object)MemberwiseClone();

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return Engine.Clone(original, parent);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Engine.Clone(original, null);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool active = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            // Only typeof(RectTransform) is read from types; Unity's constructor also adds every
            // other component type listed.
            components.Add(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            transform.gameObject = this;
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag; Unity's also calls OnEnable or OnDisable on the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            // Awake runs here even on an inactive object, and no OnEnable follows; Unity delays
            // Awake until the object is active and calls OnEnable after it.
            Engine.Call(component, "Awake");
            return component;
        }

        /// <summary>
        /// A tag that was never defined just matches nothing here, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }

        public void SendMessage(string method, object value = null)
        {
            // A method that no component has is skipped silently; Unity's SendMessage by default
            // logs an error when nothing receives it.
            foreach (Component component in components.ToList())
                Engine.Call(component, method, value == null ? null : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>()
        {
            if (!gameObject.activeInHierarchy)
                return default;
            T found = GetComponent<T>();
            foreach (Transform child in transform)
                if (found == null)
                    found = child.GetComponentInChildren<T>();
            return found;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent => parentT;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 position
        {
            // Parent scale is ignored in position and rotation here; Unity's world position also
            // applies the parents' scale.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.Inverse() * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.Inverse() * value;
        }

        public void Translate(Vector3 translation) => position += rotation * translation;

        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Attach(newParent);
            position = worldPosition;
            rotation = worldRotation;
        }

        internal void Attach(Transform newParent)
        {
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            parentT?.children.Remove(this);
            parentT?.children.Insert(0, this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin, offsetMax;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => a * -1;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        internal Quaternion Inverse() => new Quaternion(-x, -y, -z, w);

        /// <summary>Turns about the up axis only: the game's units and creeps stand on one plane.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            double half = Math.Atan2(forward.x, forward.z) / 2;
            return new Quaternion(0, (float)Math.Sin(half), 0, (float)Math.Cos(half));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp(t, 0, 1) * (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1);
            float s = 1 - Math.Abs(t);
            Quaternion q = new Quaternion(a.x * s + b.x * t, a.y * s + b.y * t, a.z * s + b.z * t, a.w * s + b.w * t);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * q.Inverse();
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }

    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class TextAsset : Object { public string text; }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Both do nothing; Unity's Animator stores the value or trigger for its state machine.
        /// </summary>
        public void SetFloat(string name, float value) { }
        public void SetTrigger(string name) { }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Always false, and PlayOneShot does nothing; in Unity, isPlaying is true while the source
        /// plays a clip.
        /// </summary>
        public bool isPlaying => false;
        public void PlayOneShot(AudioClip clip) { }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Stand-in only: registers a prefab built in code as the asset at path; it leaves the scene.</summary>
        public static void Add(string path, GameObject prefab)
        {
            Engine.Remove(prefab);
            assets[path] = prefab;
        }

        public static T Load<T>(string path) where T : Object
        {
            // A missing asset of another type gives null, as in Unity, but a missing text file
            // throws here, where Unity gives null.
            if (assets.TryGetValue(path, out Object asset) || typeof(T) != typeof(TextAsset))
                return asset as T;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.GetFiles(folder, Path.GetFileName(path) + ".*").First();
            return new TextAsset { name = path, text = File.ReadAllText(file) } as T;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>Stand-in for Unity's scene and player loop, driven by the example and the tests.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<Object, float> destroys = new Dictionary<Object, float>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();

        /// <summary>Runs one frame: Start where not yet run, Update, then the destroys that are due.</summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            List<Behaviour> live = objects.SelectMany(o => o.components.OfType<Behaviour>()).ToList();
            foreach (Behaviour b in live)
                if (Running(b) && started.Add(b))
                    Call(b, "Start");
            foreach (Behaviour b in live)
                if (Running(b) && started.Contains(b))
                    Call(b, "Update");
            foreach (KeyValuePair<Object, float> due in destroys.Where(d => d.Value <= Time.time).ToList())
            {
                destroys.Remove(due.Key);
                Kill(due.Key);
            }
        }

        /// <summary>Ends the scene: every object of it is destroyed, so that a new one can be built.</summary>
        public static void NewScene()
        {
            foreach (GameObject o in objects.ToList())
                Kill(o);
            destroys.Clear();
            started.Clear();
        }

        public static void Call(object target, string method, params object[] args)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        static bool Running(Behaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Destroy(Object obj, float t)
        {
            if (obj && (!destroys.TryGetValue(obj, out float at) || Time.time + t < at))
                destroys[obj] = Time.time + t;
        }

        static void Kill(Object obj)
        {
            if (obj.destroyed)
                return;
            // No OnDestroy is called on the destroyed behaviours, unlike Unity.
            obj.destroyed = true;
            if (obj is Component component)
                component.gameObject.components.Remove(component);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                    Kill(child.gameObject);
                go.components.ForEach(c => c.destroyed = true);
                go.transform.Attach(null);
                objects.Remove(go);
            }
        }

        internal static void Remove(GameObject go)
        {
            objects.Remove(go);
            foreach (Transform child in go.transform)
                Remove(child.gameObject);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, parent, map);
            List<Component> copies = map.Values.OfType<Component>().ToList();
            foreach (Component c in copies)
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object copy))
                            f.SetValue(c, copy);
            // Awake is called on every copy, active or not; Unity calls it only on active ones.
            copies.ForEach(c => Call(c, "Awake"));
            return clone;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = (GameObject)original.Shallow();
            go.components = new List<Component>();
            map[original] = go;
            objects.Add(go);
            foreach (Component c in original.components)
            {
                // Shallow copies share arrays, lists and other objects outside the copied
                // hierarchy with the original; Unity's Instantiate gives the clone its own copies
                // of serialized arrays and lists.
                Component copy = (Component)c.Shallow();
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            go.transform.children = new List<Transform>();
            go.transform.parentT = null;
            go.transform.Attach(parent);
            foreach (Transform child in original.transform)
                Copy(child.gameObject, go.transform, map);
            return go;
        }
    }
}
