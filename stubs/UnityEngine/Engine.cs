// Stand-in for Unity's player loop: object registry, MonoBehaviour messages in Unity's order,
// Invoke, coroutines, deferred Destroy, scenes registered by index and a frame loop that runs
// only when asked, paced by the real clock at 60 frames a second. Not Unity.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        /// <summary>Where the stand-ins write their lines (audio plays, URLs opened, logs).</summary>
        public static TextWriter Output = Console.Out;
        public static bool QuitRequested { get; private set; }

        static long order;
        internal static long NextOrder() { return Interlocked.Increment(ref order); }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<KeyValuePair<double, Object>> destroyQueue = new List<KeyValuePair<double, Object>>();
        static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        static readonly ConcurrentQueue<Timer> newTimers = new ConcurrentQueue<Timer>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        internal static readonly List<Action> updateHooks = new List<Action>();
        static int building;
        static int pendingScene = -1;
        static AsyncOperation pendingSceneOp;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static int mainThread = Thread.CurrentThread.ManagedThreadId;
        internal static double time, unscaledTime;
        internal static int frameCount;
        internal static string activeSceneName = "";
        internal static int activeSceneIndex = -1;

        class Timer { public double due; public bool realtime; public Action action; }
        class InvokeEntry { public MonoBehaviour owner; public string method; public double due; public float repeat; }
        class Routine
        {
            public MonoBehaviour owner;
            public Coroutine handle;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public double waitUntil;
            public bool realtimeWait;
        }

        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThread; } }

        // ---------------------------------------------------------------- host API
        public static void RegisterScene(int index, string name, Action build) { scenes[index] = new KeyValuePair<string, Action>(name, build); }

        /// <summary>Run by Reset: the stand-ins of outside libraries forget what the last run left in their statics.</summary>
        public static event Action Resetting;

        /// <summary>Destroys every object and forgets all queued work; time starts again.</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            mainThread = Thread.CurrentThread.ManagedThreadId;
            foreach (GameObject go in objects.ToList()) if (go.transform.m_parent == null) DestroyTree(go, false);
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); destroyQueue.Clear();
            while (mainQueue.TryDequeue(out _)) { }
            while (newTimers.TryDequeue(out _)) { }
            timers.Clear(); routines.Clear(); invokes.Clear(); updateHooks.Clear();
            pendingScene = -1; pendingSceneOp = null; QuitRequested = false;
            time = unscaledTime = 0; frameCount = 0; Time.timeScale = 1f;
            activeSceneName = ""; activeSceneIndex = -1;
            Input.Clear();
            Views.ClearCache();
        }

        /// <summary>Loads a registered scene at once (the Host's start).</summary>
        public static void LoadScene(int index) { DoLoadScene(index); }

        /// <summary>How many times faster than the real clock the frames run (tests speed it up).</summary>
        public static double Pace = 1;

        /// <summary>Runs the player loop for the given seconds of frames, paced by the real clock.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            double start = clock.Elapsed.TotalSeconds;
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                double target = start + i * FrameTime / Pace;
                double now = clock.Elapsed.TotalSeconds;
                if (target > now) Thread.Sleep(TimeSpan.FromSeconds(target - now));
                RunFrame();
            }
        }

        /// <summary>Runs frames until the condition holds or the seconds run out; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            double start = clock.Elapsed.TotalSeconds;
            for (int i = 0; !condition(); i++)
            {
                if (i * FrameTime > seconds || QuitRequested) return false;
                double wait = start + i * FrameTime / Pace - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                RunFrame();
            }
            return true;
        }

        /// <summary>Runs an action as the main thread would between frames, then carries out its Destroy calls.</summary>
        public static void Do(Action action)
        {
            Safe(action, "command");
            FlushDestroy(true);
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour and destroys everything (end of the app).</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.m_destroyed && mb.m_gameObject.IsLive) CallMessage(mb, "OnApplicationQuit", null, false);
            foreach (GameObject go in objects.ToList()) if (!go.m_destroyed && go.transform.m_parent == null) DestroyTree(go, true);
            QuitRequested = true;
        }
        internal static void RequestQuit() { QuitRequested = true; }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.m_destroyed && mb.m_gameObject.IsLive) CallMessage(mb, "OnApplicationPause", paused, false);
        }

        public static IEnumerable<GameObject> Roots() { return objects.Where(g => !g.m_destroyed && g.transform.m_parent == null && !g.m_asset).ToList(); }
        public static IEnumerable<GameObject> AllObjects() { return objects.Where(g => !g.m_destroyed && !g.IsAsset).ToList(); }
        internal static IEnumerable<GameObject> AllAssets() { return objects.Where(g => !g.m_destroyed && g.IsAsset).ToList(); }

        // ---------------------------------------------------------------- queues for other stand-ins
        /// <summary>Queues work to run on the main thread at the start of the next frame (thread-safe).</summary>
        public static void Post(Action action) { mainQueue.Enqueue(action); }
        /// <summary>Runs the action once game time (or real time) has passed the given delay (thread-safe).</summary>
        internal static IDisposable Schedule(double delaySeconds, bool realtime, Action action)
        {
            Timer t = new Timer { realtime = realtime, action = action };
            t.due = (realtime ? clock.Elapsed.TotalSeconds : time) + Math.Max(0, delaySeconds);
            newTimers.Enqueue(t);
            return new ActionDisposable(() => t.action = null);
        }
        internal static double RealTime { get { return clock.Elapsed.TotalSeconds; } }
        sealed class ActionDisposable : IDisposable
        {
            Action a; public ActionDisposable(Action a) { this.a = a; }
            public void Dispose() { Action x = Interlocked.Exchange(ref a, null); x?.Invoke(); }
        }

        // ---------------------------------------------------------------- frame
        public static void RunFrame()
        {
            if (!IsMainThread) mainThread = Thread.CurrentThread.ManagedThreadId;
            frameCount++;
            unscaledTime += FrameTime;
            // Each frame adds exactly 1/60 s times Time.timeScale to game time, however much real
            // time passed, so at timeScale 0.5 time grows by about 0.00833 s a frame; in Unity
            // deltaTime follows the measured frame time.
            time += FrameTime * Time.timeScale;
            Time.deltaTime = FrameTime * Time.timeScale;
            Input.BeginFrame();

            while (mainQueue.TryDequeue(out Action a)) Safe(a, "main thread queue");
            RunTimers();
            // A held load (allowSceneActivation false) only sets progress to 0.9. Once it is
            // allowed, the scene is built at the end of this same frame and progress goes straight
            // to 1, where Unity's progress can rise through values in between.
            if (pendingSceneOp != null && pendingSceneOp.allowSceneActivation)
            {
                pendingScene = pendingSceneOp.sceneIndex;
            }
            else if (pendingSceneOp != null) pendingSceneOp.progress = 0.9f;

            RunStarts();
            // FixedUpdate runs exactly once per frame, just before Update, with no fixed timestep;
            // Unity runs it zero or more times a frame at Time.fixedDeltaTime.
            foreach (MonoBehaviour mb in behaviours.ToList()) if (Updatable(mb)) CallMessage(mb, "FixedUpdate", null, false);
            foreach (MonoBehaviour mb in behaviours.ToList()) if (Updatable(mb)) CallMessage(mb, "Update", null, false);
            RunInvokes();
            foreach (Action hook in updateHooks.ToList()) Safe(hook, "EveryUpdate");
            StepRoutines(false);
            foreach (MonoBehaviour mb in behaviours.ToList()) if (Updatable(mb)) CallMessage(mb, "LateUpdate", null, false);
            StepRoutines(true);
            FlushDestroy(false);
            if (pendingScene >= 0)
            {
                int index = pendingScene; pendingScene = -1;
                AsyncOperation op = pendingSceneOp; pendingSceneOp = null;
                DoLoadScene(index);
                if (op != null) { op.progress = 1f; op.isDone = true; }
            }
            Input.EndFrame();
        }

        static bool Updatable(MonoBehaviour mb) { return mb.m_started && !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.IsLive; }

        static void RunTimers()
        {
            while (newTimers.TryDequeue(out Timer t)) timers.Add(t);
            double rt = clock.Elapsed.TotalSeconds;
            List<Timer> due = timers.Where(t => t.due <= (t.realtime ? rt : time)).OrderBy(t => t.due).ToList();
            foreach (Timer t in due) timers.Remove(t);
            foreach (Timer t in due) if (t.action != null) Safe(t.action, "timer");
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && pendingStart.Count > 0; guard++)
            {
                bool any = false;
                foreach (Behaviour b in pendingStart.ToList())
                {
                    if (b.m_destroyed) { pendingStart.Remove(b); continue; }
                    if (!b.m_awoken || !b.m_enabled || !b.m_gameObject.IsLive) continue;
                    pendingStart.Remove(b);
                    b.m_started = true;
                    any = true;
                    // Start is called through reflection, and any IEnumerator it returns is
                    // discarded, so the body of an IEnumerator Start never runs here; Unity runs
                    // such a Start as a coroutine.
                    if (b is MonoBehaviour mb) CallMessage(mb, "Start", null, false);
                }
                if (!any) break;
            }
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToList())
            {
                if (e.owner.m_destroyed) { invokes.Remove(e); continue; }
                if (e.due > time) continue;
                if (e.repeat > 0f) e.due += e.repeat; else invokes.Remove(e);
                MethodInfo m = FindMethod(e.owner.GetType(), e.method);
                if (m != null) Safe(() => m.Invoke(e.owner, null), e.owner.GetType().Name + "." + e.method);
                else Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        // ---------------------------------------------------------------- lifecycle
        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Added(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (b is MonoBehaviour mb) behaviours.Add(mb);
            pendingStart.Add(b);
            if (building == 0 && c.m_gameObject.IsLive) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                if (b is MonoBehaviour mb) CallMessage(mb, "Awake", null, false);
            }
            if (!b.m_destroyed && b.m_enabled && !b.m_onEnabled && b.m_gameObject.IsLive) EnableBehaviour(b);
        }

        internal static void Activate(GameObject go)
        {
            if (building > 0) return;
            ActivateTree(go);
        }
        static void ActivateTree(GameObject go)
        {
            if (go.m_destroyed || !go.IsLive) return;
            foreach (Component c in go.m_components.ToList())
            {
                if (!go.IsLive) return;
                if (c is Behaviour b && !b.m_destroyed) Wake(b);
            }
            foreach (Transform child in go.transform.m_children.ToList()) ActivateTree(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (building > 0) return;
            DeactivateTree(go);
        }
        static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToList())
            {
                if (c is Behaviour b && b.m_onEnabled) DisableBehaviour(b);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform child in go.transform.m_children.ToList())
                if (child.gameObject.m_activeSelf) DeactivateTree(child.gameObject);
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            b.m_onEnabled = true;
            if (b is MonoBehaviour mb) CallMessage(mb, "OnEnable", null, false);
        }
        internal static void DisableBehaviour(Behaviour b)
        {
            b.m_onEnabled = false;
            if (b is MonoBehaviour mb) CallMessage(mb, "OnDisable", null, false);
        }

        /// <summary>Builds objects without waking them; the caller wakes the tree afterwards.</summary>
        internal static void BeginBuild() { building++; }
        internal static void EndBuild(IEnumerable<GameObject> built)
        {
            building--;
            if (building == 0) foreach (GameObject go in built.ToList()) ActivateTree(go);
        }

        // ---------------------------------------------------------------- destroy
        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            destroyQueue.Add(new KeyValuePair<double, Object>(time + Math.Max(0f, t), obj));
        }
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyTree(go, true);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_destroyed = true;
        }
        internal static void FlushDestroy(bool onlyDue)
        {
            List<KeyValuePair<double, Object>> due = destroyQueue.Where(p => p.Key <= time).ToList();
            foreach (var p in due) destroyQueue.Remove(p);
            foreach (var p in due) DestroyNow(p.Value);
        }
        static void DestroyTree(GameObject go, bool callbacks)
        {
            if (go.m_destroyed) return;
            if (callbacks && go.IsLive) DeactivateTree(go);
            DestroyRecursive(go, callbacks);
            if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
        }
        static void DestroyRecursive(GameObject go, bool callbacks)
        {
            foreach (Transform child in go.transform.m_children.ToList()) DestroyRecursive(child.gameObject, callbacks);
            foreach (Component c in go.m_components.ToList())
            {
                if (callbacks && c is MonoBehaviour mb && mb.m_awoken) CallMessage(mb, "OnDestroy", null, false);
                c.m_destroyed = true;
                if (c is MonoBehaviour m2) { behaviours.Remove(m2); StopCoroutines(m2); }
                if (c is Behaviour b) pendingStart.Remove(b);
            }
            go.m_destroyed = true;
            objects.Remove(go);
            if (go.m_onDestroy != null) foreach (IDisposable d in go.m_onDestroy.ToList()) Safe(d.Dispose, "AddTo");
        }
        static void DestroyComponent(Component c)
        {
            // Destroying a Transform here destroys its whole GameObject; Unity refuses to destroy
            // a Transform and logs an error instead.
            if (c is Transform) { DestroyTree(c.m_gameObject, true); return; }
            if (c is Behaviour b && b.m_onEnabled) DisableBehaviour(b);
            if (c is MonoBehaviour mb && mb.m_awoken) CallMessage(mb, "OnDestroy", null, false);
            c.m_destroyed = true;
            c.m_gameObject.m_components.Remove(c);
            if (c is MonoBehaviour m2) { behaviours.Remove(m2); StopCoroutines(m2); }
            if (c is Behaviour b2) pendingStart.Remove(b2);
        }
        internal static void AddOnDestroy(GameObject go, IDisposable d)
        {
            if (go.m_destroyed) { d.Dispose(); return; }
            (go.m_onDestroy ?? (go.m_onDestroy = new List<IDisposable>())).Add(d);
        }

        // ---------------------------------------------------------------- lookups
        internal static IEnumerable<Object> LiveComponents(Type type)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (!go.IsLive) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (Component c in go.m_components.ToList())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                methodCache[key] = found;
                return found;
            }
        }

        /// <summary>Calls a message on a behaviour as Unity does; exceptions are logged, not thrown.</summary>
        internal static bool CallMessage(MonoBehaviour mb, string name, object arg, bool withArg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { withArg || arg != null ? arg : null };
            Safe(() => m.Invoke(mb, args), mb.GetType().Name + "." + name);
            return true;
        }

        internal static void Safe(Action a, string where)
        {
            try { a(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                // Exceptions go to Console.Error rather than through Debug.LogException and
                // Unity's log handlers; as in Unity, the frame goes on after them.
                Console.Error.WriteLine("Exception in " + where + ": " + e);
            }
        }

        // ---------------------------------------------------------------- invoke
        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner != null && !owner.m_gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, handle = new Coroutine() };
            r.handle.routine = routine;
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }
        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (Routine r in routines.ToList())
                if (r.owner == (object)owner && (r.handle == routine || r.handle.routine == routine)) Finish(r);
        }
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Routine r in routines.ToList()) if (r.owner == (object)owner) Finish(r);
        }
        static void Finish(Routine r) { routines.Remove(r); r.handle.done = true; }

        static bool Ready(Routine r, bool endOfFrame)
        {
            object w = r.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w == null) return true;
            if (w is WaitForSeconds || w is WaitForSecondsRealtime) return (r.realtimeWait ? clock.Elapsed.TotalSeconds : time) >= r.waitUntil;
            if (w is Coroutine c) return c.done;
            if (w is AsyncOperation op) return op.isDone;
            // Any other yield value, WaitForFixedUpdate included, resumes on the next frame just
            // like null; Unity resumes WaitForFixedUpdate after the next physics step.
            return true;
        }

        static void StepRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
            {
                if (!routines.Contains(r)) continue;
                if (r.owner != null && (r.owner.m_destroyed || !r.owner.m_gameObject.IsLive)) { Finish(r); continue; }
                if (Ready(r, endOfFrame)) Step(r);
            }
        }

        static void Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception in coroutine: " + e);
                    Finish(r);
                    return;
                }
                if (!more) { r.stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator nested && !(cur is Coroutine)) { r.stack.Push(nested); continue; }
                r.wait = cur;
                if (cur is WaitForSeconds ws) { r.realtimeWait = false; r.waitUntil = time + ws.seconds; }
                else if (cur is WaitForSecondsRealtime wr) { r.realtimeWait = true; r.waitUntil = clock.Elapsed.TotalSeconds + wr.seconds; }
                return;
            }
            Finish(r);
        }

        // ---------------------------------------------------------------- scenes
        internal static AsyncOperation LoadSceneAsync(int index)
        {
            AsyncOperation op = new AsyncOperation { sceneIndex = index };
            pendingSceneOp = op;
            return op;
        }
        internal static void RequestScene(int index) { pendingScene = index; }

        static void DoLoadScene(int index)
        {
            if (!scenes.TryGetValue(index, out var scene)) throw new ArgumentException("Scene " + index + " is not registered.");
            foreach (GameObject go in objects.ToList())
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_persistent && !go.m_asset) DestroyTree(go, true);
            activeSceneName = scene.Key;
            activeSceneIndex = index;
            long mark = order;
            BeginBuild();
            try { scene.Value(); }
            finally
            {
                EndBuild(objects.Where(g => g.m_order > mark && g.transform.m_parent == null && !g.m_asset).ToList());
            }
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
