// Stand-in for UnityEngine (object model, part E1): only the members the game calls. Not Unity's code.
// Objects, GameObjects with their components, Transform kept as set, and the MonoBehaviour messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in one process: every GameObject sits in one static list and
    /// holds its components with its Transform first, while Lifecycle keeps the registered
    /// MonoBehaviours sorted by execution order, then creation id. SetActive, SetParent,
    /// AddComponent, enabling and destruction all route through Lifecycle, which calls messages by
    /// reflection and tracks awoken, onEnabled and started per behaviour. Destroy only queues
    /// objects, and DestroyPending later drains that queue in batches until it stays empty.
    /// </summary>
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61,
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    /// <summary>
    /// Base of every engine object. A destroyed object, or one made before the last Player.Reset,
    /// compares equal to null.
    /// </summary>
    public class Object
    {
        internal static int generation;
        private static int nextId;
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        internal readonly int id = ++nextId;
        private readonly int born = generation;
        internal bool destroyed;
        private string _name = "";

        /// <summary>A component's name is its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && (object)c.gameObject != null ? c.gameObject.name : _name;
            set
            {
                if (this is Component c && (object)c.gameObject != null) c.gameObject.name = value;
                else _name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        internal bool Alive => !destroyed && born == generation;

        private static bool IsNull(Object o) => (object)o == null || !o.Alive;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => id;

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        /// <summary>There is one scene and it is never unloaded, so nothing to do.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Components of type T on scene objects, in creation order of their objects.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored here, so results always follow the order of GameObject.all.
            // Unity instead sorts by instance ID when given InstanceID.
            var found = new List<T>();
            foreach (GameObject go in GameObject.all)
            {
                if (!go.Alive || (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                foreach (Component c in go.components)
                    if (c is T t && c.Alive) found.Add(t);
            }
            return found.ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        internal virtual void DestroyNow() => destroyed = true;

        /// <summary>Runs the destroys asked for during the frame (and those their OnDestroy asks for).</summary>
        internal static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                    if (!IsNull(o)) o.DestroyNow();
            }
        }
    }

    /// <summary>A scene object: a Transform plus components; active unless SetActive(false).</summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted here. Unity's setter throws for a tag that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy =>
            _activeSelf && ((object)transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Activating runs Awake/OnEnable of the subtree's behaviours; deactivating runs OnDisable.</summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            Lifecycle.ActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds [RequireComponent] types first; on an object active in the hierarchy a behaviour gets
        /// Awake and OnEnable at once, otherwise when the object becomes active.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            // Only m_Type0 of each attribute is honoured. Unity also adds the second and third
            // types that a RequireComponent names.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);

            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Lifecycle.Register(mb);
                if (activeInHierarchy) Lifecycle.Activate(new List<MonoBehaviour> { mb });
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && c.Alive) return t;
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && c.Alive) return c;
            return null;
        }

        /// <summary>The first active object with that name.</summary>
        public static GameObject Find(string name)
        {
            // The name is compared whole. Unity treats a name containing '/' as a path through the
            // hierarchy.
            foreach (GameObject go in all)
                if (go.Alive && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal void CollectTree(List<GameObject> into)
        {
            into.Add(this);
            foreach (Transform child in transform.children) child.gameObject.CollectTree(into);
        }

        /// <summary>Destroys the object with its children: OnDisable, then OnDestroy, of their behaviours.</summary>
        internal override void DestroyNow()
        {
            var tree = new List<GameObject>();
            CollectTree(tree);
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in tree)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && mb.Alive) behaviours.Add(mb);
            foreach (MonoBehaviour mb in behaviours) Lifecycle.Disable(mb);
            foreach (MonoBehaviour mb in behaviours)
                if (mb.awoken) Lifecycle.Send(mb, "OnDestroy");
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
                all.Remove(go);
            }
            foreach (MonoBehaviour mb in behaviours) Lifecycle.Unregister(mb);
            transform.parent?.children.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            if (this is Transform) return; // Unity refuses to remove a Transform
            if (this is MonoBehaviour mb)
            {
                Lifecycle.Disable(mb);
                if (mb.awoken) Lifecycle.Send(mb, "OnDestroy");
                Lifecycle.Unregister(mb);
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>For a MonoBehaviour on an active object, switching runs OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.Alive)
                {
                    if (value && mb.awoken && gameObject.activeInHierarchy) Lifecycle.Enable(mb);
                    else if (!value) Lifecycle.Disable(mb);
                }
            }
        }
    }

    /// <summary>Game scripts; their messages are found by name (private or public, no parameters).</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;
        internal readonly int order;

        public MonoBehaviour() => order = Lifecycle.OrderOf(GetType());
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the object. Unity's CreateInstance also calls the new instance's
        /// Awake and OnEnable, which this stub never sends to a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>
    /// Stores local position, rotation and scale; the world values go through the parent chain.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        internal Transform() { }

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => _parent;

        public Vector3 position
        {
            get => (object)_parent == null ? localPosition : _parent.ToWorld(localPosition);
            set => localPosition = (object)_parent == null ? value : _parent.ToLocal(value);
        }

        public Quaternion rotation
        {
            get => (object)_parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>A point of this transform's local space in world space.</summary>
        private Vector3 ToWorld(Vector3 p)
        {
            Vector3 s = localScale;
            Vector3 v = localPosition + localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
            return (object)_parent == null ? v : _parent.ToWorld(v);
        }

        /// <summary>A world point in this transform's local space.</summary>
        private Vector3 ToLocal(Vector3 w)
        {
            if ((object)_parent != null) w = _parent.ToLocal(w);
            Vector3 v = Quaternion.Inverse(localRotation) * (w - localPosition);
            Vector3 s = localScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        private Vector3 LossyScale()
        {
            Vector3 s = localScale;
            if ((object)_parent == null) return s;
            Vector3 p = _parent.LossyScale();
            return new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>Re-parents; with worldPositionStays the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == _parent) return;
            bool before = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = LossyScale();
            Quaternion rot = rotation;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = (object)parent == null ? Vector3.one : parent.LossyScale();
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Lifecycle.ActiveChanged(gameObject, before);
        }
    }

    /// <summary>The live behaviours and the sending of their messages.</summary>
    internal static class Lifecycle
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static bool sorted = true;
        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static int OrderOf(Type type)
        {
            if (!orders.TryGetValue(type, out int order))
            {
                var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                orders[type] = order = attr != null ? attr.order : 0;
            }
            return order;
        }

        private static int Compare(MonoBehaviour a, MonoBehaviour b) =>
            a.order != b.order ? a.order.CompareTo(b.order) : a.id.CompareTo(b.id);

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            sorted = false;
        }

        internal static void Unregister(MonoBehaviour mb) => behaviours.Remove(mb);

        internal static void Clear() => behaviours.Clear();

        /// <summary>Calls a message (no parameters, any access) if the script defines it; exceptions are logged.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                methods[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // The return value is dropped, so the body of a message declared as an IEnumerator
                // never runs. Unity starts such a Start as a coroutine.
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                // Errors go to standard error rather than Unity's log, and the caller goes on to
                // the next behaviour.
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.onEnabled || !mb.Alive) return;
            mb.onEnabled = true;
            Send(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Send(mb, "OnDisable");
        }

        /// <summary>Awake (once) then OnEnable, in execution order, for behaviours now active in the hierarchy.</summary>
        internal static void Activate(List<MonoBehaviour> list)
        {
            list.Sort(Compare);
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.Alive || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.Alive && mb.enabled && mb.gameObject.activeInHierarchy) Enable(mb);
            }
        }

        /// <summary>Runs the activation or deactivation of a subtree whose activeInHierarchy may have changed.</summary>
        internal static void ActiveChanged(GameObject root, bool before)
        {
            bool after = root.activeInHierarchy;
            if (before == after) return;
            var tree = new List<GameObject>();
            root.CollectTree(tree);
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in tree)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && mb.Alive) list.Add(mb);
            if (after) Activate(list);
            else
                foreach (MonoBehaviour mb in list)
                    if (!mb.gameObject.activeInHierarchy) Disable(mb);
        }

        private static MonoBehaviour[] Snapshot()
        {
            if (!sorted)
            {
                behaviours.Sort(Compare);
                sorted = true;
            }
            return behaviours.ToArray();
        }

        /// <summary>Start, once, for enabled behaviours on active objects that have not started.</summary>
        internal static void StartNew()
        {
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (!mb.Alive || !mb.onEnabled || mb.started) continue;
                mb.started = true;
                Send(mb, "Start");
            }
        }

        /// <summary>A per-frame message to every started, enabled behaviour on an active object.</summary>
        internal static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Snapshot())
                if (mb.Alive && mb.onEnabled && mb.started) Send(mb, message);
        }
    }
}
