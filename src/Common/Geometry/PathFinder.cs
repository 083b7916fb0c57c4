/*
 * Runs breadth-first searches over a Cols×Rows grid with four-way moves, asking an
 * IPathFinderContext which cells are walkable. Find builds a shortest path between two cells, and
 * FindBorder collects the cells where the flood from a start cannot go farther. Both reuse the
 * _queue and _paths buffers and reallocate them only when the grid size changes, so one instance
 * runs one search at a time. PathFinderContextProxy wraps another context to block one extra cell.
 */
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Geometry
{
	public class PathFinder
	{
		public PathFinder()
		{
		}
		
		/// <summary>
		/// The order matters: _paths stores the index plus one of the move used to reach a cell,
		/// and Find steps back through the same entry.
		/// </summary>
		static readonly Vector[] Neighbors = {
			new Vector(1, 0), 
			new Vector(0, 1),
			new Vector(0, -1),
			new Vector(-1, 0)
		};
		
		Vector[] _queue;
		int[] _paths;

		/// <summary>
		/// Searches backward from end, storing for each reached cell the move that led to it, and
		/// stops as soon as begin is reached; begin itself need not be walkable. The path is then
		/// read from begin toward end, with both included. When begin equals end, end's MaxValue
		/// mark makes the method return true with just begin in result.
		/// </summary>
		public bool Find(IPathFinderContext context, IList<Vector> result, Vector begin, Vector end) {
			int Cols = context.Cols;
			int Rows = context.Rows;
			
			int bufType = Cols * Rows;
			if (_paths == null || _paths.Length != bufType) {
				_paths = new int[bufType];
				_queue = new Vector[bufType];
			} else {
				ArrayUtils.Fill (_paths, 0);
			}
			
			if (result != null)
				result.Clear();
			
			// Backward BSF
			int h = 0;
			int t = 1;
			_queue[0] = end;
			// MaxValue marks end as visited without being a valid move index.
			_paths[end.Y * Cols + end.X] = int.MaxValue;
			while (h < t) {
				var cur = _queue[h++];
				for(int i = 0; i != Neighbors.Length; ++i) {
					var nx = cur + Neighbors[i];
					if (nx.X < 0 || nx.X >= Cols || nx.Y < 0 || nx.Y >= Rows)
						continue;
					
					int index = (nx.Y * Cols + nx.X);
					if (begin == nx) {
						_paths[index] = i + 1;
						h = t; // break
						break;
					}
					if (_paths[index] == 0 && context.Walkable(nx)) {
						_paths[index] = i + 1;
						_queue[t++] = nx;
					}
				}
			}
			
			if (_paths[begin.Y * Cols + begin.X] == 0)
				return false;
			
			if (result != null) {
				var v = begin;
				result.Add (v);
				
				while (v != end) {
					// The cell was reached by adding this move, so subtracting it gives the
					// neighbor one step closer to end.
					v = v - Neighbors [_paths [v.Y * Cols + v.X] - 1];
					result.Add(v);
				}
			}
			return true;
		}

		/// <summary>
		/// Floods from begin, storing the BFS distance plus one for each cell. It adds to result,
		/// in visiting order, each cell that has no walkable neighbor at a greater distance.
		/// </summary>
		public void FindBorder(IPathFinderContext context, IList<Vector> result, Vector begin) {
			int Cols = context.Cols;
			int Rows = context.Rows;

			int bufType = Cols * Rows;
			if (_paths == null || _paths.Length != bufType) {
				_paths = new int[bufType];
				_queue = new Vector[bufType];
			} else {
				ArrayUtils.Fill (_paths, 0);
			}

			if (result != null)
				result.Clear();

			_queue [0] = begin;

			int h = 0;
			int t = 1;
			_paths [begin.Y * Cols + begin.X] = 1;
			while (h < t) {
				var cur = _queue [h++];
				var curp = _paths [cur.Y * Cols + cur.X];

				bool border = true;

				for (int i = 0; i != Neighbors.Length; ++i) {
					var nx = cur + Neighbors [i];
					if (nx.X < 0 || nx.X >= Cols || nx.Y < 0 || nx.Y >= Rows)
						continue;

					int index = (nx.Y * Cols + nx.X);
					if (context.Walkable(nx)) {
						if (_paths [index] == 0) {
							_paths [index] = curp + 1;
							_queue [t++] = nx;
							border = false;
						} else if (_paths [index] > curp) {
							border = false;
						}
					}
				}

				if (border && result != null) {
					result.Add (cur);
				}

			}

		}
	}

	/// <summary>
	/// Forwards every call to another context but treats _extraBlock as unwalkable. Bind must run
	/// first, because every member reads _impl.
	/// </summary>
	public class PathFinderContextProxy : IPathFinderContext {

		private IPathFinderContext _impl;
		private Vector _extraBlock;

		public void Bind(IPathFinderContext impl, Vector v) {
			_impl = impl;
			_extraBlock = v;
		}

		public int Cols { get { return _impl.Cols;	} }
		public int Rows { get { return _impl.Rows; } }
	
		public bool Walkable(Vector v)
		{
			return v != _extraBlock && _impl.Walkable (v);
		}
	}
}
