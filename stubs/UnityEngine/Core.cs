// Stand-in for Unity's engine core (Unity is not available here): objects, game objects, components,
// transforms, attributes, logging, time, input, screen, application, player prefs and resources.
// Only the members the project's scripts call, plus the host-facing parts the host (example/) needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the core of the UnityEngine API on top of the static Engine loop: game objects,
    /// components and transforms register with Engine and set off its Awake handling, while time,
    /// input, preferences and resources are static state that the host feeds or reads. A destroyed
    /// Object compares equal to null, so scripts' null checks treat it as gone. PlayerPrefs reads
    /// its JSON file lazily on first use and writes it in Save, which Quit also calls. Resources
    /// builds each asset from a JSON file once per folder and returns the cached array after that.
    /// </summary>
    public class Object
    {
        string m_Name = "";
        internal bool destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, null, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, position, rotation);
        }

        public static void Destroy(Object obj) { Engine.DestroyLater(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in Engine.LiveObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is T t) result.Add(t);
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true, isPrefab, dontDestroy;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Engine.Register(this);
            // Every new game object here starts with a RectTransform, where Unity's constructor
            // adds a plain Transform, so transform and GetComponent<Transform> return that
            // RectTransform.
            AddComponent<RectTransform>();
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            // Only Awake is run on activation here; Unity also sends OnEnable, and OnDisable on
            // deactivation, which this stub never does.
            if (!was && activeInHierarchy) Engine.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.m_GameObject = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return transform.GetComponent<T>(); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }
        public bool CompareTag(string tag) { return this.tag == tag; }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_GameObject.tag == tag; }

        public T GetComponent<T>()
        {
            foreach (var c in m_GameObject.components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) result.Add(x);
            foreach (var child in t.children) Collect(child, includeInactive, result);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable when enabled changes.
        /// </summary>
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
        public void StopAllCoroutines() { Engine.StopCoroutines(this); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        internal static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type); }
    }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            m_Parent?.children.Remove(this);
            m_Parent = p;
            p?.children.Add(this);
            // Only position and rotation are kept; Unity also adjusts localScale so that the world
            // scale stays the same.
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (p != null && gameObject.activeInHierarchy) Engine.AwakeHierarchy(gameObject);
        }

        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(m_LocalRotation) * ((m_Parent == null ? p : m_Parent.InverseTransformPoint(p)) - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo == null ? translation : relativeTo.rotation * translation;
        }
        public void Rotate(Vector3 eulers) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    // Attributes: inspector and editor hints, no behaviour at run time. No AttributeUsage limit (SerializeField sits on a property).
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class ExecuteInEditMode : Attribute { }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        static void Write(string level, object message)
        {
            lock (Console.Out) Console.WriteLine("[" + level + "] " + message);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public enum KeyCode { C = 99, F = 102 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3];
        internal static Vector3 lastMouse, mouseDelta;

        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
        public static float GetAxis(string axisName)
        {
            // Every other axis name reads 0 here, including axes such as Horizontal that Unity
            // defines by default.
            return axisName == "Mouse X" ? mouseDelta.x * 0.1f : axisName == "Mouse Y" ? mouseDelta.y * 0.1f : 0;
        }

        // Host-facing: feed a key press or a mouse button change for the next frame.
        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static void SetMouseButton(int button, bool down)
        {
            if (down && !buttons[button]) buttonsDown[button] = true;
            buttons[button] = down;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    // The host's screen: 1920x1080.
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Only stored here: the loop steps whenever the host calls Step, where Unity uses this
        /// value to cap the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath { get; internal set; } = Directory.GetCurrentDirectory();
        public static NetworkReachability internetReachability
        {
            get
            {
                // Any non-loopback interface that is up counts as a local network, so
                // ReachableViaCarrierDataNetwork never comes back here, unlike Unity on a phone
                // using mobile data.
                bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return up ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }
        public static void Quit()
        {
            PlayerPrefs.Save();
            // Only a flag is set here and frames keep running until the host stops stepping, where
            // Unity ends the player.
            Engine.QuitRequested = true;
        }
    }

    // Kept as JSON in <dataPath>/PlayerPrefs.json, so it lasts between runs.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string FilePath { get { return Path.Combine(Application.dataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return prefs;
            }
        }
        internal static void Unload() { prefs = null; }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static string GetString(string key) { return Prefs.TryGetValue(key, out var v) ? v : ""; }
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs));
        }
    }

    // Assets are JSON files under Resources/<path>/ beside the program: {"type": "<ScriptableObject class>", fields...};
    // a Sprite field holds the name of a blank placeholder sprite. Loaded once, then the same instances are returned.
    public static class Resources
    {
        static readonly Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>();
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new SpriteConverter() },
        };

        public static Object[] LoadAll(string path)
        {
            if (loaded.TryGetValue(path, out var cached)) return cached;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var assets = new List<Object>();
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(f => f))
                {
                    var json = JObject.Parse(File.ReadAllText(file));
                    var typeName = (string)json["type"];
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
                    var asset = ScriptableObject.CreateInstance(type);
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    JsonConvert.PopulateObject(json.ToString(), asset, settings);
                    assets.Add(asset);
                }
            return loaded[path] = assets.ToArray();
        }

        // Host-facing: the blank placeholder sprite of that name (one instance per name).
        public static Sprite GetSprite(string name)
        {
            if (name == null) return null;
            if (!sprites.TryGetValue(name, out var s)) sprites[name] = s = new Sprite(name);
            return s;
        }

        class SpriteConverter : JsonConverter<Sprite>
        {
            public override Sprite ReadJson(JsonReader reader, Type objectType, Sprite existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return GetSprite(reader.Value as string);
            }
            public override void WriteJson(JsonWriter writer, Sprite value, JsonSerializer serializer) { writer.WriteValue(value?.name); }
        }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // DBmanager imports this namespace but uses nothing from it.
    public class LocalUser { }
}
