/*
 * Runs an action once after a delay, without blocking the caller.
 */
using System;
using System.Threading.Tasks;

namespace Common.Nexus
{
    /// <summary>
    /// Runs work later on a pool thread.
    /// </summary>
    public static class Queue
    {
        public static void Delay(Action action, int milliseconds)
        {
            // The continuation task, along with any exception from the action, is not returned.
            Task.Delay(milliseconds).ContinueWith(t => action());
        }

        public static void Delay<T>(Action<T> action, T state, int milliseconds)
        {
            Task.Delay(milliseconds).ContinueWith(t => action(state));
        }
    }
}
