// Stands in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour (messages, activation cascade, component search).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true, asset;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.go = this;
            components.Add(m_Transform);
            EngineRuntime.objects.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws a UnityException when a tag
        /// that is not defined in its Tag Manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => activeSelfRaw;
        public bool activeInHierarchy
        {
            get { for (var t = m_Transform; t != null; t = t.parentRaw) if (!t.go.activeSelfRaw) return false; return true; }
        }
        internal bool IsAsset { get { var t = m_Transform; while (t.parentRaw != null) t = t.parentRaw; return t.go.asset; } }
        // Live: in the scene (not a prefab asset), active in hierarchy and not destroyed: it receives messages.
        internal bool Live => !destroyed && activeInHierarchy && !IsAsset;

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            bool was = Live;
            activeSelfRaw = value;
            Transition(this, was);
        }

        internal static void Transition(GameObject go, bool wasLive)
        {
            bool now = go.Live;
            if (now && !wasLive) Activate(go);
            else if (!now && wasLive) Deactivate(go);
        }

        // Awake (once) and OnEnable for every component of a subtree that has just become live.
        internal static void Activate(GameObject go)
        {
            if (!go.Live) return;
            foreach (var c in go.components.ToArray()) (c as MonoBehaviour)?.Wake();
            foreach (var t in go.m_Transform.children.ToArray()) if (t.go.activeSelfRaw) Activate(t.go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray()) (c as MonoBehaviour)?.Sleep();
            foreach (var t in go.m_Transform.children.ToArray()) if (t.go.activeSelfRaw) Deactivate(t.go);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            if (type == typeof(RectTransform)) { if (!(m_Transform is RectTransform)) SwapToRect(); return m_Transform; }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent: cannot add " + type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            var c = AddComponentRaw(type);
            // While LoadScene is building the scene, Awake and OnEnable wait until the build has
            // finished, unlike Unity, where AddComponent on an active object calls Awake before it
            // returns.
            if (!EngineRuntime.loading) (c as MonoBehaviour)?.Wake();
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineRuntime.behaviours.Add(mb);
                if (EngineRuntime.loading) { mb.pending = true; EngineRuntime.pendingAwake.Add(mb); }
            }
            return c;
        }

        // Unity replaces the Transform by a RectTransform; the old one keeps the hierarchy lists.
        void SwapToRect()
        {
            var old = m_Transform;
            var r = new RectTransform { go = this };
            r.CopyFrom(old);
            if (old.parentRaw != null) old.parentRaw.children[old.parentRaw.children.IndexOf(old)] = r;
            foreach (var ch in r.children) ch.parentRaw = r;
            components[0] = r;
            m_Transform = r;
            old.destroyed = true;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }

        // Depth-first, self first; inactive objects skipped unless asked.
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                yield return g;
                var ch = g.m_Transform.children;
                for (int i = ch.Count - 1; i >= 0; i--) if (includeInactive || ch[i].go.activeSelfRaw) stack.Push(ch[i].go);
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var g in Subtree(includeInactive)) foreach (var c in g.components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            foreach (var g in Subtree(includeInactive)) foreach (var c in g.components) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.parentRaw)
                if (includeInactive || t.go.activeInHierarchy) foreach (var c in t.go.components) if (c is T r) return r;
            return default;
        }

        // "Name" anywhere, "A/B" a B whose parent is A, "/A/B" from a root; active objects only.
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var g in EngineRuntime.Walk(true)) if (PathMatches(g, parts, rooted)) return g;
            return null;
        }

        internal static bool PathMatches(GameObject g, string[] parts, bool rooted)
        {
            var t = g.m_Transform;
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parentRaw)
                if (t == null || t.go.name != parts[i]) return false;
            return !rooted || t == null;
        }

        /// <summary>
        /// A tag that is not defined just finds nothing here and gives null (or an empty array
        /// below), unlike Unity, which throws a UnityException for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var g in EngineRuntime.Walk(true)) if (g.tag == tag) return g; return null; }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var g in EngineRuntime.Walk(true)) if (g.tag == tag) l.Add(g);
            return l.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; (this as MonoBehaviour)?.EnabledChanged(); }
        }
        public bool isActiveAndEnabled => m_Enabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awakened, started, enabledSent, pending;
        Messages msgs;
        internal Messages Msgs => msgs ?? (msgs = Messages.For(GetType()));

        internal void Wake()
        {
            if (destroyed || pending || !go.Live) return;
            if (!awakened) { awakened = true; Call(Msgs.Awake); if (destroyed || !go.Live) return; }
            if (enabled && !enabledSent) { enabledSent = true; Call(Msgs.OnEnable); }
        }

        // The object left the live scene: OnDisable and its coroutines stop (as Unity on deactivation).
        internal void Sleep()
        {
            if (enabledSent) { enabledSent = false; Call(Msgs.OnDisable); }
            Coroutines.StopAll(this);
        }

        internal void EnabledChanged()
        {
            if (!awakened || pending || destroyed || !go.Live) return;
            if (enabled && !enabledSent) { enabledSent = true; Call(Msgs.OnEnable); }
            else if (!enabled && enabledSent) { enabledSent = false; Call(Msgs.OnDisable); }
        }

        internal void Call(MethodInfo m)
        {
            if (m == null) return;
            try { if (m.Invoke(this, null) is IEnumerator e) StartCoroutine(e); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
        public void StopCoroutine(IEnumerator routine) => Coroutines.StopRoutine(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        internal sealed class Messages
        {
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
            public MethodInfo Awake, Start, Update, OnEnable, OnDisable, OnDestroy;

            public static Messages For(Type t)
            {
                lock (cache)
                {
                    if (cache.TryGetValue(t, out var m)) return m;
                    m = new Messages { Awake = Find(t, "Awake"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                        OnEnable = Find(t, "OnEnable"), OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy") };
                    return cache[t] = m;
                }
            }

            static MethodInfo Find(Type t, string name)
            {
                for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
        }
    }
}
