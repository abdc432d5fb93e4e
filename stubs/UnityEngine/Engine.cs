// Stand-in for Unity's player loop (messages, coroutines, simulated frames, output), for running the game headless on .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double time)> toDestroy = new List<(Object, double)>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<Task> background = new List<Task>();
        static readonly List<GameObject> pendingWake = new List<GameObject>();
        static int batchDepth;
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly object printLock = new object();

        static Engine() { SynchronizationContext.SetSynchronizationContext(context); }

        // Per-frame services (input, UniTask, DOTween, UniRx) subscribe to these; Reset clears them.
        // FixedUpdate, PreUpdate and LateUpdate come before the behaviours' FixedUpdate, Update and LateUpdate
        // (where UniTask puts its runners), Update after the behaviours' Update and the coroutines.
        public static event Action EarlyUpdate, FixedUpdate, PreUpdate, Update, LateUpdate, EndOfFrame;
        // Raised at the start of Reset (not cleared): services drop their state here.
        public static event Action Resetting;
        public static event Action<string, string> Printed;
        public static int ErrorCount { get; private set; }

        // Hooks set by the InputSystem and EventSystems stand-ins (the Player drives them).
        public static Action<string, int> InputHook;
        public static Action<GameObject> ClickHook;

        public static bool HasQuit => Application.HasQuit;
        public static string AddressablesRoot => System.IO.Path.Combine(AppContext.BaseDirectory, "Addressables");

        public static void Reset(int seed = 0)
        {
            Raise(Resetting);
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); operations.Clear();
            pendingWake.Clear(); batchDepth = 0;
            lock (background) background.Clear();
            context.Clear();
            EarlyUpdate = null; FixedUpdate = null; PreUpdate = null; Update = null; LateUpdate = null; EndOfFrame = null;
            SceneManager.ResetScenes();
            Time.ResetTime();
            Random.InitState(seed);
            Application.ResetApplication();
            ErrorCount = 0;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Print(string kind, string text)
        {
            lock (printLock)
            {
                if (kind == "error") ErrorCount++;
                Console.Out.WriteLine("[" + kind + "] " + text);
            }
            Printed?.Invoke(kind, text);
        }

        public static void LogException(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            // Only the innermost exception's type, message and first stack line are printed, while
            // Unity's Debug.LogException logs the whole stack trace.
            string where = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            Print("error", e.GetType().Name + ": " + e.Message + (where != null ? " (" + where + ")" : ""));
        }

        // UI components live on RectTransforms.
        public static bool UseRectTransform(Type type)
        {
            if (typeof(RectTransform).IsAssignableFrom(type)) return true;
            string ns = type.Namespace ?? "";
            if (ns == "UnityEngine.UI" || ns.StartsWith("TMPro") || type.Name == "Canvas" || type.Name == "CanvasGroup") return true;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 == typeof(RectTransform) || r.m_Type1 == typeof(RectTransform) || r.m_Type2 == typeof(RectTransform)) return true;
            return false;
        }

        public static IDisposable BatchCreate()
        {
            batchDepth++;
            return new Batch();
        }

        sealed class Batch : IDisposable
        {
            bool done;
            public void Dispose()
            {
                if (done) return;
                done = true;
                if (--batchDepth > 0) return;
                while (pendingWake.Count > 0)
                {
                    var pending = new HashSet<GameObject>(pendingWake);
                    pendingWake.Clear();
                    foreach (var go in pending)
                    {
                        bool top = true;
                        for (var p = go.transform.parent; p != null; p = p.parent) if (pending.Contains(p.gameObject)) { top = false; break; }
                        if (top) WakeTree(go);
                    }
                }
            }
        }

        public static void TrackBackground(Task task) { lock (background) background.Add(task); }

        // ---- objects and lifecycle ----

        internal static void AddObject(GameObject go)
        {
            objects.Add(go);
            if (batchDepth > 0) pendingWake.Add(go);
        }

        internal static GameObject[] LiveObjects() => objects.Where(o => !o.destroyed).ToArray();

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (batchDepth > 0) { pendingWake.Add(c.gameObject); return; }
            Wake(mb);
        }

        internal static void Activated(GameObject go)
        {
            if (batchDepth > 0) { pendingWake.Add(go); return; }
            WakeTree(go);
        }

        static void WakeTree(GameObject go)
        {
            if (!Object.Alive(go) || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) Wake(mb);
            foreach (var child in go.transform.children.ToArray()) WakeTree(child.gameObject);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!Object.Alive(mb) || !mb.gameObject.activeInHierarchy) return;
            var m = Messages.Of(mb.GetType());
            if (!mb.awoken) { mb.awoken = true; Send(mb, m.Awake); }
            if (Object.Alive(mb) && mb.enabled && !mb.running && mb.gameObject.activeInHierarchy) { mb.running = true; Send(mb, m.OnEnable); }
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb.running) { mb.running = false; Send(mb, Messages.Of(mb.GetType()).OnDisable); }
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivated(child.gameObject);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.running) { mb.running = true; Send(mb, Messages.Of(mb.GetType()).OnEnable); }
            else if (!mb.enabled && mb.running) { mb.running = false; Send(mb, Messages.Of(mb.GetType()).OnDisable); }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => toDestroy.Add((obj, Time.timeAsDouble + delay));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivated(go);
                DestroyTree(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Transform)
                Print("error", "Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    var m = Messages.Of(mb.GetType());
                    if (mb.running) { mb.running = false; Send(mb, m.OnDisable); }
                    if (mb.awoken) Send(mb, m.OnDestroy);
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, Messages.Of(mb.GetType()).OnDestroy);
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) { StopCoroutines(mb); behaviours.Remove(mb); }
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- messages ----

        sealed class Messages
        {
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

            public static Messages Of(Type type)
            {
                if (cache.TryGetValue(type, out var m)) return m;
                m = new Messages
                {
                    Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                    FixedUpdate = Find(type, "FixedUpdate"), Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"),
                };
                cache[type] = m;
                return m;
            }

            static MethodInfo Find(Type type, string name)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
        }

        static void Send(MonoBehaviour mb, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                // A coroutine starts for any of these messages that returns an IEnumerator, while
                // in Unity Awake, FixedUpdate, Update and LateUpdate cannot be coroutines.
                if (m.Invoke(mb, null) is IEnumerator routine && Object.Alive(mb)) StartCoroutine(mb, routine);
            }
            catch (Exception e) { LogException(e); }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Print("error", "Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && c.routine == routine).ToArray()) StopCoroutine(co);
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToArray()) StopCoroutine(co);
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.wait = null;
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    StopCoroutine(co);
                    foreach (var waiter in coroutines.Where(c => c.wait == co).ToArray()) Step(waiter);
                    return;
                }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { LogException(e); StopCoroutine(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                if (y is WaitForSeconds w) co.until = Time.timeAsDouble + w.seconds - 1e-6;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.timeAsDouble >= co.until;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co); continue; }
                if (endOfFrame ? co.wait is WaitForEndOfFrame : co.lastFrame != Time.frameCount && Ready(co)) Step(co);
            }
        }

        // ---- the frame ----

        public static void RunFrame()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            Raise(EarlyUpdate);
            WaitBackground();
            context.RunPosted();
            RunOperations();

            ForEachRunning(mb => { if (!mb.started) { mb.started = true; Send(mb, Messages.Of(mb.GetType()).Start); } });
            Raise(FixedUpdate);
            // FixedUpdate runs exactly once each frame here, while Unity runs it as many times per
            // frame, including none, as fixed time steps have passed.
            ForEachRunning(mb => Send(mb, Messages.Of(mb.GetType()).FixedUpdate));
            Raise(PreUpdate);
            ForEachRunning(mb =>
            {
                var m = Messages.Of(mb.GetType());
                if (!mb.started) { mb.started = true; Send(mb, m.Start); }
                if (mb.running) Send(mb, m.Update);
            });
            ResumeCoroutines(false);
            Raise(Update);
            Raise(LateUpdate);
            ForEachRunning(mb => { if (mb.started) Send(mb, Messages.Of(mb.GetType()).LateUpdate); });
            ResumeCoroutines(true);
            Raise(EndOfFrame);

            foreach (var d in toDestroy.ToArray())
                if (d.time <= Time.timeAsDouble + 1e-6) { toDestroy.Remove(d); DestroyNow(d.obj); }
            Time.Advance();
        }

        // Like Unity, a behaviour enabled during a pass joins the next pass (its first Update is next frame).
        static void ForEachRunning(Action<MonoBehaviour> action)
        {
            foreach (var mb in behaviours.Where(b => b.running).ToArray())
                if (mb.running && !mb.destroyed) action(mb);
        }

        static void Raise(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { LogException(e); }
            }
        }

        static void WaitBackground()
        {
            Task[] tasks;
            lock (background) { tasks = background.ToArray(); background.Clear(); }
            if (tasks.Length == 0) return;
            try { Task.WaitAll(tasks); }
            catch (Exception) { }
            Thread.Sleep(5); // lets the finished tasks' continuations post themselves before this frame runs posted work
        }

        internal static void StartOperation(AsyncOperation op) => operations.Add(op);

        static void RunOperations()
        {
            foreach (var op in operations.ToArray())
            {
                if (!op.allowSceneActivation) { op.Hold(); continue; }
                operations.Remove(op);
                op.Finish();
            }
        }

        // Posted work (async continuations, async void) runs on the main loop; exceptions are printed.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback cb, object state)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            /// <summary>
            /// Send runs the callback at once on whatever thread calls it, while Unity's
            /// main-thread context, called from another thread, queues the callback and waits until
            /// the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Run(d, state);
            public override SynchronizationContext CreateCopy() => this;

            public void Clear() { lock (queue) queue.Clear(); }

            public void RunPosted()
            {
                (SendOrPostCallback cb, object state)[] items;
                lock (queue) { items = queue.ToArray(); queue.Clear(); }
                foreach (var item in items) Run(item.cb, item.state);
            }

            static void Run(SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception e) { LogException(e); }
            }
        }
    }
}
