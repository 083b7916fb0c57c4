/*
 * Keeps items in a circular array where logical index i lives in slot (_head + i) modulo the
 * length, so adding at the back and removing from the front move nothing else. A full array
 * doubles in size. All access goes through Slot, which rejects indexes outside 0 to Count - 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Common.Nexus
{
    /// <summary>
    /// Double-ended queue on a ring buffer; index 0 is the front. Add appends to the back.
    /// </summary>
    public class Deque<T> : ICollection<T>
    {
        /// <summary>
        /// Starts with four slots; Clear keeps the current length.
        /// </summary>
        private T[] _items = new T[4];
        private int _head;
        private int _count;

        public int Count { get { return _count; } }
        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get { return _items[Slot(index)]; }
            set { _items[Slot(index)] = value; }
        }

        public void AddToBack(T item)
        {
            // CopyTo writes the items front-first into the doubled array, so the front lands in
            // slot 0 and _head can reset.
            if (_count == _items.Length)
            {
                var items = new T[_items.Length * 2];
                CopyTo(items, 0);
                _items = items;
                _head = 0;
            }
            // Wraps past the array end: with 4 slots, _head 3 and 2 items, the new item lands in
            // slot (3 + 2) % 4 = 1.
            _items[(_head + _count) % _items.Length] = item;
            ++_count;
        }

        public T RemoveFromFront()
        {
            if (_count == 0)
                throw new InvalidOperationException("Deque is empty");
            var item = _items[_head];
            // Clearing the vacated slot stops the array from holding on to the removed item.
            _items[_head] = default(T);
            _head = (_head + 1) % _items.Length;
            --_count;
            return item;
        }

        public T Front()
        {
            return this[0];
        }

        public T Back()
        {
            // On an empty deque this asks for index -1, which Slot rejects.
            return this[_count - 1];
        }

        public void Add(T item)
        {
            AddToBack(item);
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _items.Length);
            _head = 0;
            _count = 0;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public int IndexOf(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i != _count; ++i)
                if (comparer.Equals(this[i], item))
                    return i;
            return -1;
        }

        public bool Remove(T item)
        {
            var index = IndexOf(item);
            if (index < 0)
                return false;
            // Only the first equal item is removed, and every later item shifts one place toward
            // the front.
            for (var i = index; i < _count - 1; ++i)
                this[i] = this[i + 1];
            this[_count - 1] = default(T);
            --_count;
            return true;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (var i = 0; i != _count; ++i)
                array[arrayIndex + i] = this[i];
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i != _count; ++i)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int Slot(int index)
        {
            if (index < 0 || index >= _count)
                throw new ArgumentOutOfRangeException("index");
            return (_head + index) % _items.Length;
        }
    }
}
