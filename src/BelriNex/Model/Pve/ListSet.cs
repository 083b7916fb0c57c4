using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelriNex.Model.Pve
{
    /// <summary>
    /// A set that keeps the order in which items were added, so it can be indexed.
    /// </summary>
    public class ListSet<T> : ICollection<T>
    {
        private readonly List<T> _list = new List<T>();
        private readonly HashSet<T> _set = new HashSet<T>();

        public int Count => _list.Count;
        public bool IsReadOnly => false;
        public T this[int index] => _list[index];

        /// <summary>
        /// Adding an item already held does nothing.
        /// </summary>
        public void Add(T item)
        {
            if (_set.Add(item))
                _list.Add(item);
        }

        public bool Remove(T item)
        {
            return _set.Remove(item) && _list.Remove(item);
        }

        public bool Contains(T item)
        {
            return _set.Contains(item);
        }

        public void Clear()
        {
            _list.Clear();
            _set.Clear();
        }

        public List<T> ToList()
        {
            return _list.ToList();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
