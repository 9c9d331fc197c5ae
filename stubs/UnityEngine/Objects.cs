// The engine's stand-in: objects, game objects, components and the transform hierarchy,
// written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the bare name here, while Unity's Object.ToString adds the type in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() => name;

        /// <summary>Destroyed at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object o, float t = 0f) { if (!IsNull(o)) EngineLoop.ScheduleDestroy(o, t); }
        /// <summary>
        /// Does nothing in this stub; in Unity the object is kept alive when a new scene loads
        /// instead of being destroyed with the old scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        internal virtual void OnDestroyed() { destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineLoop.objects.Add(this);
            foreach (var t in types) AddComponent(t);
        }
        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) EngineLoop.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            EngineLoop.Added(c);
            return c;
        }
        public T GetComponent<T>() where T : class
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var t = GetComponent<T>();
            if (t != null) return t;
            foreach (var ch in transform.children)
            {
                var r = ch.gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (var ch in transform.children) ch.gameObject.Collect(list, includeInactive);
        }
        /// <summary>
        /// Searches the object and each parent with no regard to active state, while Unity's
        /// GetComponentInParent without includeInactive returns components on active game objects
        /// only.
        /// </summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (gameObject.activeInHierarchy) EngineLoop.EnabledChanged(this, value);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform par;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        public Transform parent { get => par; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == par) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 wsc = lossyScale;
            bool was = gameObject.activeInHierarchy;
            par?.children.Remove(this);
            par = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = par != null ? par.lossyScale : Vector3.one;
                ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
            }
            if (was != gameObject.activeInHierarchy) EngineLoop.ActiveChanged(gameObject, !was);
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        /// <summary>
        /// Matches direct children by exact name only; Unity's Transform.Find also takes a
        /// slash-separated path and descends through the hierarchy.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        Matrix4x4 LocalMatrix => Matrix4x4.TRS(lp, lr, ls);
        public Matrix4x4 localToWorldMatrix => par == null ? LocalMatrix : par.localToWorldMatrix * LocalMatrix;
        public Vector3 position
        {
            get => par == null ? lp : par.TransformPoint(lp);
            set => lp = par == null ? value : par.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => par == null ? lr : par.rotation * lr;
            set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => par == null ? ls : Vector3.Scale(par.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (par != null) p = par.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }
}
