// Stand-in for the Unity player loop and the editor-made scene: the frame loop (Start, FixedUpdate,
// Update, coroutines, LateUpdate, destruction), the main-thread SynchronizationContext, and the
// filling of serialized fields the way the inspector and prefabs would have filled them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Component> all = new List<Component>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal static int pendingRequests;
        internal static readonly AutoResetEvent requestDone = new AutoResetEvent(false);
        static readonly Assembly engineAssembly = typeof(Engine).Assembly;

        /// <summary>Raised for every Debug.Log line: (type, message).</summary>
        public static event Action<LogType, string> Logged;
        internal static void Log(LogType type, string message)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            Logged?.Invoke(type, message);
        }

        /// <summary>Makes the calling thread the engine's main thread.</summary>
        public static void Init()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        }

        /// <summary>Destroys every object of the scene (before a scene is loaded anew).</summary>
        public static void Clear()
        {
            foreach (var g in roots.ToList()) DestroyNow(g);
            roots.Clear(); all.Clear(); toDestroy.Clear(); timedDestroy.Clear();
        }

        public static IEnumerable<Component> AllComponents() => all.Where(c => !c.destroyed).ToList();

        /// <summary>The scene's component of this type, found or created on a new GameObject.</summary>
        public static Component FindOrCreate(Type type)
        {
            var c = all.FirstOrDefault(x => !x.destroyed && type.IsInstanceOfType(x));
            return c ?? new GameObject(type.Name).AddComponent(type);
        }

        internal static void Added(Component c)
        {
            all.Add(c);
            if (IsAppType(c.GetType())) Fill(c, c.GetType(), c.gameObject, 0);
            if (c is Behaviour b && c.gameObject.activeInHierarchy) Enable(b);
        }

        // The app's scripts compile to Unity's Assembly-CSharp.
        internal static bool IsAppType(Type t) => t.Assembly.GetName().Name == "Assembly-CSharp";

        internal static void Enable(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy || b.enabledCalled) return;
            b.enabledCalled = true;
            Call(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            if (b is MonoBehaviour m && !m.gameObject.activeInHierarchy) m.StopAllCoroutines();
            Call(b, "OnDisable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Message(Type t, string name)
        {
            if (!messages.TryGetValue((t, name), out var m))
            {
                for (var k = t; k != null && m == null && IsAppType(k); k = k.BaseType)
                    m = k.GetMethod(name, AnyInstance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(t, name)] = m;
            }
            return m;
        }
        internal static void Call(Component c, string name)
        {
            var m = Message(c.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(c, null);
                if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static Action sceneLoad;
        internal static void QueueSceneLoad(Action load) => sceneLoad = load;
        internal static void QueueDestroy(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }
        // Destroy(o, t): destroyed once t seconds of frame time have passed, not counting the quiet frames
        // Settle runs only to make sure all has settled (so a toast can still be read after a call).
        static readonly List<(Object o, float due)> timedDestroy = new List<(Object, float)>();
        static float settleIdleTime;
        internal static void QueueDestroy(Object o, float t) => timedDestroy.Add((o, Time.time - settleIdleTime + t));
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in g.components.ToList()) DestroyComponent(c);
                g.destroyed = true;
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform); else roots.Remove(g);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.gameObject.activeInHierarchy && b.enabled) Disable(b);
            if (c is MonoBehaviour m) { m.StopAllCoroutines(); if (m.awoken) Call(m, "OnDestroy"); }
            c.destroyed = true;
            all.Remove(c);
        }

        // ---- frames ----
        public static int frameCount { get; private set; }
        internal static int userActionFrame = -1;
        /// <summary>A user's command (set/call) was given: input is seen in the next frame.</summary>
        public static void UserActed() => userActionFrame = frameCount;
        public const float FrameTime = 0.05f;

        public static void Frame()
        {
            RunPosted();
            var live = all.OfType<MonoBehaviour>().Where(Live).ToList();
            foreach (var b in live) if (!b.started && Live(b)) { b.started = true; Call(b, "Start"); }
            foreach (var b in live) if (Live(b)) Call(b, "FixedUpdate");
            foreach (var b in live) if (Live(b)) Call(b, "Update");
            foreach (var b in all.OfType<MonoBehaviour>().ToList())
            {
                foreach (var c in b.coroutines.ToList()) if (!c.done && Live(b)) c.Step();
                b.coroutines.RemoveAll(c => c.done);
            }
            foreach (var b in live) if (Live(b)) Call(b, "LateUpdate");
            foreach (var o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
            foreach (var d in timedDestroy.Where(d => d.due <= Time.time - settleIdleTime).ToList()) { timedDestroy.Remove(d); DestroyNow(d.o); }
            if (sceneLoad != null) { var load = sceneLoad; sceneLoad = null; load(); }
            frameCount++;
            Time.time += FrameTime;
            RunPosted();
        }
        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        /// <summary>Runs the action on the main thread at the next frame (from any thread).</summary>
        internal static void Post(Action action) => posted.Enqueue((_ => action(), null));

        static void RunPosted()
        {
            while (posted.TryDequeue(out var p))
                try { p.Item1(p.Item2); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs frames until no web request or posted continuation has been pending for
        /// <paramref name="quietFrames"/> frames (or the limits are reached).</summary>
        public static void Settle(int quietFrames = 100, int maxFrames = 20000, int maxSeconds = 120)
        {
            var until = DateTime.UtcNow.AddSeconds(maxSeconds);
            int quiet = 0;
            for (int i = 0; i < maxFrames && quiet < quietFrames && DateTime.UtcNow < until; i++)
            {
                bool busy = pendingRequests > 0 || !posted.IsEmpty || toDestroy.Count > 0 || sceneLoad != null;
                Frame();
                if (pendingRequests > 0) requestDone.WaitOne(5);
                quiet = busy ? 0 : quiet + 1;
                if (!busy) settleIdleTime += FrameTime;
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- the inspector's filling of serialized fields ----
        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (var k = t; k != null && k != typeof(object) && IsAppType(k); k = k.BaseType)
                foreach (var f in k.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !f.Name.Contains("k__BackingField")
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        static void Fill(object target, Type t, GameObject owner, int depth)
        {
            foreach (var f in SerializedFields(t))
            {
                if (f.GetValue(target) != null) continue;
                var v = Value(f.FieldType, f.Name, owner, depth);
                if (v != null) f.SetValue(target, v);
            }
        }

        /// <summary>Marks a GameObject that the scene holds just as it is built (a list's fixed header row, say): a lookup
        /// of a component it lacks answers null, where on others it adds one, as the prefab would have held it.</summary>
        public static GameObject AsBuilt(GameObject g) { g.asBuilt = true; return g; }

        /// <summary>A field's own part, where the editor's scene gives each field one of its own (made under
        /// <c>owner</c>); null where a field of that type names the scene's one.</summary>
        public static Func<Type, string, GameObject, Component> OwnPart = (type, name, owner) => null;

        static object Value(Type ft, string name, GameObject owner, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray && ft.GetArrayRank() == 1) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract || ft.IsInterface || ft == typeof(Component) || ft == typeof(MonoBehaviour)) return null;
                if (IsAppType(ft)) return OwnPart(ft, name, owner) ?? FindOrCreate(ft);
                var g = new GameObject(name);
                g.transform.SetParent(owner.transform);
                return ft == typeof(Transform) || ft == typeof(RectTransform) ? g.transform : g.AddComponent(ft);
            }
            if (ft == typeof(GameObject)) { var g = new GameObject(name); g.transform.SetParent(owner.transform); return g; }
            if (typeof(Object).IsAssignableFrom(ft))
                return ft.IsAbstract || ft.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(ft);
            if (depth < 7 && ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false)
                && (IsAppType(ft) || ft.Assembly == engineAssembly)
                && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null && !ft.IsGenericTypeDefinition)
            {
                var o = Activator.CreateInstance(ft);
                if (IsAppType(ft)) Fill(o, ft, owner, depth + 1);
                return o;
            }
            return null;
        }
    }
}
