// Stand-in for Unity's coroutines and yield instructions, and Instantiate's cloning of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        /// <summary>
        /// The end time comes from Time.time, which is scaled game time, unlike Unity's
        /// WaitForSecondsRealtime, which counts unscaled real time.
        /// </summary>
        public WaitForSecondsRealtime(float time) { until = Time.time + time; }
        public override bool keepWaiting => Time.time < until;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress here is only 0 or 1, and allowSceneActivation is stored but never read, unlike
        /// Unity, where progress rises while loading and a scene load with allowSceneActivation
        /// false stops at 0.9.
        /// </summary>
        public float progress => done ? 1 : 0;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { done = true; completed?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly MonoBehaviour owner;
        internal bool done;
        object waitingOn;
        int resumeFrame;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool Runs(IEnumerator e) => stack.Contains(e);

        bool Ready()
        {
            if (Engine.frameCount < resumeFrame || Time.time < resumeTime) return false;
            switch (waitingOn)
            {
                case Coroutine c when !c.done: return false;
                case CustomYieldInstruction y when y.keepWaiting: return false;
                case AsyncOperation op when !op.isDone: return false;
            }
            waitingOn = null;
            return true;
        }

        internal void Step()
        {
            while (!done && Ready())
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case CustomYieldInstruction y: waitingOn = y; resumeFrame = Engine.frameCount + 1; return;
                    case IEnumerator e: stack.Push(e); continue;
                    case Coroutine c: waitingOn = c; return;
                    case AsyncOperation op: waitingOn = op; return;
                    case WaitForSeconds w: resumeTime = Time.time + w.seconds; resumeFrame = Engine.frameCount + 1; return;
                    // WaitForEndOfFrame, WaitForFixedUpdate, null and any other value land here
                    // and resume on the next frame, unlike Unity, which resumes WaitForEndOfFrame
                    // at the end of the same frame and WaitForFixedUpdate after the next physics
                    // step.
                    default: resumeFrame = Engine.frameCount + 1; return;
                }
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    // Instantiate: a copy of the hierarchy with its components; references into the copied
    // hierarchy point at the copies, runtime listeners are not copied (as in Unity).
    static class Cloner
    {
        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (var k = t; k != null && k != typeof(Object) && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(Engine.AnyInstance | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral) yield return f;
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            copy.transform.SetParent(parent, false);
            var pairs = map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList();
            foreach (var p in pairs)
            {
                var src = (Component)p.Key; var dst = (Component)p.Value;
                var fields = Engine.IsAppType(src.GetType()) ? Engine.SerializedFields(src.GetType()) : Fields(src.GetType()).Where(f => f.DeclaringType.Assembly == typeof(Object).Assembly && f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(Behaviour) && f.DeclaringType != typeof(MonoBehaviour));
                // Unity does not serialize dictionaries: a copy keeps its own field initializer's value.
                foreach (var f in fields.Where(f => !typeof(IDictionary).IsAssignableFrom(f.FieldType))) f.SetValue(dst, Remap(f.GetValue(src), f.FieldType, map));
            }
            foreach (var p in pairs) Engine.Added((Component)p.Value);
            return copy;
        }

        static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            var c = new GameObject(g.name) { active = g.active };
            map[g] = c; map[g.transform] = c.transform;
            var rt = (RectTransform)g.transform; var crt = (RectTransform)c.transform;
            // Only size, anchored position and local position are copied here, unlike Unity's
            // Instantiate, which also copies local rotation and scale.
            crt.sizeDelta = rt.sizeDelta; crt.anchoredPosition = rt.anchoredPosition; crt.localPosition = rt.localPosition;
            foreach (var k in g.components.Where(k => !(k is Transform) && !k.destroyed))
            {
                var n = (Component)Activator.CreateInstance(k.GetType(), true);
                n.Attach(c); c.components.Add(n); map[k] = n;
                if (k is Behaviour b) ((Behaviour)n).enabledRaw(b.enabled);
            }
            foreach (var child in g.transform.children.ToList())
                Copy(child.gameObject, map).transform.SetParent(c.transform, false);
            return c;
        }

        static object Remap(object v, Type type, Dictionary<Object, Object> map)
        {
            // A fresh event is returned, so listeners set up in the Inspector are dropped as well,
            // unlike Unity, which keeps persistent listeners and drops only runtime ones.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (v is Object o) return o != null && map.TryGetValue(o, out var m) ? m : v;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var r = (Array)a.Clone();
                for (int i = 0; i < r.Length; i++) r.SetValue(Remap(r.GetValue(i), null, map), i);
                return r;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) r.Add(Remap(e, null, map));
                return r;
            }
            // A [Serializable] class of the app's is copied by value, as Unity's serialization copies it.
            if (v != null && !(v is Object) && v.GetType().IsClass && Engine.IsAppType(v.GetType()) && v.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                var r = v.GetType().GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(v.GetType()) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
                foreach (var f in Fields(v.GetType()).Where(f => !typeof(IDictionary).IsAssignableFrom(f.FieldType))) f.SetValue(r, Remap(f.GetValue(v), f.FieldType, map));
                return r;
            }
            return v;
        }
    }
}
