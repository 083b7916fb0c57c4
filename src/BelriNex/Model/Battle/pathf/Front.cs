using System;

namespace BelriNex.Model.Battle.pathf
{
	/// <summary>
	/// Пул очередей. Только пулинг очереди на каждый поток.
	/// </summary>
	public class Front
	{ 
		private Front(int size)
		{
			_data = new int[size];
			_w = new int[size];
			_pos = 0;
		}

		[ThreadStatic]
		static Front _front;
		[ThreadStatic]
		static Front _tempFront;

		/// <summary>
		/// Returns front object to store coordinates
		/// </summary>
		/// <param name="size">Number of elements to allocate</param>
		/// <returns>Front object</returns>
		public static Front Get(int size)
		{
			var f = _front;
			// Reallocated only when too small; a larger buffer is reused for smaller requests.
			if (f == null || f._data.Length < size)
				_front = f = new Front (size);
			f.Clear ();
			return f;
		}
		/// <summary>
		/// Returns alternative front object to store coordinates
		/// </summary>
		/// <param name="size">Number of elements to allocate</param>
		/// <returns>Front object</returns>
		public static Front GetTemp(int size)
		{
			var f = _tempFront;
			if (f == null || f._data.Length < size)
				_tempFront = f = new Front (size);
			f.Clear ();
			return f;
		}
		
		internal void Add(int x, int y)
		{
			// Entries added without a weight sort after all weighted ones.
			_w [_pos] = Int32.MaxValue;
			// Coordinates are packed as x + y*256, so x must stay below 256.
			_data [_pos++] = x + (y << 8);
		}

		internal void Add(int x, int y, int w)
		{
			_w [_pos] = w;
			_data [_pos++] = x + (y << 8);
		}

		internal int Size()
		{
			return _pos;
		}
		internal void Clear()
		{
			_pos = 0;
		}

		internal void Remove(int x, int y)
		{
			int v = x + (y << 8);
			int j = 0;
			// Removes every copy of the coordinate in one pass, shifting survivors left and
			// keeping the order.
			for (int i = 0; i < _pos; ++i) {
				if (_data [i] == v)
					++j;
				else if (j > 0) {
					_data [i - j] = _data [i];
					_w [i - j] = _w [i];
				}
			}
			_pos -= j;
		}

		internal readonly int[] _data;
		internal readonly int[] _w;
		internal int _pos;

		#region sorting

		/// <summary>
		/// Sort queue by weight
		/// </summary>
		public void Sort()
		{
			// The unstable sort reorders entries of equal weight; an empty queue calls
			// QuickSort(0, -1), which reads w[-1] when choosing the pivot and throws.
			QuickSort (0, _pos - 1);
		}

		/// <summary>
		/// Сокращает максимальный размер буфера до определенного размера, вырезая
		/// заведомо лишние элементы. Иначе get_Size() все равно будет оставаться большим.
		/// </summary>
		/// <param name="frontLimit">Размер до которого нужно обрезать очередь</param>
		public void Trim(int frontLimit)
		{
			// Only shrinks the count; elements beyond it stay in the buffer and are overwritten by
			// later adds.
			if (_pos > frontLimit)
				_pos = frontLimit;
		}

		private void QuickSort(int left, int right)
		{
			var w = _w;
			var L = left;
			var R = right;
			var Pivot = w[(left + right) / 2];

			while (L <= R)
			{
				while (w[L] < Pivot) L++;

				while (w[R] > Pivot) R--;

				if (L <= R)
				{
					var vw = w[L];
					w[L] = w[R];
					w[R] = vw;
					vw = _data[L];
					_data[L] = _data[R];
					_data[R] = vw;
					L++;
					R--;
				}
			}

			if (left < R) QuickSort(left, R);
			if (L < right) QuickSort(L, right);
		}
		#endregion
	}
}
