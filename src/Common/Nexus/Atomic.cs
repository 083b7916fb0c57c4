/*
 * Wraps Volatile and Interlocked so that int flags and counters shared between threads are read,
 * written and changed atomically through a ref to the field itself.
 */
using System.Threading;

namespace Common.Nexus
{
    /// <summary>
    /// Interlocked operations on int flags and counters; Inc and Dec return the new value.
    /// </summary>
    public static class Atomic
    {
        public static int Read(ref int location)
        {
            return Volatile.Read(ref location);
        }

        public static void Write(ref int location, int value)
        {
            Volatile.Write(ref location, value);
        }

        public static int Inc(ref int location)
        {
            return Interlocked.Increment(ref location);
        }

        public static int Dec(ref int location)
        {
            return Interlocked.Decrement(ref location);
        }

        /// <summary>
        /// Returns the field's prior value, and the swap happened only if that value equals
        /// comparand.
        /// </summary>
        public static int CompareExchange(ref int location, int value, int comparand)
        {
            return Interlocked.CompareExchange(ref location, value, comparand);
        }
    }
}
