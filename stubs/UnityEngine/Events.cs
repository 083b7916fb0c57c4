// Stands in for Unity's events (UnityEngine.Events): listeners kept in a list and called in order by Invoke, after the
// calls the event's asset was saved with (UnityEventTools.AddPersistentListener), which a copy makes on its own copies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates Unity's events with plain delegate lists; persistent calls come only from
    /// UnityEventTools.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public enum PersistentListenerState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        internal readonly List<Delegate> persistent = new List<Delegate>();
        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].Method.Name;
        public Object GetPersistentTarget(int index) => (Object)persistent[index].Target;
        /// <summary>
        /// Does nothing in this stub, so a persistent call set to Off still runs, unlike Unity,
        /// where Off stops that call.
        /// </summary>
        public void SetPersistentListenerState(int index, PersistentListenerState state) { }
        public void RemoveAllListeners() => listeners.Clear();
        protected void Call(params object[] args)
        {
            foreach (var l in listeners.ToArray()) l.DynamicInvoke(args);
        }
        internal UnityEventBase CopyFor(Func<object, object> copyOf)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var call in persistent)
                copy.persistent.Add(Delegate.CreateDelegate(call.GetType(), copyOf(call.Target), call.Method));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (var l in persistent.Concat(listeners).ToArray()) ((UnityAction)l)(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var l in persistent.Concat(listeners).ToArray()) ((UnityAction<T0>)l)(arg0); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        /// <summary>
        /// Persistent calls are skipped here and in the three-argument Invoke, while Unity calls
        /// them before the runtime listeners.
        /// </summary>
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in listeners.ToArray()) ((UnityAction<T0, T1>)l)(arg0, arg1); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var l in listeners.ToArray()) ((UnityAction<T0, T1, T2>)l)(arg0, arg1, arg2); }
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) => unityEvent.persistent.Add(call);
        public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) => unityEvent.persistent.Add(call);
    }
}
