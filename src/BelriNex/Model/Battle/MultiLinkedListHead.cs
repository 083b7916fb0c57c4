using System.Collections.Generic;
using System.Threading;

namespace BelriNex.Model.Battle
{
	/// <summary>
	/// Links of one element in one list: the element keeps one per list key, so it can be in
	/// several intrusive lists at once.
	/// </summary>
	public class PrevNext<T> where T : class
	{
		public T Prev;
		public T Next;
	}

	public interface IMultiLinkedListElementHolder<T> where T : class
	{
		Dictionary<int, PrevNext<T>> GetMultiListElement();
	}

	/// <summary>
	/// Head of an intrusive doubly linked list whose links live in the elements, under the key
	/// given to CheckInit; CheckInit() without a key takes a fresh one, for lists that may share
	/// elements with many others. Adding and removing cost O(1) and nothing is allocated per
	/// list.
	/// </summary>
	public struct MultiLinkedListHead<T> where T : class, IMultiLinkedListElementHolder<T>
	{
		private static int _lastKey = 1;

		private int _key;
		private T _first;
		private int _count;
		private bool _inited;

		public bool Inited { get { return _inited; } }
		public bool Empty { get { return _count == 0; } }
		/// <summary>
		/// True when the list is empty or holds only the given element.
		/// </summary>
		public bool EmptyOrOne(T item) { return _count == 0 || _count == 1 && _first == item; }

		public void CheckInit()
		{
			if (!_inited)
				CheckInit(Interlocked.Increment(ref _lastKey));
		}

		public void CheckInit(int key)
		{
			if (_inited)
				return;
			_key = key;
			_inited = true;
		}

		/// <summary>
		/// An element already in this list is not added twice.
		/// </summary>
		public void Add(T item)
		{
			var links = item.GetMultiListElement();
			if (links.ContainsKey(_key))
				return;
			links[_key] = new PrevNext<T> { Next = _first };
			if (_first != null)
				_first.GetMultiListElement()[_key].Prev = item;
			_first = item;
			++_count;
		}

		public void Remove(T item)
		{
			var links = item.GetMultiListElement();
			PrevNext<T> link;
			if (!links.TryGetValue(_key, out link))
				return;
			if (link.Prev != null)
				link.Prev.GetMultiListElement()[_key].Next = link.Next;
			else
				_first = link.Next;
			if (link.Next != null)
				link.Next.GetMultiListElement()[_key].Prev = link.Prev;
			links.Remove(_key);
			--_count;
		}

		/// <summary>
		/// The next element is taken before the current one is handed out, so the current one may
		/// be removed while iterating.
		/// </summary>
		public IEnumerable<T> GetEnumerator()
		{
			var key = _key;
			for (var item = _first; item != null;)
			{
				PrevNext<T> link;
				var next = item.GetMultiListElement().TryGetValue(key, out link) ? link.Next : null;
				yield return item;
				item = next;
			}
		}
	}
}
