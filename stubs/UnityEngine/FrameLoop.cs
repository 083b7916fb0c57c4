// Stands in for Unity's player loop: FrameLoop.Step() advances one frame, calling the MonoBehaviour messages in Unity's order,
// and runs coroutines, Invoke and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the stub frame by frame: Step runs each phase in turn over the registered behaviours,
    /// coroutines, pending Invoke calls and pending destruction, all kept in static lists shared by
    /// every object.
    /// </summary>
    public static class FrameLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Advances one frame: time, Start of new behaviours, Update, Invoke, coroutines, LateUpdate, rendering, end of frame, destruction.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.NewFrame();
            foreach (var b in Live()) if (!b.started && Ready(b))
                {
                    b.started = true;
                    if (Invoke(b, "Start", null) is IEnumerator routine) b.StartCoroutine(routine);
                }
            // FixedUpdate runs exactly once per Step in this stub, whatever the delta, while Unity
            // runs it zero or more times per frame to keep a fixed timestep.
            foreach (var b in Live()) if (b.started && Ready(b)) Invoke(b, "FixedUpdate", null);
            foreach (var b in Live()) if (b.started && Ready(b)) Invoke(b, "Update", null);
            RunInvokes();
            RunCoroutines(false);
            foreach (var b in Live()) if (b.started && Ready(b)) Invoke(b, "LateUpdate", null);
            foreach (var camera in Camera.allCameras) camera.Render();
            RunCoroutines(true);
            // Destruction happens here after rendering and end-of-frame coroutines, while Unity
            // finishes it after the current Update loop and before rendering.
            foreach (var (obj, _) in pendingDestroy.Where(p => p.time <= Time.time).ToArray())
            {
                pendingDestroy.RemoveAll(p => ReferenceEquals(p.obj, obj));
                if (obj) DestroyNow(obj);
            }
        }

        /// <summary>Sends a message (e.g. OnApplicationPause) to every active behaviour, as the player does.</summary>
        public static void Broadcast(string methodName, object value = null)
        {
            foreach (var b in Live()) if (Ready(b)) Call(b, methodName, value);
        }

        /// <summary>Quits as the player does at the end of a run: OnApplicationQuit to every active behaviour, Application.quitting, PlayerPrefs saved.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            Application.Quitting();
            PlayerPrefs.Save();
            PlayerPrefs.Unload();
        }

        static MonoBehaviour[] Live() => behaviours.Where(b => !b.destroyed).ToArray();
        // a behaviour destroyed earlier in the same pass is skipped
        static bool Ready(MonoBehaviour b) => !b.destroyed && b.isActiveAndEnabled;

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
        }
        internal static void Added(Component c)
        {
            Register(c);
            if (c is MonoBehaviour) Sync(c.gameObject);
        }

        // brings Awake / OnEnable / OnDisable up to date with the active and enabled state of a tree
        internal static void Sync(GameObject root)
        {
            foreach (var go in root.Tree().ToArray())
            {
                var active = go.activeInHierarchy;
                if (!active) coroutines.RemoveAll(c => c.owner.gameObject == go);
                foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b.destroyed) continue;
                    if (active && !b.awoken) { b.awoken = true; Invoke(b, "Awake", null); }
                    var now = active && b.enabled && !b.destroyed;
                    if (now == b.notifiedEnabled) continue;
                    b.notifiedEnabled = now;
                    Invoke(b, now ? "OnEnable" : "OnDisable", null);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is GameObject || obj is Component) pendingDestroy.Add((obj, Time.time + delay));
            else if (delay <= 0f) obj.destroyed = true;
            else pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            // A Transform passed here is silently left alone, where Unity also leaves it but logs
            // an error.
            if (obj is GameObject go)
            {
                var tree = go.Tree().ToArray();
                var all = tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
                foreach (var b in all) if (b.notifiedEnabled) { b.notifiedEnabled = false; Invoke(b, "OnDisable", null); }
                foreach (var b in all) if (b.awoken) Invoke(b, "OnDestroy", null);
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) Forget(c);
                    GameObject.All.Remove(g);
                }
            }
            else if (obj is Component c && !(obj is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    if (b.notifiedEnabled) { b.notifiedEnabled = false; Invoke(b, "OnDisable", null); }
                    if (b.awoken) Invoke(b, "OnDestroy", null);
                }
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else if (!(obj is Transform)) obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (!(c is MonoBehaviour b)) return;
            behaviours.Remove(b);
            coroutines.RemoveAll(r => r.owner == b);
            invokes.RemoveAll(i => i.owner == b);
        }

        // Unity finds the messages by name, private ones included
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[key] = m;
        }

        static object Invoke(Object target, string name, object value)
        {
            var m = FindMethod(target.GetType(), name, value == null ? 0 : 1) ?? (value == null ? null : FindMethod(target.GetType(), name, 0));
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static bool Call(Object target, string name, object value)
        {
            var m = FindMethod(target.GetType(), name, value == null ? 0 : 1) ?? FindMethod(target.GetType(), name, value == null ? 1 : 0);
            if (m == null) return false;
            Invoke(target, name, value);
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && match(c)).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.endOfFrame != endOfFrame || c.frame == Time.frameCount) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (c.Waiting()) continue;
                Resume(c);
            }
        }

        static void Resume(Coroutine c)
        {
            c.frame = Time.frameCount;
            c.endOfFrame = false;
            c.waitUntil = float.NegativeInfinity;
            c.waitFor = null;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; c.stack.Clear(); break; }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                else if (y is WaitForEndOfFrame) c.endOfFrame = true;
                else if (y != null) c.waitFor = y;
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) =>
            invokes.Add((owner, method, Time.time + time, rate));
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invokes.Any(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.time > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.rate >= 0f) invokes.Add((inv.owner, inv.method, inv.time + Mathf.Max(inv.rate, 0.0001f), inv.rate));
                if (inv.owner && inv.owner.isActiveAndEnabled) Invoke(inv.owner, inv.method, null);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal bool done, endOfFrame;
        internal int frame = -1;
        internal float waitUntil = float.NegativeInfinity;
        internal object waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool Runs(IEnumerator routine) => stack.Contains(routine);
        internal bool Waiting()
        {
            if (Time.time < waitUntil) return true;
            switch (waitFor)
            {
                case Coroutine c: return !c.done;
                case CustomYieldInstruction y: return y.keepWaiting;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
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
        /// <summary>
        /// Starts finished, and progress is only ever 0 or 1, unlike Unity's gradual progress.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// Stored but unused in this stub, while Unity uses it to order pending async loads.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// Stored but never read in this stub, whereas Unity holds a scene load at 0.9 progress
        /// while it is false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Adding a handler calls it at once even when isDone is false, and removing does nothing;
        /// Unity calls it on completion, at once only if already complete, and can remove it.
        /// </summary>
        public event Action<AsyncOperation> completed { add => value(this); remove { } }
    }
}
