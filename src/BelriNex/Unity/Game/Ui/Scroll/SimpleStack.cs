/*
 * A list-backed last-in first-out stack that can also be walked from oldest to newest without
 * removing anything.
 */
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    /// <summary>
    /// Stack of spare scroll entries; enumerates from the bottom without popping.
    /// </summary>
    public class SimpleStack<T>
    {
        private readonly List<T> _items;

        public SimpleStack(int capacity)
        {
            _items = new List<T>(capacity);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Push(T item)
        {
            _items.Add(item);
        }

        public T Pop()
        {
            // Pop on an empty stack throws, since index -1 is read; check Count first.
            var last = _items.Count - 1;
            var item = _items[last];
            _items.RemoveAt(last);
            return item;
        }

        public List<T>.Enumerator GetEnumerator()
        {
            // A struct enumerator; pushing or popping while walking it makes the next MoveNext
            // throw.
            return _items.GetEnumerator();
        }
    }
}
