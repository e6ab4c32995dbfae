// Stand-in for the Unity player: the object registry, the message calls (Awake, Start, Update, LateUpdate,
// OnDestroy), the frame loop with a fixed 1/60 s step, coroutines, Invoke timers and deferred Destroy.
// Engine itself is not a Unity type: it is the stand-in's own entry point for the start program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        public const float Step = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> destroys = new List<Object>();
        internal static bool loading;
        public static int frame;
        /// <summary>Raised once a frame before physics; the network stand-in ticks on it.</summary>
        public static event Action NetworkStep;
        /// <summary>Set by Application.Quit; the start program stops reading commands.</summary>
        public static bool QuitRequested;
        static readonly MainThreadScheduler scheduler = new MainThreadScheduler();

        internal static void Register(GameObject go) { objects.Add(go); go.pendingLoad = loading; }
        internal static void Register(Component c) => components.Add(c);
        internal static void Unregister(Component c) => components.Remove(c);
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isPrefab).ToList();
        internal static IEnumerable<Component> LiveComponents(Type t) =>
            components.Where(c => !c.destroyed && t.IsInstanceOfType(c) && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy).ToList();

        // ---- messages -------------------------------------------------------------------------
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Message(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name);
            return messageCache[(type, name)] = m;
        }

        internal static void Send(Component c, string name, params object[] args)
        {
            var m = Message(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>
        /// Unity follows Awake with OnEnable and sends OnDisable on deactivation; this stub never
        /// sends OnEnable or OnDisable.
        /// </summary>
        internal static void Awake(Component c)
        {
            if (c.awakeCalled || c.destroyed) return;
            c.awakeCalled = true;
            Send(c, "Awake");
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (go.isPrefab || go.pendingLoad || !go.activeInHierarchy) return;
            foreach (var t in go.transform.SelfAndDescendants(false).ToList())
                foreach (var c in t.gameObject.components.ToList()) Awake(c);
        }

        public static void MarkPrefab(GameObject go)
        {
            foreach (var t in go.transform.SelfAndDescendants(true)) t.gameObject.isPrefab = true;
        }

        // ---- frame loop -----------------------------------------------------------------------
        /// <summary>Runs frames on the main-thread scheduler, so task continuations come back here.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) OnMain(Frame);
        }

        public static void OnMain(Action action)
        {
            var task = new Task(action);
            task.RunSynchronously(scheduler);
            task.GetAwaiter().GetResult();
        }

        static List<MonoBehaviour> Behaviours() =>
            components.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.awakeCalled && b.enabled && b.gameObject.activeInHierarchy).ToList();

        static void Frame()
        {
            frame++;
            Time.time = frame * Step;
            scheduler.RunPending();
            foreach (var b in Behaviours())
                if (!b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
            NetworkStep?.Invoke();
            // FixedUpdate runs exactly once per frame here, because the step is fixed; Unity runs
            // it zero or more times per frame as real time builds up.
            foreach (var b in Behaviours()) if (b.started) Send(b, "FixedUpdate");
            Physics.Simulate(Step);
            foreach (var b in Behaviours()) if (b.started && !b.destroyed) Send(b, "Update");
            scheduler.RunPending();
            foreach (var co in coroutines.ToList()) co.Advance();
            foreach (var inv in invokes.Where(i => i.due <= Time.time + 1e-4f).ToList())
            {
                invokes.Remove(inv);
                if (inv.owner) Send(inv.owner, inv.method);
            }
            foreach (var b in Behaviours()) if (b.started && !b.destroyed) Send(b, "LateUpdate");
            var due = destroys.ToList();
            destroys.Clear();
            foreach (var d in due) DestroyNow(d);
            SceneManagement.SceneManager.FinishPendingLoad();
            Input.EndFrame();
        }

        internal static void ScheduleDestroy(Object obj) => destroys.Add(obj);

        /// <summary>
        /// Given a Transform, this only sets its flag and the object stays; Unity refuses to
        /// destroy a Transform and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var t in go.transform.SelfAndDescendants(true).Reverse().ToList())
                {
                    foreach (var c in t.gameObject.components.ToList()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                go.transform.parentField?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform)) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.awakeCalled) Send(c, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            components.Remove(c);
            coroutines.RemoveAll(co => co.owner == c);
        }

        /// <summary>Forgets every object, scene and timer: a fresh start for the next run.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            frame = 0; Time.time = 0; QuitRequested = false; NetworkStep = null;
            Input.Reset();
            Physics.Reset();
            FMODUnity.RuntimeManager.volumes.Clear();
            Resources.registry.Clear();
            SceneManagement.SceneManager.Reset();
        }

        sealed class MainThreadScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            int mainThread = -1;
            protected override void QueueTask(Task task)
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThread) { TryExecuteTask(task); return; }
                lock (queue) queue.Enqueue(task);
            }
            protected override bool TryExecuteTaskInline(Task task, bool previouslyQueued)
            {
                mainThread = Thread.CurrentThread.ManagedThreadId;
                return TryExecuteTask(task);
            }
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToList(); }
            public void RunPending()
            {
                while (true)
                {
                    Task t;
                    lock (queue) { if (queue.Count == 0) return; t = queue.Dequeue(); }
                    TryExecuteTask(t);
                }
            }
        }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// deltaTime and fixedDeltaTime are always 1/60 s here, where Unity's deltaTime is the
        /// measured time of the last frame.
        /// </summary>
        public static float deltaTime => Engine.Step;
        public static float fixedDeltaTime => Engine.Step;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeAt;
        internal bool done;
        int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        bool Blocked()
        {
            switch (waiting)
            {
                case WaitForSeconds _: return Time.time + 1e-4f < resumeAt;
                case Coroutine c: return !c.done;
                // Unity treats a yielded Task like any unknown object and resumes on the next
                // frame; here the coroutine waits for the task to complete.
                case Task t: return !t.IsCompleted;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        /// <summary>Runs until the next yield that waits; nested enumerators run in place.</summary>
        internal void Advance()
        {
            if (done || lastFrame == Engine.frame) return;
            lastFrame = Engine.frame;
            if (!owner || !owner.gameObject.activeInHierarchy) { Finish(); return; }
            if (Blocked()) return;
            waiting = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            Finish();
        }

        void Finish() { done = true; Engine.coroutines.Remove(this); }
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
