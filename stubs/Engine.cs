// Stand-in for the core of the Unity engine (no rendering): objects and components, the lifecycle
// of behaviours found by reflection, frames, time, coroutines, prefabs and Instantiate, scenes,
// resources, input, screen, cursor and the log. Engine is the player's side: the host registers
// its scene, prefabs and resources there and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other == null ? destroyed : ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Returns the bare name; Unity's Object.ToString adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null);
        /// <summary>
        /// The rotation argument is ignored here; Unity gives the copy that rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, position);
        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.SceneObjects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components).OfType<T>().ToArray();
        }
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab, kept;
        bool active = true;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "New Game Object") : this(name, false) { }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            transform = new Transform();
            Attach(transform);
            if (!prefab) Engine.SceneObjects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activation here only runs pending Awake calls; Unity also sends OnEnable, and OnDisable
        /// when an object is deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Engine.AwakeAll(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // While a scene loads or an object is cloned, Awake is queued until building ends;
            // Unity runs Awake inside AddComponent on an active object.
            if (c is MonoBehaviour mb && !isPrefab) Engine.Added(mb);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = components.Where(c => !c.destroyed).OfType<T>().ToList();
            foreach (Transform child in transform.children)
                if (child.gameObject.activeInHierarchy) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        // Called on a copy made by Instantiate once the original's fields are copied into it.
        protected internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        public virtual bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain world position: moving a parent does not move its children here, unlike Unity.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        /// <summary>
        /// Always world forward here, because this Transform has no rotation; Unity's forward
        /// follows the object's rotation.
        /// </summary>
        public Vector3 forward => Vector3.forward;
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = parent == null ? Vector3.one : parent.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Engine.Step * timeScale;
        public static float time { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Looks only in Engine.Assets, which the host fills; Unity loads from Resources folders in
        /// the build.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Engine.Assets.TryGetValue(path, out Object o) ? o as T : null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    /// <summary>
    /// Only two keys exist here; Unity's KeyCode covers the whole keyboard, the mouse and
    /// joysticks.
    /// </summary>
    public enum KeyCode { Q, LeftShift }

    // The host sets the mouse, its buttons and the held keys before each frame.
    public static class Input
    {
        static readonly bool[] held = new bool[3], wasHeld = new bool[3];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => held[button] && !wasHeld[button];
        public static bool GetMouseButtonUp(int button) => !held[button] && wasHeld[button];
        public static bool GetKey(KeyCode key) => keys.Contains(key);

        public static void SetMouseButton(int button, bool down) => held[button] = down;
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }

        internal static void EndFrame() => Array.Copy(held, wasHeld, held.Length);

        internal static void Reset()
        {
            Array.Clear(held, 0, 3);
            Array.Clear(wasHeld, 0, 3);
            keys.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity these are read-only and report the real window size.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// Setting these only stores the value; Unity locks or hides the real cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Engine
    {
        public static float Step = 0.02f;
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal static int activeScene;
        internal static int? requestedScene;

        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int deferAwake;

        /// <summary>A GameObject kept outside the scene: no lifecycle calls, not found by Find*.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public static IEnumerable<GameObject> Objects => SceneObjects.Where(go => go.activeInHierarchy);

        public static void LoadScene(int index)
        {
            foreach (GameObject go in SceneObjects.ToList())
                if (go.transform.parent == null && !go.kept) DestroyNow(go);
            Physics.Reset();
            activeScene = index;
            deferAwake++;
            Scenes[index]();
            deferAwake--;
            FlushAwake();
        }

        /// <summary>
        /// Only Start, Update, coroutines and OnGUI run each frame here; Unity also calls
        /// FixedUpdate and LateUpdate.
        /// </summary>
        public static void Frame()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            Physics.UpdateTriggers();
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
            foreach (Coroutine co in coroutines.ToList())
                if (co.resumeAt <= Time.time) Resume(co);
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "OnGUI");
            DestroyDue();
            if (requestedScene.HasValue)
            {
                int index = requestedScene.Value;
                requestedScene = null;
                LoadScene(index);
                DestroyDue();
            }
            Time.time += Time.deltaTime;
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = Mathf.RoundToInt(seconds / Step); i < n; i++) Frame();
        }

        /// <summary>Destroys every object, kept ones too, and clears time, input and the registries.</summary>
        public static void Reset()
        {
            foreach (GameObject go in SceneObjects.ToList())
                if (go.transform.parent == null) DestroyNow(go);
            SceneObjects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            pendingAwake.Clear();
            Scenes.Clear();
            Assets.Clear();
            requestedScene = null;
            activeScene = 0;
            Time.time = 0f;
            Time.timeScale = 1f;
            Input.Reset();
            Physics.Reset();
        }

        static List<MonoBehaviour> Behaviours() =>
            SceneObjects.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>().ToList()).ToList();

        internal static void Added(MonoBehaviour mb)
        {
            if (deferAwake > 0) pendingAwake.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Awake(mb);
        }

        internal static void AwakeAll(GameObject go)
        {
            if (deferAwake > 0 || go.isPrefab) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) Awake(mb);
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) AwakeAll(child.gameObject);
        }

        static void FlushAwake()
        {
            List<MonoBehaviour> queue = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (MonoBehaviour mb in queue)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Awake(mb);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        /// <summary>Calls a lifecycle method on every awake behaviour of the object (trigger messages).</summary>
        internal static void Send(GameObject go, string method, object arg)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken && !mb.destroyed) Call(mb, method, arg);
        }

        static void Call(MonoBehaviour mb, string method, params object[] args)
        {
            MethodInfo info = Method(mb.GetType(), method, args.Length);
            if (info == null) return;
            try
            {
                info.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException;
                Debug.LogError($"{inner.GetType().Name}: {inner.Message} ({mb.GetType().Name}.{method})\n{inner.StackTrace}");
            }
        }

        // The most derived declaration wins, private ones included, as in Unity.
        static MethodInfo Method(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            }
            return methods[(type, name)] = found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy || !co.routine.MoveNext())
            {
                coroutines.Remove(co);
                return;
            }
            co.resumeAt = co.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        internal static T Clone<T>(T original, Vector3? position) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var copy = new GameObject(source.name + "(Clone)") { layer = source.layer };
            copy.SetActive(source.activeSelf);
            copy.transform.position = position ?? source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            var map = new Dictionary<Object, Object> { [source] = copy, [source.transform] = copy.transform };

            deferAwake++;
            var pairs = new List<(Component from, Component to)>();
            // Only the root's components are copied; Unity's Instantiate also clones every child
            // object.
            foreach (Component c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                Component to = copy.AddComponent(c.GetType());
                map[c] = to;
                pairs.Add((c, to));
            }
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            deferAwake--;
            if (deferAwake == 0) FlushAwake();

            if (original is GameObject) return (T)(Object)copy;
            return (T)map[original];
        }

        // Behaviours keep their serialized fields (public or [SerializeField]); engine components
        // keep all their settings. References into the copied object point at the copy.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool behaviour = from is MonoBehaviour;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (behaviour && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
                    f.SetValue(to, value);
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            to.OnCloned();
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null)) pendingDestroys.Add((obj, Time.time + delay));
        }

        static void DestroyDue()
        {
            foreach (var entry in pendingDestroys.ToList())
            {
                if (entry.due > Time.time) continue;
                pendingDestroys.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                go.transform.SetParent(null);
                SceneObjects.Remove(go);
                return;
            }
            if (obj is Component comp && !(obj is Transform))
            {
                comp.gameObject.components.Remove(comp);
                if (comp is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
            }
            obj.destroyed = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        // Loads at the end of the current frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.requestedScene = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
    }
}
