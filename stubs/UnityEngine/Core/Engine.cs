// Stand-in for the Unity engine: the frame loop that the player program drives. It runs the
// [RuntimeInitializeOnLoadMethod] methods, then each frame: input, FixedUpdate, Start, Update,
// coroutines and Invoke, LateUpdate and the end-of-frame destruction, in Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameStep = 1f / 60f;
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<(float at, Object obj)> timedDestroys = new List<(float, Object)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static MonoBehaviour[] snapshot = new MonoBehaviour[0];
        static bool dirty;
        static int suspended;

        /// <summary>Exceptions thrown by the game's messages, logged and counted as Unity does.</summary>
        public static int ExceptionCount { get; private set; }
        public static bool QuitRequested { get; internal set; }

        internal sealed class Invocation
        {
            public readonly MonoBehaviour target; public readonly string method; public float at; public readonly float repeat;
            public Invocation(MonoBehaviour t, string m, float at, float repeat) { target = t; method = m; this.at = at; this.repeat = repeat; }
        }

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] of the assembly: SubsystemRegistration
        /// first, then BeforeSceneLoad, then the rest.</summary>
        public static void Start(Assembly game)
        {
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null)
                .OrderBy(x => Stage(x.a.loadType)).ToList();
            // All stages run back to back with no scene load between BeforeSceneLoad and the later
            // stages, unlike Unity, which loads the first scene there.
            foreach (var (m, _) in methods) Guard(() => m.Invoke(null, null));
        }
        static int Stage(RuntimeInitializeLoadType t) => t switch
        {
            RuntimeInitializeLoadType.SubsystemRegistration => 0,
            RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
            RuntimeInitializeLoadType.BeforeSplashScreen => 2,
            RuntimeInitializeLoadType.BeforeSceneLoad => 3,
            _ => 4,
        };

        /// <summary>One frame of the player loop, 1/60 s scaled by Time.timeScale.</summary>
        public static void Frame()
        {
            UnityEngine.InputSystem.InputFeed.BeginFrame();
            Time.Advance(FrameStep);
            foreach (var (at, obj) in timedDestroys.Where(d => d.at <= Time.time).ToList())
            { timedDestroys.Remove((at, obj)); Object.Destroy(obj); }
            RunStarts();
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times a
            // frame on its own fixed timestep.
            foreach (var b in Snapshot()) if (b.fixedUpdate != null && b.started && b.isActiveAndEnabled) Guard(b.fixedUpdate);
            RunStarts();
            foreach (var b in Snapshot()) if (b.update != null && b.started && b.isActiveAndEnabled) Guard(b.update);
            RunInvokes();
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.Ready) RunCoroutine(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var b in Snapshot()) if (b.lateUpdate != null && b.started && b.isActiveAndEnabled) Guard(b.lateUpdate);
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray(); destroyQueue.Clear();
                foreach (var o in list) if (o) DestroyNow(o);
            }
        }

        internal static void RunCoroutine(Coroutine c)
        {
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            c.waitFor = null;
            try { if (!c.Step()) c.done = true; }
            catch (Exception e) { c.done = true; Report(e); }
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (!i.target) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                if (i.target.isActiveAndEnabled || i.repeat <= 0) Invoke(i.target, i.method);
            }
        }

        static void RunStarts()
        {
            foreach (var b in Snapshot())
                if (!b.started && b.isActiveAndEnabled && b.awoken) { b.started = true; Invoke(b, "Start"); }
        }

        static MonoBehaviour[] Snapshot()
        {
            if (dirty) { snapshot = behaviours.OrderBy(b => b.order).ToArray(); dirty = false; }
            return snapshot;
        }

        internal static void Register(MonoBehaviour b)
        {
            var t = b.GetType();
            b.order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            b.update = Bind(b, "Update"); b.lateUpdate = Bind(b, "LateUpdate"); b.fixedUpdate = Bind(b, "FixedUpdate");
            behaviours.Add(b); dirty = true;
        }
        internal static void Unregister(MonoBehaviour b) { behaviours.Remove(b); dirty = true; }

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Method(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methodCache[(type, name)] = m;
        }
        static Action Bind(object target, string name)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            if (m.ReturnType == typeof(void)) return (Action)m.CreateDelegate(typeof(Action), target);
            return () => m.Invoke(target, null);
        }

        /// <summary>Sends a Unity message: the parameterless method of that name, at any access level.</summary>
        public static void Invoke(object target, string name)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return;
            if (m.ReturnType == typeof(System.Collections.IEnumerator) && target is MonoBehaviour mb)
            { Guard(() => mb.StartCoroutine((System.Collections.IEnumerator)m.Invoke(target, null))); return; }
            Guard(() => m.Invoke(target, null));
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Report(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }
        static void Report(Exception e) { ExceptionCount++; Debug.LogException(e); }

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its
        /// enabled flag and its game object's activity.</summary>
        internal static void Sync(Component c)
        {
            if (suspended > 0 || !(c is MonoBehaviour b) || b.go == null) return;
            bool active = b.go.activeInHierarchy && !b.destroyed;
            if (active && !b.awoken) { b.awoken = true; Invoke(b, "Awake"); if (b.destroyed) return; }
            bool want = active && b.enabled;
            if (want && !b.enabledFired) { b.enabledFired = true; Invoke(b, "OnEnable"); }
            else if (!want && b.enabledFired) { b.enabledFired = false; Invoke(b, "OnDisable"); }
        }
        internal static void SyncTree(GameObject go)
        {
            if (suspended > 0) return;
            foreach (var c in go.components.ToArray()) Sync(c);
            foreach (var ch in go.transform.children.ToArray()) SyncTree(ch.gameObject);
        }
        internal static void Suspend(bool on) => suspended += on ? 1 : -1;

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is MonoBehaviour b)
            {
                if (b.enabledFired) { b.enabledFired = false; Invoke(b, "OnDisable"); }
                o.destroyed = true;
                if (b.awoken) Invoke(b, "OnDestroy");
                foreach (var c in coroutines) if (c.owner == b) c.done = true;
            }
            else o.destroyed = true;
            o.OnDestroyed();
        }

        internal static IEnumerable<T> Find<T>(bool inactive) where T : Object
        {
            foreach (var g in gameObjects.ToArray())
            {
                if (g.destroyed || (!inactive && !g.activeInHierarchy)) continue;
                if (g is T tg) yield return tg;
                foreach (var c in g.components.ToArray()) if (c is T t && !c.destroyed) yield return t;
            }
        }

        /// <summary>Destroys every object and resets time and input, so a new game can start in the same process.</summary>
        public static void Reset()
        {
            foreach (var g in gameObjects.ToArray()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            gameObjects.Clear(); behaviours.Clear(); destroyQueue.Clear(); timedDestroys.Clear();
            coroutines.Clear(); invokes.Clear(); dirty = true; QuitRequested = false;
            Time.ResetClock();
            InputSystem.InputFeed.Reset();
        }
    }
}
