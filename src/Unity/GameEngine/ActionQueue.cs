using System;
using System.Collections.Generic;
using Common.Nexus;

namespace Unity.GameEngine
{
    /// <summary>
    /// Actions queued from any thread, run by Process on the thread that calls it, each once its
    /// delay has passed, in the order they fall due. A failing action is logged, or thrown when
    /// rethrow is set.
    /// </summary>
    public class ActionQueue
    {
        private readonly ILogger _log;
        private readonly bool _rethrow;
        private readonly List<KeyValuePair<DateTime, Action>> _actions = new List<KeyValuePair<DateTime, Action>>();

        public ActionQueue(LogMaker.Factory logFactory, bool rethrow)
        {
            _log = logFactory("ActionQueue");
            _rethrow = rethrow;
        }

        public void Add(Action action)
        {
            Add(action, TimeSpan.Zero);
        }

        public void Add(Action action, TimeSpan delay)
        {
            lock (_actions)
            {
                var due = DateTime.UtcNow + delay;
                var i = _actions.Count;
                while (i > 0 && _actions[i - 1].Key > due)
                    i--;
                _actions.Insert(i, new KeyValuePair<DateTime, Action>(due, action));
            }
        }

        public void Process()
        {
            var now = DateTime.UtcNow;
            while (true)
            {
                Action action;
                lock (_actions)
                {
                    if (_actions.Count == 0 || _actions[0].Key > now)
                        return;
                    action = _actions[0].Value;
                    _actions.RemoveAt(0);
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (_rethrow)
                        throw;
                    _log.Error(e, "Queued action failed");
                }
            }
        }
    }
}
