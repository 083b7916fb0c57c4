/*
 * Integer grid coordinate with vector arithmetic, squared distances, value equality and ordering
 * by X then Y. It also holds shared neighbour offset tables and a spiral walk: IterateSpiral asks
 * RingCells for the cells of each square ring and drops those outside the grid.
 */
using System;
using System.Collections.Generic;

namespace Common.Geometry
{
	/// <summary>
	/// Integer grid point or offset.
	/// </summary>
	public struct Vector : IEquatable<Vector>, IComparable<Vector>
	{
		/// <summary>
		/// The eight neighbour offsets, the four sides first, then the diagonals.
		/// </summary>
		public static readonly int[] OffsetX = { 1, 0, -1, 0, 1, -1, -1, 1 };
		/// <summary>
		/// Read together with OffsetX by index: index 0 is (1, 0) and index 4 is the diagonal (1,
		/// 1).
		/// </summary>
		public static readonly int[] OffsetY = { 0, 1, 0, -1, 1, 1, -1, -1 };

		public static Vector Zero { get { return new Vector(); } }

		public int X;
		public int Y;

		public Vector(int x, int y) {
			X = x;
			Y = y;
		}

		/// <summary>
		/// Squared length, which keeps everything in integers; (3, 4) gives 25.
		/// </summary>
		public int SMagnitude { get { return X * X + Y * Y; } }

		public int SDistanceTo(Vector v) {
			return SDistanceTo(v.X, v.Y);
		}

		public int SDistanceTo(int x, int y) {
			var dx = X - x;
			var dy = Y - y;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Cells of the w x h grid in rings of growing distance around (x, y), starting with
		/// (x, y) itself; cells off the grid are skipped.
		/// </summary>
		public static IEnumerable<Vector> IterateSpiral(int x, int y, int w, int h) {
			// Largest ring needed to reach the farthest grid edge; x = 1, y = 2 on a 5 x 4 grid
			// give max(1, 3, 2, 1) = 3.
			var maxRing = Math.Max(Math.Max(x, w - 1 - x), Math.Max(y, h - 1 - y));
			for (var r = 0; r <= maxRing; ++r) {
				for (var i = -r; i <= r; ++i) {
					foreach (var v in RingCells(x, y, r, i)) {
						if (v.X >= 0 && v.Y >= 0 && v.X < w && v.Y < h)
							yield return v;
					}
				}
			}
		}

		/// <summary>
		/// Walks column offset i of ring r: top and bottom cells always, left and right cells only
		/// for non-corner i, so each of the 8r ring cells comes out exactly once.
		/// </summary>
		private static IEnumerable<Vector> RingCells(int x, int y, int r, int i) {
			if (r == 0) {
				yield return new Vector(x, y);
				yield break;
			}
			yield return new Vector(x + i, y - r);
			yield return new Vector(x + i, y + r);
			if (i != -r && i != r) {
				yield return new Vector(x - r, y + i);
				yield return new Vector(x + r, y + i);
			}
		}

		public static Vector operator +(Vector a, Vector b) {
			return new Vector(a.X + b.X, a.Y + b.Y);
		}

		public static Vector operator -(Vector a, Vector b) {
			return new Vector(a.X - b.X, a.Y - b.Y);
		}

		public static Vector operator -(Vector a) {
			return new Vector(-a.X, -a.Y);
		}

		public static Vector operator *(Vector a, int m) {
			return new Vector(a.X * m, a.Y * m);
		}

		public static bool operator ==(Vector a, Vector b) {
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector a, Vector b) {
			return a.X != b.X || a.Y != b.Y;
		}

		public bool Equals(Vector other) {
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj) {
			return obj is Vector && Equals((Vector)obj);
		}

		public override int GetHashCode() {
			unchecked {
				// Mixes both coordinates so (1, 0) and (0, 1) hash differently; overflow wraps.
				return (X * 397) ^ Y;
			}
		}

		/// <summary>
		/// Orders by X first, so (0, 9) sorts before (1, 0).
		/// </summary>
		public int CompareTo(Vector other) {
			return X != other.X ? X.CompareTo(other.X) : Y.CompareTo(other.Y);
		}

		public override string ToString() {
			return string.Format("[{0};{1}]", X, Y);
		}
	}
}
