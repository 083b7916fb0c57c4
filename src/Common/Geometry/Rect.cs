using System;

namespace Common.Geometry
{
	/// <summary>
	/// Cell rectangle [X1, X2) x [Y1, Y2): the low edges are inside, the high edges are not.
	/// Fill methods address a row-major map of width w.
	/// </summary>
	public struct Rect
	{
		public int X1;
		public int Y1;
		public int X2;
		public int Y2;

		public Rect(int x1, int y1, int x2, int y2) {
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public static Rect FromCorners(int x1, int y1, int x2, int y2) {
			return new Rect(x1, y1, x2, y2);
		}

		public static Rect FromOffsetAndSize(Vector offset, Size size) {
			return new Rect(offset.X, offset.Y, offset.X + size.Width, offset.Y + size.Height);
		}

		public static Rect FromCenterAndSize(Vector center, Size size) {
			var x1 = center.X - size.Width / 2;
			var y1 = center.Y - size.Height / 2;
			return new Rect(x1, y1, x1 + size.Width, y1 + size.Height);
		}

		public Size Size { get { return new Size(X2 - X1, Y2 - Y1); } }
		public Vector Center { get { return new Vector((X1 + X2) / 2, (Y1 + Y2) / 2); } }

		public bool Contains(int x, int y) {
			return X1 <= x && Y1 <= y && x < X2 && y < Y2;
		}

		public bool Contains(Vector v) {
			return Contains(v.X, v.Y);
		}

		public bool Contains(Rect r) {
			return X1 <= r.X1 && Y1 <= r.Y1 && r.X2 <= X2 && r.Y2 <= Y2;
		}

		public bool Intersects(Rect r) {
			return Math.Max(X1, r.X1) < Math.Min(X2, r.X2) && Math.Max(Y1, r.Y1) < Math.Min(Y2, r.Y2);
		}

		/// <summary>
		/// The common part; empty (X2 == X1 or Y2 == Y1) when they do not overlap.
		/// </summary>
		public Rect Intersection(Rect r) {
			var x1 = Math.Max(X1, r.X1);
			var y1 = Math.Max(Y1, r.Y1);
			return new Rect(x1, y1, Math.Max(x1, Math.Min(X2, r.X2)), Math.Max(y1, Math.Min(Y2, r.Y2)));
		}

		public Rect Expand(int v) {
			return new Rect(X1 - v, Y1 - v, X2 + v, Y2 + v);
		}

		public void FillInner(int[] map, int value, int w) {
			for (var y = Y1; y < Y2; ++y)
				for (var x = X1; x < X2; ++x)
					map[x + y * w] = value;
		}

		/// <summary>
		/// Sets value only on the cells that hold ifValue.
		/// </summary>
		public void FillInner(int[] map, int value, int ifValue, int w) {
			for (var y = Y1; y < Y2; ++y)
				for (var x = X1; x < X2; ++x)
					if (map[x + y * w] == ifValue)
						map[x + y * w] = value;
		}

		public void OrInner(int[] map, int value, int w) {
			for (var y = Y1; y < Y2; ++y)
				for (var x = X1; x < X2; ++x)
					map[x + y * w] |= value;
		}

		public static Rect operator *(Rect r, int m) {
			return new Rect(r.X1 * m, r.Y1 * m, r.X2 * m, r.Y2 * m);
		}

		public override string ToString() {
			return string.Format("{{{0};{1}-{2};{3}}}", X1, Y1, X2, Y2);
		}
	}
}
