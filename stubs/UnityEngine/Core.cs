// Stand-in for the Unity engine's object model, which is not on these machines: objects, components,
// transforms, messages by name, and the host calls that load, play and step a scene built in code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_iNextId;
        private readonly int m_iId = ++s_iNextId;
        private string m_sName;

        public virtual string name { get { return m_sName; } set { m_sName = value; } }

        public int GetInstanceID() { return m_iId; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = (original as GameObject ?? (original as Component).gameObject).Clone(parent);
            if (copy.activeInHierarchy) Host.Activate(copy, true);
            return original is GameObject ? copy as T : copy.GetComponent<T>();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool m_isActive = true;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Every object here starts with a RectTransform at index 0, which transform reads;
            // Unity gives a new GameObject a plain Transform.
            Attach(new RectTransform());
            Host.objects.Add(this);
            foreach (Type t in types)
            {
                AddComponent(t);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return m_isActive; } }
        public bool activeInHierarchy { get { return m_isActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public bool CompareTag(string _tag) { return tag == _tag; }

        public void SetActive(bool value)
        {
            if (m_isActive == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            m_isActive = value;
            if (before != activeInHierarchy)
            {
                Host.Activate(this, value);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeSelf) found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type));
            if (Host.isPlaying && activeInHierarchy && c is MonoBehaviour mb)
            {
                Host.Wake(mb);
            }
            return c;
        }

        private Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public static GameObject Find(string path)
        {
            string[] parts = path.Split(new[] { '/' }, 2);
            foreach (GameObject go in Host.objects)
            {
                if (parts.Length > 1)
                {
                    if (go.transform.parent != null || go.name != parts[0]) continue;
                    Transform t = go.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else if (go.name == path && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// A message that no component answers is dropped silently here; Unity's SendMessage with
        /// its default options logs an error for it.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour) Host.Call(c, methodName, value);
            }
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name + "(Clone)") { tag = tag, m_isActive = m_isActive };
            Transform t = copy.transform;
            for (int i = 1; i < components.Count; i++)
            {
                Component c = components[i].Copy();
                c.gameObject = copy;
                copy.components.Add(c);
            }
            t.SetParent(parent, false);
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Clone(t).name = transform.GetChild(i).name;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public bool CompareTag(string _tag) { return gameObject.CompareTag(_tag); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }

        internal Component Copy()
        {
            // MemberwiseClone copies fields shallowly, so a clone's reference to an object in the
            // original's hierarchy still points at the original, whereas Unity's Instantiate
            // redirects such references to the copies.
            Component c = (Component)MemberwiseClone();
            if (c is MonoBehaviour mb) mb.isAwake = mb.isStarted = false;
            return c;
        }
    }

    public class Behaviour : Component
    {
        private bool m_isEnabled = true;

        public bool enabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled == value) return;
                m_isEnabled = value;
                if (this is MonoBehaviour mb && mb.isAwake && gameObject.activeInHierarchy)
                {
                    Host.Call(this, value ? "OnEnable" : "OnDisable", null);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool isAwake, isStarted;
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_Children = new List<Transform>();
        private Transform m_Parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value); } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_Children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>
        /// Scales multiply axis by axis and ignore rotation, so under a rotated, unevenly scaled
        /// parent this differs from Unity, which takes lossyScale from the whole world matrix.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return localScale;
                Vector3 ps = m_Parent.lossyScale;
                return new Vector3(ps.x * localScale.x, ps.y * localScale.y, ps.z * localScale.z);
            }
        }

        public Vector3 position
        {
            get
            {
                if (m_Parent == null) return localPosition;
                Vector3 ps = m_Parent.lossyScale;
                return m_Parent.rotation * new Vector3(ps.x * localPosition.x, ps.y * localPosition.y, ps.z * localPosition.z) + m_Parent.position;
            }
            set
            {
                if (m_Parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 ps = m_Parent.lossyScale;
                Vector3 v = Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position);
                localPosition = new Vector3(v.x / ps.x, v.y / ps.y, v.z / ps.z);
            }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are only stored: unlike Unity, anchors and sizeDelta move or size nothing.
        /// </summary>
        public Vector2 sizeDelta, anchorMin, anchorMax;

        // Anchors sit at the parent's centre here, so the anchored position is the local one.
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Moves only when Host.Step adds its dt and goes back to 0 on Host.Clear, unlike Unity's
        /// clock, which runs on its own.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying { get { return Host.isPlaying; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // A null message throws NullReferenceException here, whereas Unity's Debug.Log prints
            // it as Null.
            Host.Log.Add(message.ToString());
            Console.WriteLine(message);
        }

        /// <summary>
        /// Unlike Unity, the warning is stored and printed as an ordinary line with a Warning:
        /// prefix.
        /// </summary>
        public static void LogWarning(object message) { Log("Warning: " + message); }
    }

    /// <summary>In memory: a clear of the scene forgets every key.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { prefs[key] = value; }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json with fields included writes public fields and public properties and
        /// skips private fields, while Unity's JsonUtility writes public and [SerializeField]
        /// fields but no properties.
        /// </summary>
        private static readonly System.Text.Json.JsonSerializerOptions s_Options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), s_Options); }
        public static T FromJson<T>(string json) { return System.Text.Json.JsonSerializer.Deserialize<T>(json, s_Options); }
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// Axes hold only what Host.SetAxis put in, with no smoothing, and an unknown name gives 0,
        /// where Unity throws an ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
    }

    public static class Resources
    {
        /// <summary>
        /// Any path yields a new empty object bearing that name; Unity returns the named built-in
        /// asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() { return new T { name = path }; }
    }

    /// <summary>A blank placeholder: nothing is drawn.</summary>
    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Nothing sounds: the clip's name is logged, so it appears in Host.Log.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { Debug.Log("Sound: " + clip.name); }
    }

    public class SpriteRenderer : Behaviour
    {
    }

    public class Collider : Behaviour
    {
    }

    public class Collision
    {
        public Collision(GameObject other) { gameObject = other; }

        public GameObject gameObject { get; private set; }
    }

    /// <summary>Flat ground: the height relative to the terrain object is 0 everywhere.</summary>
    public class Terrain : Behaviour
    {
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }

    /// <summary>Parameters kept by hash; no animation plays, the host sends the animation events.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();

        /// <summary>
        /// Not Unity's hash: the numbers differ from Unity's for the same name; for example, "a"
        /// gives 17 * 31 + 97 = 624.
        /// </summary>
        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char ch in name) hash = hash * 31 + ch;
            return hash;
        }

        public bool GetBool(int id) { return m_Params.TryGetValue(id, out object v) && (bool)v; }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public int GetInteger(int id) { return m_Params.TryGetValue(id, out object v) ? (int)v : 0; }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
    }

    /// <summary>Nothing native runs: each call is logged and kept in Host.NativeCalls.</summary>
    public class AndroidJavaClass : IDisposable
    {
        private readonly string m_sClassName;

        public AndroidJavaClass(string className) { m_sClassName = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            string call = m_sClassName + "." + methodName + "(" + string.Join(", ", args) + ")";
            Host.NativeCalls.Add(call);
            Debug.Log("Native call: " + call);
        }

        /// <summary>A real handle releases its Java reference; this one holds none and logs the release.</summary>
        public void Dispose()
        {
            Debug.Log("Native release: " + m_sClassName);
        }
    }

    /// <summary>
    /// The host's part, not Unity's API: loads the objects made in code, plays, steps frames and
    /// clears. Messages go by name through reflection, as the engine sends them.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        public static readonly List<string> NativeCalls = new List<string>();
        private static double s_dTime;
        public static bool isPlaying { get; private set; }

        /// <summary>Every line that Debug.Log printed since the scene was cleared.</summary>
        public static readonly List<string> Log = new List<string>();

        public static void Play()
        {
            isPlaying = true;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in Behaviours(go))
                {
                    if (!mb.isAwake) Wake(mb);
                }
            }
        }

        public static void Step(float dt = 0.02f)
        {
            s_dTime += dt;
            Time.time = (float)s_dTime;
            Time.deltaTime = dt;
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.activeInHierarchy) all.AddRange(Behaviours(go));
            }
            foreach (MonoBehaviour mb in all)
            {
                if (!mb.isStarted && IsLive(mb))
                {
                    mb.isStarted = true;
                    Call(mb, "Start", null);
                }
            }
            // Each frame sends only Start, Update and LateUpdate; unlike Unity there is no
            // FixedUpdate and no physics or rendering step.
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour mb in all)
                {
                    if (mb.isStarted && IsLive(mb)) Call(mb, message, null);
                }
            }
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (int i = (int)Math.Round(seconds / dt); i > 0; i--)
            {
                Step(dt);
            }
        }

        public static void SetAxis(string axisName, float value) { Input.axes[axisName] = value; }

        public static void Clear()
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (MonoBehaviour mb in Behaviours(go))
                {
                    if (mb.isAwake) Call(mb, "OnDestroy", null);
                }
            }
            objects.Clear();
            MEC.Timing.KillAll();
            isPlaying = false;
            s_dTime = 0d;
            Time.time = 0f;
            Time.deltaTime = 0f;
            PlayerPrefs.prefs.Clear();
            Input.axes.Clear();
            NativeCalls.Clear();
            Log.Clear();
        }

        internal static void Activate(GameObject go, bool on)
        {
            if (!isPlaying) return;
            foreach (MonoBehaviour mb in Behaviours(go))
            {
                if (on && !mb.isAwake) Wake(mb);
                else if (mb.isAwake && mb.enabled) Call(mb, on ? "OnEnable" : "OnDisable", null);
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf) Activate(child, on);
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            mb.isAwake = true;
            Call(mb, "Awake", null);
            if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
        }

        internal static void Call(Component target, string methodName, object value)
        {
            Type type = target.GetType();
            if (!s_Methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == methodName && m.GetParameters().Length < 2) method = m;
                    }
                }
                s_Methods[(type, methodName)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                // The script's exception is rethrown with its stack trace and stops the rest of
                // this frame's calls, whereas Unity logs an exception from a message and goes on
                // with other scripts.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static bool IsLive(MonoBehaviour mb) { return mb.enabled && mb.gameObject.activeInHierarchy; }

        private static List<MonoBehaviour> Behaviours(GameObject go)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) list.Add(mb);
            }
            return list;
        }
    }
}
