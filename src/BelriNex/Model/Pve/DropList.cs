using System;
using System.Collections;
using System.Collections.Generic;

namespace BelriNex.Model.Pve
{
    /// <summary>
    /// An always empty list that drops what is added: it takes the fields that old data still
    /// carries and that nothing reads any more.
    /// </summary>
    public class DropList<T> : IList<T>
    {
        public static readonly DropList<T> Instance = new DropList<T>();

        public int Count => 0;
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { throw new ArgumentOutOfRangeException("index"); }
            set { }
        }

        public void Add(T item)
        {
        }

        public void Insert(int index, T item)
        {
        }

        public void RemoveAt(int index)
        {
        }

        public bool Remove(T item)
        {
            return false;
        }

        public void Clear()
        {
        }

        public bool Contains(T item)
        {
            return false;
        }

        public int IndexOf(T item)
        {
            return -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
