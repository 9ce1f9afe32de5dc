// Stands in for the Unity engine: objects, the GameObject/Transform tree, components, MonoBehaviour
// messages, coroutines and the player loop (PlayerLoop is the host's own API, not Unity's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null || o.destroyed);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) {
            if (obj) PlayerLoop.pendingDestroy.Add(obj);
        }
        internal virtual void DestroyNow() => destroyed = true;

        public static T Instantiate<T>(T original) where T : Object {
            var src = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate needs a GameObject or a Component");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = Clone(src, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            PlayerLoop.roots.Add(copy);
            copy.AwakeTree();
            return (T)map[original];
        }

        static GameObject Clone(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name, src.transform.GetType(), false) { active = src.active };
            map[src] = go;
            foreach (var c in src.components)
                map[c] = c is Transform ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in src.transform) Clone(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
            // Fields whose type derives from UnityEventBase are not copied, so the clone keeps the
            // events its constructor made, without the original's persistent listeners; Unity
            // copies those listeners.
            for (var t = src.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static object Remap(object v, Dictionary<Object, Object> map) {
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is Array a) {
                var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Remap(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList list && v.GetType().IsGenericType) {
                var r = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) r.Add(Remap(e, map));
                return r;
            }
            // Any other value is returned as it is, so a plain serializable class instance is
            // shared by the original and the clone, while Unity gives the clone its own copy.
            return v;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name) : this(name, typeof(Transform), true) { }
        internal GameObject(string name, Type transformType, bool inScene) {
            this.name = name;
            transform = (Transform)Attach((Component)Activator.CreateInstance(transformType, true));
            if (inScene) PlayerLoop.roots.Add(this);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);
        internal bool inScene {
            get {
                var t = transform;
                while (t.parentT is not null) t = t.parentT;
                return PlayerLoop.roots.Contains(t.gameObject);
            }
        }

        public void SetActive(bool value) {
            if (active == value) return;
            active = value;
            if (value) AwakeTree(); else PlayerLoop.StopDeadCoroutines();
        }

        internal void AwakeTree() {
            if (!activeInHierarchy || !inScene) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour m && !m.awoken && !m.destroyed) m.RunAwake();
            foreach (Transform child in transform) child.gameObject.AwakeTree();
        }

        internal Component Attach(Component c) {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour m) PlayerLoop.behaviours.Add(m);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            bool isTransform = typeof(Transform).IsAssignableFrom(type);
            if (isTransform || type.IsDefined(typeof(DisallowMultipleComponent), true)) {
                var had = GetComponent(type);
                if (had is not null) return had;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) is null) AddComponent(r.m_Type0);
            if (isTransform) return transform.ReplaceWith(type);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour m && activeInHierarchy && inScene) m.RunAwake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() =>
            activeInHierarchy ? Tree(false).SelectMany(g => g.components.OfType<T>()).FirstOrDefault() : default;
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            (includeInactive || activeInHierarchy ? Tree(includeInactive) : Enumerable.Empty<GameObject>())
                .SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Tree(bool all) {
            yield return this;
            foreach (Transform c in transform)
                if (all || c.gameObject.active)
                    foreach (var g in c.gameObject.Tree(all)) yield return g;
        }

        /// <summary>
        /// Only the name is matched, so a slash-separated path finds nothing unless an object is
        /// named that way; Unity's GameObject.Find also walks such a path.
        /// </summary>
        public static GameObject Find(string name) =>
            PlayerLoop.roots.ToArray().Where(r => r.active).SelectMany(r => r.Tree(false)).FirstOrDefault(g => g.name == name);

        internal override void DestroyNow() {
            if (destroyed) return;
            foreach (Transform c in transform) c.gameObject.DestroyNow();
            foreach (var c in components) {
                c.destroyed = true;
                if (c is MonoBehaviour m) PlayerLoop.behaviours.Remove(m);
            }
            transform.Detach();
            destroyed = true;
        }
    }

    public class Component : Object {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow() {
            if (destroyed) return;
            if (this is Transform) { Debug.LogError("Can't destroy Transform component of " + go.name); return; }
            go.components.Remove(this);
            if (this is MonoBehaviour m) PlayerLoop.behaviours.Remove(m);
            destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 position => TransformPoint(Vector3.zero);
        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        Quaternion worldRotation => parentT is null ? m_LocalRotation : parentT.worldRotation * m_LocalRotation;
        Vector3 lossyScale => parentT is null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale);

        public Transform Find(string n) {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.go.name == part)) is null) return null;
            return t;
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            if (ReferenceEquals(parent, parentT)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = worldRotation;
            bool scene = go.inScene;
            Detach();
            parentT = parent;
            if (parent is null) { if (scene) PlayerLoop.roots.Add(go); } else parent.children.Add(this);
            if (worldPositionStays && parent is not null) {
                m_LocalPosition = parent.InverseTransformPoint(wp);
                m_LocalRotation = Quaternion.Inverse(parent.worldRotation) * wr;
                m_LocalScale = Div(ws, parent.lossyScale);
            } else if (worldPositionStays) {
                (m_LocalPosition, m_LocalRotation, m_LocalScale) = (wp, wr, ws);
            }
            go.AwakeTree();
        }

        internal void Detach() {
            if (parentT is null) PlayerLoop.roots.Remove(go); else parentT.children.Remove(this);
            parentT = null;
        }

        public void SetAsLastSibling() {
            if (parentT is null) { if (PlayerLoop.roots.Remove(go)) PlayerLoop.roots.Add(go); }
            else { parentT.children.Remove(this); parentT.children.Add(this); }
        }
        public int GetSiblingIndex() => parentT is null ? Math.Max(0, PlayerLoop.roots.IndexOf(go)) : parentT.children.IndexOf(this);

        public Vector3 TransformPoint(Vector3 p) {
            var v = m_LocalRotation * Vector3.Scale(p, m_LocalScale) + m_LocalPosition;
            return parentT is null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p) {
            if (parentT is not null) p = parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
        }
        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        internal Transform ReplaceWith(Type type) {
            var t = (Transform)Activator.CreateInstance(type, true);
            (t.m_LocalPosition, t.m_LocalRotation, t.m_LocalScale) = (m_LocalPosition, m_LocalRotation, m_LocalScale);
            (t.parentT, t.children) = (parentT, children);
            foreach (var c in children) c.parentT = t;
            if (parentT is not null) parentT.children[parentT.children.IndexOf(this)] = t;
            t.go = go;
            go.components[go.components.IndexOf(this)] = t;
            go.transform = t;
            destroyed = true;
            return t;
        }
    }

    public sealed class RectTransform : Transform {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// The rect is always centred on the origin and sized by sizeDelta alone, as if the pivot
        /// were (0.5, 0.5) and all anchors met at one point. Unity derives it from anchors and
        /// pivot. SetSizeWithCurrentAnchors below likewise just writes sizeDelta.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// anchoredPosition is only localPosition's x and y here, without the offset that Unity
        /// adds for anchors and pivot.
        /// </summary>
        public Vector2 anchoredPosition {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    public class Behaviour : Component {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour {
        internal const int AwakeMsg = 0, UpdateMsg = 1, QuitMsg = 2;
        /// <summary>
        /// Only these three messages are ever called. Start, OnEnable, OnDisable, OnDestroy,
        /// LateUpdate and Unity's other messages never run here, and setting enabled or SetActive
        /// sends nothing beyond Awake.
        /// </summary>
        static readonly string[] messageNames = { "Awake", "Update", "OnApplicationQuit" };
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        internal bool awoken;

        internal MethodInfo Message(int id) {
            var type = GetType();
            if (!messages.TryGetValue(type, out var found))
                messages[type] = found = messageNames.Select(n => FindMessage(type, n)).ToArray();
            return found[id];
        }

        static MethodInfo FindMessage(Type t, string n) {
            for (; t != typeof(MonoBehaviour); t = t.BaseType) {
                var m = t.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal void Send(int id) {
            var m = Message(id);
            if (m != null) PlayerLoop.Safe(() => m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null));
        }

        internal void RunAwake() {
            awoken = true;
            Send(AwakeMsg);
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (!go.activeInHierarchy || !go.inScene) {
                Debug.LogError($"Coroutine couldn't be started because the game object '{go.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            c.Step();
            if (!c.done) PlayerLoop.coroutines.Add(c);
            return c;
        }
    }

    public sealed class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public sealed class Coroutine {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal readonly int startFrame = PlayerLoop.frame;
        internal bool done;
        Func<bool> ready;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs until the next yield that waits; nested enumerators run at once.
        internal void Step() {
            try {
                if (ready != null && !ready()) return;
                ready = null;
                while (stack.Count > 0) {
                    var top = stack.Peek();
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    switch (top.Current) {
                        case IEnumerator e: stack.Push(e); continue;
                        case WaitForSeconds w: float end = Time.time + w.seconds; ready = () => Time.time >= end; return;
                        case WaitUntil u: ready = u.predicate; return;
                        case WWW w: ready = () => w.isDone; return;
                        case Coroutine c: ready = () => c.done; return;
                        default: return;
                    }
                }
            } catch (Exception e) {
                Debug.LogError(e);
                stack.Clear();
            }
            done = true;
        }
    }

    public static class PlayerLoop {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int frame;
        static MainContext context;

        public static bool quitRequested { get; internal set; }

        public static void Install() {
            context ??= new MainContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void RunFrame(float deltaTime) {
            Install();
            frame++;
            // deltaTime is used as given, with no upper cap, while Unity limits it to
            // Time.maximumDeltaTime.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.BeginFrame();
            while (context.TryTake(out var work)) Safe(work);
            foreach (var m in behaviours.ToArray())
                if (m.Message(MonoBehaviour.UpdateMsg) != null && m.awoken && !m.destroyed && m.enabled && m.gameObject.activeInHierarchy)
                    m.Send(MonoBehaviour.UpdateMsg);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.startFrame != frame) {
                    if (Alive(c.owner)) c.Step(); else c.done = true;
                }
            coroutines.RemoveAll(c => c.done);
            foreach (var o in pendingDestroy.ToArray()) o.DestroyNow();
            pendingDestroy.Clear();
            Input.EndFrame();
        }

        static bool Alive(MonoBehaviour m) => !m.destroyed && m.gameObject.activeInHierarchy;

        internal static void StopDeadCoroutines() {
            foreach (var c in coroutines) if (!Alive(c.owner)) c.done = true;
        }

        internal static void Safe(Action action) {
            try { action(); } catch (Exception e) { Debug.LogError(e); }
        }

        sealed class MainContext : SynchronizationContext {
            readonly Thread main;
            readonly Queue<Action> queue = new Queue<Action>();
            public MainContext(Thread main) => this.main = main;

            public override void Post(SendOrPostCallback d, object state) {
                lock (queue) queue.Enqueue(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state) {
                if (Thread.CurrentThread == main) { d(state); return; }
                ExceptionDispatchInfo error = null;
                using var done = new ManualResetEventSlim();
                Post(_ => {
                    try { d(state); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); }
                }, null);
                done.Wait();
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;

            internal bool TryTake(out Action action) {
                lock (queue) return queue.TryDequeue(out action);
            }
        }
    }
}
