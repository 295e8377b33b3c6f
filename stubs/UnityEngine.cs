// Stand-in for the Unity engine. It is not Unity: it holds only the members that the plug-in, the
// host example and the tests call, doing their work plainly in memory. Host side only: Engine
// (reset the world, step frames) and SceneManager.content (what each scene holds when it loads).
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        internal static readonly List<Object> all = new List<Object>();
        // An asset (from a bundle, or a game prefab) is in no scene: never ticked, unseen by FindObjectOfType.
        internal bool destroyed, isAsset;
        string m_name;

        public Object() => all.Add(this);
        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }

        // As in Unity, a destroyed object equals null and is false.
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        /// <summary>
        /// Unity's Equals gives the same answers as ==, so a destroyed object's Equals(null) is
        /// true there; here Equals compares references only, so that call gives false.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Carried out at the end of the frame.
        public static void Destroy(Object obj) { if (obj) Engine.destroyQueue.Add(obj); }
        public static T FindObjectOfType<T>() where T : Object => all.OfType<T>().FirstOrDefault(Engine.InScene);
        public static T Instantiate<T>(T original) where T : Object => Engine.Copy(original, null);
        /// <summary>
        /// Keeps the original's position as a world position. Unity treats it as local to the
        /// parent, so with the parent at (10, 0, 0) and the prefab at (1, 0, 0), Unity places the
        /// copy at (11, 0, 0) and this stub places it at (1, 0, 0).
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Copy(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Engine.Copy(original, parent);
            if (copy is GameObject go)
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene m_scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_scene = SceneManager.GetActiveScene();
            transform = new Transform();
            Attach(transform);
        }
        public Transform transform { get; }
        public GameObject gameObject => this;
        public Scene scene => transform.root.gameObject.m_scene;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }
        // Runs the component's Awake.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Engine.Send(component, "Awake");
            return component;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type) => Tree().SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }
        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    // Positions are world positions; a parent's move does not carry its children.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_parent;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent => m_parent;
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches only a direct child, by exact name. Unity's Transform.Find also takes a
        /// slash-separated path such as "Arm/Hand"; here such a path finds nothing and gives null.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
        public void SetParent(Transform parent)
        {
            m_parent?.children.Remove(this);
            m_parent = parent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        // Runs the routine to its first yield now, the rest frame by frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (routine.MoveNext()) Engine.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance runs the new object's Awake and OnEnable; this one only calls the
        /// constructor, so neither of them runs.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        // Each frame step is 0.02 s of game time.
        public static float deltaTime => 0.02f;
    }

    /// <summary>Host side: the world's lifetime and its frames.</summary>
    public static class Engine
    {
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Type[] bookkeeping = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(object) };
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Ends the world: every object is destroyed at once and a new, empty scene is active.</summary>
        public static void Reset()
        {
            foreach (var o in Object.all) o.destroyed = true;
            Object.all.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            SceneManager.Reset();
        }

        /// <summary>One frame: Start once, then Update, on the scene's behaviours; then coroutines; then Destroy.</summary>
        public static void Step()
        {
            var behaviours = Object.all.OfType<MonoBehaviour>().Where(InScene).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours) Send(b, "Update");
            // Any yielded value that is not a CustomYieldInstruction waits just one frame here,
            // even an IEnumerator or a Coroutine. Unity runs a yielded IEnumerator as a nested
            // coroutine and waits for a yielded Coroutine to end.
            foreach (var c in coroutines.ToList())
                if (!c.owner || !(c.routine.Current is CustomYieldInstruction wait && wait.keepWaiting) && !c.routine.MoveNext())
                    coroutines.Remove(c);
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var o in queue)
            {
                if (o is GameObject go)
                {
                    go.transform.SetParent(null);
                    foreach (var g in go.Tree().ToList())
                    {
                        g.components.ForEach(c => c.destroyed = true);
                        g.destroyed = true;
                    }
                }
                else if (o is Component c) c.gameObject.components.Remove(c);
                o.destroyed = true;
            }
            Object.all.RemoveAll(o => o.destroyed);
        }

        /// <summary>Steps frames, in real time, until done is true or the seconds are up; says whether it is done.</summary>
        public static bool StepUntil(Func<bool> done, float seconds = 10)
        {
            for (var end = Time.realtimeSinceStartup + seconds; !done(); System.Threading.Thread.Sleep(5))
            {
                if (Time.realtimeSinceStartup > end) return false;
                Step();
            }
            return true;
        }

        internal static bool InScene(Object o)
        {
            var owner = o is Component c ? c.gameObject : o;
            return !o.destroyed && !(owner is GameObject go ? go.transform.root.gameObject : owner).isAsset;
        }

        internal static void Send(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);

        // Copies a GameObject tree with its components, or any other object, pointing references
        // inside the copied tree at the copies. The copy is in the scene.
        internal static T Copy<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<object, object>();
            Object copy;
            if (original is GameObject go)
            {
                copy = CopyTree(go, parent, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                foreach (var b in map.Values.OfType<MonoBehaviour>()) Send(b, "Awake");
            }
            else
            {
                // A Component passed to Instantiate becomes a new component on no GameObject, so
                // setting its name below throws a NullReferenceException. Unity instead copies the
                // component's whole GameObject and returns the matching component of the copy.
                map[original] = copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
            }
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { hideFlags = source.hideFlags };
            copy.transform.SetParent(parent);
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
            {
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(component);
                map[c] = component;
            }
            foreach (var child in source.transform.children.ToList()) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>
        /// Copies every instance field, including private and unserialized ones, and deep-copies
        /// class values. Unity copies only serialized fields, so listeners added with
        /// UnityEvent.AddListener and the contents of Dictionary fields reach a copy here but not
        /// in Unity.
        /// </summary>
        static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var type = source.GetType(); !bookkeeping.Contains(type); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: case string: case Delegate: return value;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
            }
            if (value.GetType().IsValueType) return value;
            var copy = memberwiseClone.Invoke(value, null);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// Throws when min is greater than max, as System.Random.Next does; Unity's Random.Range
        /// swaps the two instead.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
        /// <summary>
        /// Never returns max, because NextDouble stays below 1; Unity's float Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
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
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // The rotation whose forward is the given direction and whose up is as near world up as it can be.
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            if (f.magnitude == 0) return identity;
            var r = Vector3.Cross(Vector3.up, f).normalized;
            if (r.magnitude == 0) r = new Vector3(1, 0, 0);
            var u = Vector3.Cross(f, r);
            // The rotation matrix has the columns r, u, f.
            float trace = r.x + u.y + f.z, s;
            if (trace > 0)
            {
                s = MathF.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            s = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Shader : Object
    {
        // Only the engine's own shaders are found, never a bundle's copy.
        public static Shader Find(string name) => all.OfType<Shader>().FirstOrDefault(s => !s.destroyed && !s.isAsset && s.name == name);
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public int renderQueue;
        public Material(Shader shader) => this.shader = shader;
        public Color color { get => properties.TryGetValue("_Color", out var c) ? (Color)c : new Color(1, 1, 1); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        // Takes a PNG's size from its header; the pixels are not kept. False for other data.
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            // Unity's LoadImage also decodes JPG data and loads the pixels; here JPG data gives
            // false and no pixels are kept.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 })) return false;
            texture.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            texture.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        // Hands out a copy of the array: a change reaches the renderer only when the array is set.
        public Material[] materials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])value.Clone(); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class TrailRenderer : Renderer
    {
        public bool emitting;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        /// <summary>
        /// Sets only this system's flag; Unity's Play also plays child particle systems by default.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Collision { }

    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        // Reads the placeholder format: plain text, one asset a line, tab-separated: the kind's
        // type name, the asset's name, then for a GameObject the type names of its components,
        // for a Material its shader's name, and for another kind the type names of its parts,
        // each added to its array field of that type.
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                var parts = line.TrimEnd('\r').Split('\t');
                if (parts.Length < 2) continue;
                var kind = FindType(parts[0]);
                var rest = parts.Skip(2);
                var asset = kind == typeof(GameObject) ? NewPrefab(parts[1], rest.Select(FindType).ToArray())
                    : kind == typeof(Material) ? new Material(new Shader { name = parts[2], isAsset = true })
                    : WithParts((Object)Activator.CreateInstance(kind, true), rest.Select(FindType));
                asset.name = parts[1];
                asset.isAsset = true;
                bundle.assets.Add(asset);
            }
            return bundle;
        }
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);

        internal static GameObject NewPrefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name) { isAsset = true };
            foreach (var type in components) prefab.AddComponent(type);
            return prefab;
        }
        static Object WithParts(Object asset, IEnumerable<Type> parts)
        {
            foreach (var part in parts)
            {
                var field = asset.GetType().GetFields().First(f => f.FieldType == part.MakeArrayType());
                var old = (Array)field.GetValue(asset);
                var grown = Array.CreateInstance(part, old.Length + 1);
                old.CopyTo(grown, 0);
                grown.SetValue(Activator.CreateInstance(part), old.Length);
                field.SetValue(asset, grown);
            }
            return asset;
        }
        static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null) ?? throw new TypeLoadException(name);
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            foreach (var call in calls.ToList()) call();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Object.all.OfType<GameObject>().Where(g => !g.destroyed && !g.isAsset && g.transform.parent == null && g.m_scene.handle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        static int count = 1;
        static Scene active = new Scene { handle = 1, name = "" };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host side: what each scene holds, built when the scene loads.</summary>
        public static readonly Dictionary<string, Action> content = new Dictionary<string, Action>();

        public static Scene GetActiveScene() => active;
        // Makes the named scene active with what it holds, then raises sceneLoaded.
        public static void LoadScene(string sceneName)
        {
            active = new Scene { handle = ++count, name = sceneName };
            if (content.TryGetValue(sceneName, out var build)) build();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
        internal static void Reset()
        {
            sceneLoaded = null;
            content.Clear();
            active = new Scene { handle = ++count, name = "" };
        }
    }
}
