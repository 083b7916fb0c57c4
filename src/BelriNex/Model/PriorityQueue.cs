/*
 * Thin wrapper over the .NET PriorityQueue that stores each value together with its priority, so
 * Top and Pop return both.
 */
using System.Collections.Generic;

namespace BelriNex.Model {
    /// <summary>
    /// Min-heap of values by priority: Top is the pair with the lowest priority.
    /// </summary>
    public class PriorityQueue<TPriority, TValue> {
        private readonly System.Collections.Generic.PriorityQueue<KeyValuePair<TPriority, TValue>, TPriority> _queue =
            new System.Collections.Generic.PriorityQueue<KeyValuePair<TPriority, TValue>, TPriority>();

        public int Count { get { return _queue.Count; } }

        /// <summary>
        /// Peek and Dequeue throw InvalidOperationException on an empty queue, so check Count
        /// first. Values with equal priorities come out in no set order.
        /// </summary>
        public KeyValuePair<TPriority, TValue> Top { get { return _queue.Peek(); } }

        public void Add(TPriority priority, TValue value) {
            _queue.Enqueue(new KeyValuePair<TPriority, TValue>(priority, value), priority);
        }

        public KeyValuePair<TPriority, TValue> Pop() {
            return _queue.Dequeue();
        }

        public void Clear() {
            _queue.Clear();
        }
    }
}
