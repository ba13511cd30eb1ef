// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour and
// MonoBehaviour, with the lifecycle, activation and the editor's filling of serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        public string name { get; set; } = "";
        internal bool destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);
        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Uses the short type name, where Unity prints the full one, such as
        /// UnityEngine.GameObject.
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o, float t = 0) { if (o) { if (t > 0) Engine.QueueDestroy(o, t); else Engine.QueueDestroy(o); } }
        public static void DestroyImmediate(Object o) { if (o) Engine.DestroyNow(o); }

        /// <summary>
        /// The sort mode is ignored and only components are searched, so asking for GameObjects
        /// gives an empty array, unlike Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
            Engine.AllComponents().OfType<T>().Where(c => !(c is Component k) || k.gameObject.activeInHierarchy).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        /// <summary>
        /// Position and rotation are ignored here, while Unity places the clone at them.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is GameObject g) return Cloner.Clone(g, parent) as T;
            if (original is Component c)
            {
                var copy = Cloner.Clone(c.gameObject, parent);
                return copy.GetComponent(c.GetType()) as T;
            }
            var o = (T)Activator.CreateInstance(original.GetType(), true);
            foreach (var f in Cloner.Fields(original.GetType())) f.SetValue(o, f.GetValue(original));
            return o;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool asBuilt; // held just as the scene built it (Engine.AsBuilt)
        public Transform transform { get; }
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Every GameObject gets a RectTransform in this stub, where Unity gives a plain object
            // a Transform.
            transform = new RectTransform();
            transform.Attach(this);
            components.Add(transform);
            Engine.roots.Add(this);
            foreach (var t in types) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = transform.Descendants().Select(t => t.gameObject).Where(o => o.activeInHierarchy).ToList();
            active = value;
            foreach (var o in transform.Descendants().Select(t => t.gameObject))
            {
                bool was = before.Contains(o), now = o.activeInHierarchy;
                if (was == now) continue;
                foreach (var b in o.components.OfType<Behaviour>().ToList())
                    if (now) Engine.Enable(b); else Engine.Disable(b);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        internal Component Find(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        internal static bool CanAdd(Type t) => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface;

        // A lookup that a prefab would have answered adds what is asked for.
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>
        /// A missing component is added unless the object is marked as built, unlike Unity, which
        /// returns null.
        /// </summary>
        public Component GetComponent(Type type) => Find(type) ?? (CanAdd(type) && !asBuilt ? AddComponent(type) : null);
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (var t in transform.Descendants())
                if (t.gameObject.activeInHierarchy || includeInactive || t == transform)
                { var c = t.gameObject.Find(type); if (c != null) return c; }
            if (!CanAdd(type)) return null;
            // When nothing is found, a new child holding the component is made, where Unity
            // returns null.
            var child = new GameObject(type.Name);
            child.transform.SetParent(transform);
            return child.AddComponent(type);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            { var c = t.gameObject.Find(typeof(T)); if (c != null) return (T)(object)c; }
            // Falls back to GetComponent, which adds the component, where Unity would return null.
            return GetComponent<T>();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Descendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        GameObject owner;
        internal virtual void Attach(GameObject g) { owner = g; name = g.name; }
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)owner.GetComponentInChildren(typeof(T), includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public bool TryGetComponent<T>(out T component) { component = (T)(object)owner.Find(typeof(T)); return component != null; }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, enabledCalled;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject.activeInHierarchy) { if (value) Engine.Enable(this); else Engine.Disable(this); }
            }
        }
        internal void enabledRaw(bool value) => isEnabled = value;
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, Engine.AnyInstance).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines) if (c.Runs(routine)) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; }
        /// <summary>
        /// Runs as a coroutine in this stub, so StopAllCoroutines cancels it, which in Unity does
        /// not stop a pending Invoke.
        /// </summary>
        public void Invoke(string methodName, float time) =>
            StartCoroutine(Delayed(time, () => GetType().GetMethod(methodName, Engine.AnyInstance).Invoke(this, null)));
        static IEnumerator Delayed(float time, Action a) { yield return new WaitForSeconds(time); a(); }
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// Position and localPosition are separate stored values that never follow the parent,
        /// unlike Unity, which derives each from the other; rotation and eulerAngles are likewise
        /// unlinked.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 eulerAngles { get; set; }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this); else Engine.roots.Remove(gameObject);
            parentTransform = p;
            if (p != null) p.children.Add(this); else Engine.roots.Add(gameObject);
            if (wasActive != gameObject.activeInHierarchy)
                foreach (var o in Descendants().Select(t => t.gameObject).Where(o => o.active))
                    foreach (var b in o.components.OfType<Behaviour>().ToList())
                        if (!wasActive) Engine.Enable(b); else Engine.Disable(b);
        }

        // A child past the last one, as a prefab would have had, is added.
        public Transform GetChild(int index)
        {
            while (children.Count <= index) new GameObject("Child" + children.Count).transform.SetParent(this);
            return children[index];
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => c.name == part);
                // A missing path segment is made as a new child, where Unity's Find returns null.
                if (next == null) { next = new GameObject(part).transform; next.SetParent(t); }
                t = next;
            }
            return t;
        }
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public int GetSiblingIndex() => parentTransform?.children.IndexOf(this) ?? 0;
        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null); }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal IEnumerable<Transform> Descendants()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.Descendants()) yield return d;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }
}
