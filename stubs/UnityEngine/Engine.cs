// Stand-in for Unity's player loop (not a Unity API): one Frame() call runs one frame at a fixed 1/60 s,
// messages in Unity's order, a single-threaded SynchronizationContext, coroutines and end-of-frame destroys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(float at, Action act)> timers = new List<(float, Action)>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static MainLoopContext context = new MainLoopContext();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Exceptions that game code threw inside the loop (logged, as Unity does, and kept for tests).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>The folder "Assets" beside the running assembly.</summary>
        public static string AssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>When true, Frame() waits so that frames run at 60 per real second (the host sets it).</summary>
        public static bool RealTime;
        static DateTime lastFrame = DateTime.UtcNow;

        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var g in gameObjects.ToList()) DestroyNow(g);
            gameObjects.Clear(); destroyQueue.Clear(); timers.Clear(); endOfFrame.Clear(); Errors.Clear();
            context = new MainLoopContext(); // work still awaited by the objects before lands on the old one
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Reset();
            QuitRequested = false;
            SceneManagement.SceneManager.Reset();
            Screen.Reset(); QualitySettings.Reset(); Resources.UnloadUnusedAssets();
            InputSystem.InputStandIn.Reset();
            Unity.Entities.World.ResetDefault();
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            if (RealTime)
            {
                var wait = lastFrame.AddSeconds(FrameTime) - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                lastFrame = DateTime.UtcNow;
            }
            Time.Advance();
            StartPending();
            // Unlike Unity, which runs FixedUpdate zero or more times per frame according to
            // Time.fixedDeltaTime, this stub runs it exactly once per Frame() whenever timeScale
            // is above zero, and never catches up on missed fixed steps.
            if (Time.timeScale > 0f) Broadcast("FixedUpdate");
            Broadcast("Update");
            Safe(() => Unity.Entities.World.DefaultGameObjectInjectionWorld?.Update());
            foreach (var t in timers.Where(t => t.at <= Time.time).ToList()) { timers.Remove(t); Safe(t.act); }
            foreach (var mb in Live().OfType<MonoBehaviour>().ToList()) foreach (var c in mb.coroutines.ToList()) c.Tick(mb);
            RunPosted();
            Broadcast("LateUpdate");
            var eof = endOfFrame.ToList(); endOfFrame.Clear();
            foreach (var a in eof) Safe(a);
            foreach (var o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Queues work onto the main loop.</summary>
        public static void Post(Action a) => context.Post(_ => a(), null);
        internal static void After(float seconds, Action a) => timers.Add((Time.time + seconds, a));
        internal static void AtEndOfFrame(Action a) => endOfFrame.Add(a);

        static void RunPosted()
        {
            int n = context.queue.Count;
            for (int i = 0; i < n && context.queue.TryDequeue(out var item); i++) Safe(() => item.d(item.s));
        }

        internal static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Errors.Add(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); Debug.LogException(Errors[^1]); }
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(Behaviour b)
        {
            var t = b.GetType();
            if (!orders.TryGetValue(t, out int o)) orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }
        static IEnumerable<Behaviour> Live() =>
            gameObjects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList())
                .OfType<Behaviour>().Where(b => !b.destroyed && b.enabled && b.awoken).OrderBy(Order);

        /// <summary>Makes an object built in code a prefab asset: out of the scene, so only its copies run.</summary>
        public static GameObject AsPrefab(GameObject template)
        {
            foreach (var t in template.transform.Hierarchy()) gameObjects.Remove(t.gameObject);
            template.activeSelfValue = true;
            return template;
        }

        static void StartPending()
        {
            foreach (var b in Live().Where(b => !b.started).ToList())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Invoke(b, "Start"); }
        }

        static void Broadcast(string message)
        {
            foreach (var b in Live().Where(b => b.started).ToList())
                if (b.isActiveAndEnabled) Invoke(b, message);
        }

        internal static MethodInfo Message(Type t, string name)
        {
            if (messages.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && m == null && k != typeof(Object); k = k.BaseType)
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(t, name)] = m;
        }

        public static void Invoke(Object target, string message)
        {
            var m = Message(target.GetType(), message);
            if (m != null) Safe(() => m.Invoke(target, null));
        }

        /// <summary>A component joins an active object: Awake, then OnEnable when enabled.</summary>
        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) { b.awoken = true; Invoke(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy && !b.destroyed) { b.onEnableCalled = true; Invoke(b, "OnEnable"); }
        }

        internal static void SetEnabled(Behaviour b, bool on)
        {
            if (on) Wake(b);
            else if (b.onEnableCalled) { b.onEnableCalled = false; Invoke(b, "OnDisable"); }
        }

        internal static void ActivationChanged(GameObject root, List<bool> before)
        {
            var all = root.transform.Hierarchy().ToList();
            for (int i = 0; i < all.Count && i < before.Count; i++)
            {
                var g = all[i].gameObject;
                bool now = g.activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var c in g.components.ToList())
                {
                    if (!g.activeInHierarchy && now) break;
                    if (now) Wake(c);
                    else if (c is Behaviour b && b.onEnableCalled) { b.onEnableCalled = false; Invoke(b, "OnDisable"); }
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject g)
            {
                foreach (var t in g.transform.Hierarchy().Reverse().ToList())
                {
                    var go = t.gameObject;
                    foreach (var c in go.components.ToList()) DestroyComponent(c);
                    go.destroyed = true;
                    gameObjects.Remove(go);
                }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                if (c is Transform) DestroyNow(c.gameObject);
                else { DestroyComponent(c); c.gameObject.components.Remove(c); }
            }
            else { Invoke(o, "OnDisable"); Invoke(o, "OnDestroy"); o.destroyed = true; }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b.onEnableCalled) { b.onEnableCalled = false; Invoke(b, "OnDisable"); }
                if (b.awoken) Invoke(b, "OnDestroy");
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            c.destroyed = true;
        }

        internal sealed class MainLoopContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback d, object s)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity reads the real clock here, so the value also changes during a frame; this stub
        /// returns unscaledTime, which moves only in fixed 1/60 s steps, one per Frame() call.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
        internal static void Advance()
        {
            unscaledDeltaTime = Engine.FrameTime; unscaledTime += unscaledDeltaTime;
            // deltaTime is always FrameTime times timeScale, so a timeScale of 0.5 gives 1/120 s
            // every frame; Unity measures it from the real length of the last frame instead.
            deltaTime = Engine.FrameTime * timeScale; time += deltaTime; frameCount++;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator Routine;
        readonly MonoBehaviour owner;
        internal bool done;
        bool waitingEndOfFrame;
        Coroutine waitingFor;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Routine = routine; }

        internal void Tick(MonoBehaviour mb)
        {
            if (done) { mb.coroutines.Remove(this); return; }
            if (waitingEndOfFrame || (waitingFor != null && !waitingFor.done)) return;
            Step();
        }

        internal void Step()
        {
            waitingFor = null;
            bool more = false;
            Engine.Safe(() => more = Routine.MoveNext());
            if (!more) { done = true; return; }
            // Any value not matched below, including null and an AsyncOperation, resumes the
            // routine on the next frame; Unity holds a routine that yields an AsyncOperation until
            // that operation is done.
            switch (Routine.Current)
            {
                case WaitForEndOfFrame _: waitingEndOfFrame = true; Engine.AtEndOfFrame(() => { waitingEndOfFrame = false; if (!done) Step(); }); break;
                case Coroutine c: waitingFor = c; break;
                case IEnumerator e: waitingFor = owner.StartCoroutine(e); break;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action continuation;
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            progress = 1f; isDone = true;
            completed?.Invoke(this);
            var c = continuation; continuation = null; c?.Invoke();
        }
        public Awaiter GetAwaiter() => new Awaiter(this);
        public readonly struct Awaiter : System.Runtime.CompilerServices.INotifyCompletion
        {
            readonly AsyncOperation op;
            public Awaiter(AsyncOperation op) { this.op = op; }
            public bool IsCompleted => op.isDone;
            public void OnCompleted(Action c) { if (op.isDone) Engine.Post(c); else op.continuation += c; }
            public void GetResult() { }
        }
    }
}
