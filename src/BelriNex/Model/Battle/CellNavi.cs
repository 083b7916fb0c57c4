/*
 * Computes travel costs across the city grid with Dijkstra's algorithm. Update must run first: it
 * sizes the grid from the city size and marks each cell that a building covers. Find fills a cost
 * for every cell from one start cell. A straight step costs 100 and a diagonal step 141, plus the
 * building's hit points when the step enters a different building's cell. DistanceTo reads the
 * result. Full runs Find from every cell in turn, which leaves only the last search's costs.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.User;
using Common.Geometry;
namespace BelriNex.Model.Battle
{
	public class CellNavi
	{
		private static readonly Direction[] Directions = InitDirections();
		private class Direction
		{
			public int Dx;
			public int Dy;
			public int Weight;
		}

		IBuilding[] _field; 
		/// <summary>
		/// Cost from the last Find's start cell; int.MaxValue marks cells not yet reached.
		/// </summary>
		int[] _weight;
		private int _width;
		private int _height;
		/// <summary>
		/// Priority queue of cell indexes that can also lower the key of a queued cell.
		/// </summary>
		private readonly LookBackHeap _queue = new LookBackHeap(0);

		public CellNavi()
		{
		}

		private static Direction[] InitDirections()
		{
			var directions = new List<Direction>();
			AddDirection(directions, 1, 0);
			AddDirection(directions, 1, 1);
			AddDirection(directions, 0, 1);
			AddDirection(directions, -1, 1);
			AddDirection(directions, -1, 0);
			AddDirection(directions, -1, -1);
			AddDirection(directions, 0, -1);
			AddDirection(directions, 1, -1);
			return directions.ToArray();
		}

		private static void AddDirection(List<Direction> result, int dx, int dy)
		{
			int manhattanDist = Math.Abs(dx) + Math.Abs(dy);
			result.Add(new Direction()
			{
				Dx = dx,
				Dy = dy,
				// 141 approximates 100 * Sqrt(2)
				Weight = manhattanDist == 2 ? 141 : 100,
			});
		}

		public void Update(FSize citySize, IEnumerable<IBuilding> buildings)
		{
			_width = citySize.Width.IntValue;
			_height = citySize.Height.IntValue;
			_field = new IBuilding[_width * _height];
			_weight = new int[_width*_height];
			foreach (var b in buildings)
			{
				var rect = b.Rect();

				int fromY = rect.Y1.IntValue;
				int toY = rect.Y2.IntValue;
				int toX = rect.X2.IntValue;
				// Rects are half-open: X1 = 2 and X2 = 4 marks columns 2 and 3. Where buildings
				// overlap, the later one wins.
				for (int x = rect.X1.IntValue; x < toX; x++)
					for (int y = fromY; y < toY; y++)
						_field[x + y * _width] = b;
			}
		}

		public void Find(int x, int y)
		{
			_queue.Reset(_width*_height);
			// Cells are stored row by row, at index x + y * width. On a grid 10 wide, (3,2) is
			// cell 23.
			int i = x + y*_width;
			_queue.Push(i, 0);
			for (int j = 0, lj = _weight.Length; j != lj; j++)
				_weight[j] = int.MaxValue;
			_weight[i] = 0;
			while (_queue.Count > 0)
			{
				i = _queue.PopMin();
				y = i / _width;
				x = i - y * _width;
				var weight = _weight[i];
				var building = _field[i];
				for (int j = 0; j != Directions.Length; j++)
				{
					var d = Directions[j];
					var x1 = x + d.Dx; if (x1 < 0 || x1 >= _width) continue;
					var y1 = y + d.Dy; if (y1 < 0 || y1 >= _height) continue;
					var idx = x1 + y1 * _width;

					var onBuilding = _field[idx];
					// A step onto open ground or within the same building costs only the step.
					// Entering another building adds its hit points, so a diagonal step from open
					// ground into a 500-HP building costs 641.
					var w = weight +
						(onBuilding == null || onBuilding == building
							? 0
							: onBuilding.LevelDescription().HitPoints)
						+ d.Weight;

					UpdateWeight(idx, w);
				}
			}
		}

		private void UpdateWeight(int idx, int w)
		{
			// Only a lower cost is kept. A cell reached for the first time is pushed, and a cell
			// already queued has its key lowered.
			if (_weight[idx] > w)
			{
				if (_weight[idx] == int.MaxValue)
					_queue.Push(idx, w);
				else _queue.ShiftUp(idx, w);
				_weight[idx] = w;
			}
		}

		public string Full(out int searches)
		{
			// The count returned is width times height, and the string is always empty.
			searches = 0;
			for (int x = 0, lx = _width; x != lx; x++)
				for (int y = 0, ly = _height; y != ly; y++)
				{
					searches++;
					Find(x, y);
				}
			return String.Empty;
		}

		public int DistanceTo(int x, int y)
		{
			return _weight[x + y*_width];
		}
	}
}
