// The engine's stand-in: the player loop (Awake, OnEnable, Start, Update, coroutines, LateUpdate,
// OnGUI, OnDisable, OnDestroy, OnApplicationQuit), Time on a fixed step, Application and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine, this);
            routines.Add(c);
            c.Step(); // runs to its first yield now, as in the engine
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in routines) c.done = true; routines.Clear(); }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly MonoBehaviour owner;
        internal bool done;
        float waitUntil = -1f; bool realtime;
        internal Coroutine(IEnumerator e, MonoBehaviour owner) { stack.Push(e); this.owner = owner; }

        internal bool Waiting => waitUntil >= 0f && (realtime ? Time.unscaledTime : Time.time) < waitUntil;
        internal void Step()
        {
            waitUntil = -1f;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; break; }
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: waitUntil = Time.time + w.seconds; realtime = false; return;
                    case WaitForSecondsRealtime w: waitUntil = Time.unscaledTime + w.waitTime; realtime = true; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine other: stack.Push(Until(other)); continue;
                    default: return; // null or anything else: the next frame
                }
            }
            done = true;
            owner.routines.Remove(this);
        }
        static IEnumerator Until(Coroutine c) { while (!c.done) yield return null; }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Follows the simulated clock, not the wall clock as in Unity. It advances 1/30 s per
        /// frame however long the frame really took.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        public static event Func<bool> wantsToQuit;
        internal static bool quitRequested;
        /// <summary>The data folder: SELVANEX_DATA, else a folder in the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("SELVANEX_DATA");
                if (string.IsNullOrEmpty(d))
                    d = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".selvanex");
                System.IO.Directory.CreateDirectory(d);
                return d;
            }
        }
        /// <summary>
        /// Gives the same folder as persistentDataPath, unlike Unity, where dataPath points at the
        /// game's own data folder.
        /// </summary>
        public static string dataPath => persistentDataPath;
        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            // Only sets the flag that the host loop checks. Unity closes the player once the frame
            // ends, but here OnApplicationQuit runs only when the host calls EngineLoop.Quit.
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object m) => Console.Error.WriteLine(m);
        public static void LogWarning(object m) => Console.Error.WriteLine("warning: " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine("exception: " + e);
    }

    /// <summary>
    /// The player loop. The player (or a test) calls Start once with the game's assembly, then
    /// Frame for each frame; Quit runs OnApplicationQuit.
    /// </summary>
    public static class EngineLoop
    {
        public const float Step = 1f / 30f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object o, float at)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        public static bool QuitRequested => Application.quitRequested;

        static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(t, name)] = m;
        }
        static void Send(MonoBehaviour b, string name)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, null);
                if (r is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Calls every [RuntimeInitializeOnLoadMethod] of the assembly, in load order.</summary>
        public static void Start(Assembly game)
        {
            var order = new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad };
            var found = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null)
                .OrderBy(x => Array.IndexOf(order, x.a.loadType))
                .ToList();
            foreach (var (m, _) in found) m.Invoke(null, null);
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour b && !b.destroyed && b.enabled) yield return b;
        }

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, OnGUI, then the destroys.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = Step;
            Time.unscaledTime += Step;
            // The delta is always the fixed step times timeScale, unlike Unity, where it measures
            // the real time the last frame took.
            Time.deltaTime = Step * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            // No FixedUpdate message is ever sent and no physics step runs, unlike Unity's loop.
            foreach (var b in Live()) if (!b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live()) if (!b.destroyed) Send(b, "Update");
            foreach (var b in Live())
                foreach (var c in b.routines.ToArray())
                    if (!c.done && !c.Waiting) c.Step();
            foreach (var b in Live()) if (!b.destroyed) Send(b, "LateUpdate");
            GUI.BeginFrame();
            foreach (var ev in Event.Queue())
            {
                Event.current = ev;
                GUI.BeginPass();
                foreach (var b in Live()) if (!b.destroyed) { GUI.BeginCall(); Send(b, "OnGUI"); }
            }
            GUI.EndFrame();
            Input.EndFrame();
            for (int i = doomed.Count - 1; i >= 0; i--)
                if (doomed[i].at <= Time.time) { var o = doomed[i].o; doomed.RemoveAt(i); DestroyNow(o); }
        }

        /// <summary>Destroys every object now, as loading an empty scene does (for a test's fresh start).</summary>
        public static void Clear()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            doomed.Clear();
        }

        /// <summary>OnApplicationQuit for every live behaviour.</summary>
        public static void Quit()
        {
            foreach (var b in Live()) Send(b, "OnApplicationQuit");
        }

        internal static void ScheduleDestroy(Object o, float t) => doomed.Add((o, Time.time + t));
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                go.transform.OnDestroyed();
                objects.Remove(go);
                go.OnDestroyed();
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                    if (b.awoken) Send(b, "OnDestroy");
                    b.StopAllCoroutines();
                }
                c.gameObject.components.Remove(c);
                c.OnDestroyed();
            }
            else o.OnDestroyed();
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) { b.awoken = true; Send(b, "Awake"); if (!b.destroyed && b.enabled) Send(b, "OnEnable"); }
        }
        internal static void EnabledChanged(Behaviour c, bool on)
        {
            if (c is MonoBehaviour b) Send(b, on ? "OnEnable" : "OnDisable");
        }
        internal static void ActiveChanged(GameObject go, bool on)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && b.enabled)
                {
                    if (on && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
                    if (!on) { b.StopAllCoroutines(); }
                    Send(b, on ? "OnEnable" : "OnDisable");
                }
                else if (c is MonoBehaviour a && on && !a.awoken) { a.awoken = true; Send(a, "Awake"); }
            foreach (var ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelf) ActiveChanged(ch.gameObject, on);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The game imports this namespace and calls nothing in it.</summary>
    public static class SceneManager { }
}
