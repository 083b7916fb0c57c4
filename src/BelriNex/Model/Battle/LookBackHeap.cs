namespace BelriNex.Model.Battle
{
	/// <summary>
	/// Binary min-heap of ids 0..capacity-1 by priority that remembers where each id sits, so a
	/// queued id can have its priority lowered in place (ShiftUp), as Dijkstra needs.
	/// </summary>
	public class LookBackHeap
	{
		private int[] _ids;
		private int[] _priorities;
		private int[] _positions;

		public LookBackHeap(int capacity)
		{
			Reset(capacity);
		}

		public int Count { get; private set; }

		/// <summary>
		/// Empties the heap and makes room for ids below capacity.
		/// </summary>
		public void Reset(int capacity)
		{
			if (_ids == null || _ids.Length < capacity)
			{
				_ids = new int[capacity];
				_priorities = new int[capacity];
				_positions = new int[capacity];
			}
			for (var i = 0; i != _positions.Length; ++i)
				_positions[i] = -1;
			Count = 0;
		}

		public void Push(int id, int priority)
		{
			var i = Count++;
			_ids[i] = id;
			_priorities[i] = priority;
			_positions[id] = i;
			Up(i);
		}

		public int PopMin()
		{
			var id = _ids[0];
			_positions[id] = -1;
			--Count;
			if (Count > 0)
			{
				Move(Count, 0);
				Down(0);
			}
			return id;
		}

		/// <summary>
		/// Lowers the priority of a queued id; an id no longer queued is pushed again.
		/// </summary>
		public void ShiftUp(int id, int priority)
		{
			var i = _positions[id];
			if (i < 0)
			{
				Push(id, priority);
				return;
			}
			_priorities[i] = priority;
			Up(i);
		}

		private void Up(int i)
		{
			var id = _ids[i];
			var priority = _priorities[i];
			while (i > 0)
			{
				var parent = (i - 1) / 2;
				if (_priorities[parent] <= priority)
					break;
				Move(parent, i);
				i = parent;
			}
			Set(i, id, priority);
		}

		private void Down(int i)
		{
			var id = _ids[i];
			var priority = _priorities[i];
			while (true)
			{
				var child = i * 2 + 1;
				if (child >= Count)
					break;
				if (child + 1 < Count && _priorities[child + 1] < _priorities[child])
					++child;
				if (_priorities[child] >= priority)
					break;
				Move(child, i);
				i = child;
			}
			Set(i, id, priority);
		}

		private void Move(int from, int to)
		{
			Set(to, _ids[from], _priorities[from]);
		}

		private void Set(int i, int id, int priority)
		{
			_ids[i] = id;
			_priorities[i] = priority;
			_positions[id] = i;
		}
	}
}
