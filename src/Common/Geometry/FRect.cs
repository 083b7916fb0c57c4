/*
 * Represents an axis-aligned rectangle in FInt fixed-point coordinates, with X1,Y1 as the low
 * corner and X2,Y2 as the high corner, which every method here assumes. Factory methods build it
 * from corners, a Rect, a center or an offset. Queries test points, rectangles and segments
 * against it, and helpers clamp, push out or reflect points at its edges. Several tests work on
 * raw FInt integers, where the code counts 256 raw units per whole unit. Expand and Add return
 * changed copies, while Union changes the rectangle in place.
 */
using System;
using System.Collections.Generic;

namespace Common.Geometry
{
	public struct FRect {
		public FInt X1;
		public FInt Y1;
		public FInt X2;
		public FInt Y2;

		FRect(FInt x1, FInt y1, FInt x2, FInt y2)
		{
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public FVector Center { get { return new FVector((X1 + X2) / 2, (Y1 + Y2) / 2); }}

		public FSize Size { get { return new FSize(X2 - X1, Y2 - Y1); } }

		public Rect ToRect {
			get { return Rect.FromCorners (X1.IntValue, Y1.IntValue, X2.IntValue, Y2.IntValue); }
		}

		public Size IntSize {
			get {
				var w = X2 - X1;
				return new Size(w.IntValue, (Y2 - Y1).IntValue);
			}
		}

		public FVector LeftBottomCorner {
			get {
				return new FVector(X1, Y1);
			}
		}

		/// <summary>
		/// Half-open test: the X1 and Y1 edges count as inside and the X2 and Y2 edges do not, so a
		/// point with x equal to X2 is rejected.
		/// </summary>
		public bool Contains(FVector v) {
			return X1 <= v.X && Y1 <= v.Y && X2 > v.X && Y2 > v.Y;
		}

		public bool InteriorContains(FVector v) {
			return X1 < v.X && Y1 < v.Y && X2 > v.X && Y2 > v.Y;
		}

		public static FRect FromCorners(FInt x1, FInt y1, FInt x2, FInt y2) {
			return new FRect (x1, y1, x2, y2);
		}

		public static FRect FromRect(Rect r) {
			return new FRect((FInt)r.X1, (FInt)r.Y1, (FInt)r.X2, (FInt)r.Y2);
		}

		public static FRect FromCenterAndSize(FVector position, FSize size) {
			// X2 and Y2 are the low corner plus the full size, not the center plus half, so the
			// size stays exact even if halving drops a raw unit.
			var x1 = position.X - size.Width / 2;
			var y1 = position.Y - size.Height / 2;
			return new FRect(x1, y1, x1 + size.Width, y1 + size.Height);
		}

		public static FRect FromOffsetAndSize(FVector offset, FSize size) {
			return new FRect(offset.X, offset.Y, offset.X + size.Width, offset.Y + size.Height);
		}

		/// <summary>
		/// Overlap must be strictly positive on both axes, so rectangles that only share an edge do
		/// not intersect. For example, x ranges 0..2 and 2..4 give x1 = x2 = 2 and return false
		/// before Y is checked.
		/// </summary>
		public bool Intersects(FRect rhs) {
			int x1 = Math.Max(X1.RawValue, rhs.X1.RawValue);
			int x2 = Math.Min(X2.RawValue, rhs.X2.RawValue);

			if (x1 >= x2)
				return false;

			int y1 = Math.Max(Y1.RawValue, rhs.Y1.RawValue);
			int y2 = Math.Min(Y2.RawValue, rhs.Y2.RawValue);
			return y1 < y2;
		}

		/// <summary>
		/// Tests whether segment b–e passes through the open interior. An endpoint strictly inside
		/// is enough. Otherwise crossings of the four side lines are counted and at least two are
		/// needed, so a segment that touches one side only, runs along an edge or has zero length
		/// returns false.
		/// </summary>
		public bool InteriorIntersects(FVector b, FVector e) {
			if (InteriorContains(b) || InteriorContains(e))
				return true;
			var v = e - b;
			int isect = 0;
			if (v.X != 0) {
				// A slanted segment tests the vertical sides with corners included. A horizontal
				// one excludes the corners, so a segment lying on the Y1 or Y2 edge is not
				// counted.
				if (v.Y != 0) {
					if (CheckSide(b.X, b.Y, e.X, e.Y, X1, Y1, Y2)) 
						++isect;

					if (CheckSide(b.X, b.Y, e.X, e.Y, X2, Y1, Y2))
						++isect;
				} else {
					if (CheckSideInterior(b.X, b.Y, e.X, e.Y, X1, Y1, Y2)) 
						++isect;

					if (CheckSideInterior(b.X, b.Y, e.X, e.Y, X2, Y1, Y2))
						++isect;
				}
			}

			if (v.Y != 0) {
				// The horizontal sides reuse the same checks with X and Y swapped.
				if (CheckSideInterior(b.Y, b.X, e.Y, e.X, Y1, X1, X2)) 
					++isect;

				if (CheckSideInterior(b.Y, b.X, e.Y, e.X, Y2, X1, X2))
					++isect;
			}
			return isect >= 2;
		}

		static bool CheckSegment(FInt x1, FInt x2, FInt x) {
			return x1 < x2 ? x >= x1 && x <= x2 : x >= x2 && x <= x1;
		}

		static bool CheckSegmentInterior(FInt x1, FInt x2, FInt x) {
			return x1 < x2 ? x > x1 && x < x2 : x > x2 && x < x1;
		}

		/// <summary>
		/// Finds where segment (bu,bv)-(eu,ev) crosses the line at u, with v scaled by du to avoid
		/// a division: dv = v·du. Because du may be negative, CheckSegment accepts bounds in either
		/// order. For example, b=(0,0), e=(4,2), u=2 and a side spanning 0..3 give du=4 and
		/// dv=0·4+2·2=4, which lies within 0..12, so the result is true (the real v is 1).
		/// </summary>
		static bool CheckSide(FInt bu, FInt bv, FInt eu, FInt ev, FInt u, FInt v1, FInt v2) {
			if (CheckSegment(bu, eu, u)) {
				var du = eu - bu;
				var dv = bv * du + (ev - bv) * (u - bu);
				return CheckSegment(v1 * du, v2 * du, dv);
			}
			return false;
		}
		
		/// <summary>
		/// Same as CheckSide, but the crossing must fall strictly between v1 and v2, which excludes
		/// the corners.
		/// </summary>
		static bool CheckSideInterior(FInt bu, FInt bv, FInt eu, FInt ev, FInt u, FInt v1, FInt v2) {
			if (CheckSegment(bu, eu, u)) {
				var du = eu - bu;
				var dv = bv * du + (ev - bv) * (u - bu);
				return CheckSegmentInterior(v1 * du, v2 * du, dv);
			}
			return false;
		}

		public override string ToString ()
		{
			return string.Format ("{{{0};{1}-{2};{3}}}", X1.ToDouble (), Y1.ToDouble (), X2.ToDouble (), Y2.ToDouble ());
		}

		public static bool operator == (FRect lhs, FRect rhs) {
			return lhs.X1 == rhs.X1 && lhs.X2 == rhs.X2 && lhs.Y1 == rhs.Y1 && lhs.Y2 == rhs.Y2;
		}

		public static bool operator != (FRect lhs, FRect rhs) {
			return !(lhs == rhs);
		}

		public bool Equals(FRect other) {
			return X1 == other.X1 && Y1 == other.Y1 && X2 == other.X2 && Y2 == other.Y2;
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			return obj is FRect && Equals((FRect) obj);
		}
		
		public override int GetHashCode () {
			return (Y1.RawValue >> 8) ^ (Y1.RawValue << 24) ^ (Y2.RawValue << 16) ^ (X1.RawValue << 8) ^ X2.RawValue;
		}
		
		/// <summary>
		/// Yields row-major indices, for a grid W cells wide, of the cells covered by the integer
		/// parts of the corners. For example, (1,1)-(3,2) with W=10 yields 11 and 12. Nothing is
		/// yielded when the width or height is zero or negative.
		/// </summary>
		public IEnumerable<int> IterateInner(int W) {
			int startLine = X1.IntValue + Y1.IntValue * W;
			for (int h = Y2.IntValue - Y1.IntValue; h > 0; h--) {
				for (int i = startLine, to = startLine + (X2.IntValue - X1.IntValue); i < to; ++i) 
					yield return i;
				startLine += W;
			}
		}

		/// <summary>
		/// Grows every side by v; a negative v shrinks the rectangle.
		/// </summary>
		public FRect Expand(int v) {
			var r = this;
			r.X1 -= v;
			r.Y1 -= v;
			r.X2 += v;
			r.Y2 += v;
			return r;
		}

		public FRect Expand(FInt v) {
			var r = this;
			r.X1 -= v;
			r.Y1 -= v;
			r.X2 += v;
			r.Y2 += v;
			return r;
		}

		/// <summary>
		/// Mutates this struct, so calling it on a copy, such as a value read from a property,
		/// loses the result.
		/// </summary>
		public void Union(FRect r) {
			if (r.X1 < X1)
				X1 = r.X1;
			if (r.Y1 < Y1)
				Y1 = r.Y1;
			if (r.X2 > X2)
				X2 = r.X2;
			if (r.Y2 > Y2)
				Y2 = r.Y2;
		}

		public FRect Add(FVector v) {
			var r = this;
			r.X1 += v.X;
			r.Y1 += v.Y;
			r.X2 += v.X;
			r.Y2 += v.Y;
			return r;
		}

		/// <summary>
		/// Rotates the center about the origin and, through FSize.Rotate, swaps width and height
		/// when the R90 bit is set.
		/// </summary>
		public FRect Rotate(Rotation rotation) {
			return FromCenterAndSize (Center.Rotate (rotation), Size.Rotate (rotation));
		}

		/// <summary>
		/// Passes each axis's raw center and half-size, with p's raw coordinate, to
		/// FInt.GetClosest; the trailing true makes FVector treat the results as raw values.
		/// </summary>
		public FVector NearestPointTo(FVector p) {
			return new FVector(
				FInt.GetClosest(p.X.RawValue, Center.X.RawValue, Size.Width.RawValue / 2),
				FInt.GetClosest(p.Y.RawValue, Center.Y.RawValue, Size.Height.RawValue / 2),
				true
			);
		}

		public static FVector NearestPointTo(FVector p, FVector center, FInt size) {
			return new FVector(
				FInt.GetClosest(p.X.RawValue, center.X.RawValue, size.RawValue / 2),
				FInt.GetClosest(p.Y.RawValue, center.Y.RawValue, size.RawValue / 2),
				true
			);
		}

		/// <summary>
		/// Converts an integer cell corner and a side length in whole units to a raw center and
		/// half-size. For example, corner (3,5) with size 1 gives a raw center of (896,1408) and a
		/// half-size of 128.
		/// </summary>
		public static FVector NearestPointTo(FVector p, Vector corner, int size) {
			var halfSize = size * 128;
			return new FVector(
				FInt.GetClosest(p.X.RawValue, corner.X * 256 + halfSize, halfSize),
				FInt.GetClosest(p.Y.RawValue, corner.Y * 256 + halfSize, halfSize),
				true
			);
		}

		/// <summary>
		/// Picks the side nearest to pos and places the point dist beyond it, keeping the other
		/// coordinate. Ties go to the later test, so equal bottom and top distances choose top. For
		/// example, a rect spanning 0..10 with pos (2,5) has left = 2 as the smallest, giving (X1 -
		/// dist, 5).
		/// </summary>
		public FVector PushOut(FVector pos, FInt dist) {
			var left = (pos.X - X1).RawValue;
			var right = (X2 - pos.X).RawValue;
			var bottom = (pos.Y - Y1).RawValue;
			var top = (Y2 - pos.Y).RawValue;
			
			if (left < right && left < bottom && left < top) {
				return new FVector(X1 - dist, pos.Y);
			}
			if (right < bottom && right < top) {
				return new FVector(X2 + dist, pos.Y);
			}
			if (bottom < top) {
				return new FVector(pos.X, Y1 - dist);
			}
			return new FVector(pos.X, Y2 + dist);
		}

		/// <summary>
		/// Segment AB crosses segment CD when A and B lie on opposite sides of line CD and C and D
		/// lie on opposite sides of line AB. A zero cross product counts as the non-negative side.
		/// </summary>
		bool Intersects(int ax, int ay, int bx, int by, int cx, int cy, int dx, int dy) {
			bool cwA = (dx - cx) * (ay - cy) - (dy - cy) * (ax - cx) >= 0;
			bool cwB = (dx - cx) * (by - cy) - (dy - cy) * (bx - cx) >= 0;
			bool ccwC = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax) >= 0;
			bool ccwD = (bx - ax) * (dy - ay) - (by - ay) * (dx - ax) >= 0;
			return cwA != cwB && ccwC != ccwD;
		}

		/// <summary>
		/// Reflects to across the first edge that the move from→to crosses, testing Y1, Y2, X1 and
		/// then X2. For example, Y1 at raw 0 and to.y at raw -50 gives 50. Only one edge is
		/// reflected even when the move passes a corner, and to is returned unchanged when no edge
		/// is crossed.
		/// </summary>
		public FVector Rebound(FVector from, FVector to) {
			int fx = from.X.RawValue;
			int fy = from.Y.RawValue;
			int tx = to.X.RawValue;
			int ty = to.Y.RawValue;
			if (Intersects (fx, fy, tx, ty, X1.RawValue, Y1.RawValue, X2.RawValue, Y1.RawValue)) {
				return new FVector (tx, (ty - 2 * (ty - Y1.RawValue)), true);
			}
			if (Intersects (fx, fy, tx, ty, X1.RawValue, Y2.RawValue, X2.RawValue, Y2.RawValue)) {
				return new FVector (tx, (ty + 2 * (Y2.RawValue - ty)), true);
			}
			if (Intersects (fx, fy, tx, ty, X1.RawValue, Y1.RawValue, X1.RawValue, Y2.RawValue)) {
				return new FVector ((tx - 2 * (tx - X1.RawValue)), ty, true);
			}
			if (Intersects (fx, fy, tx, ty, X2.RawValue, Y1.RawValue, X2.RawValue, Y2.RawValue)) {
				return new FVector ((tx + 2 * (X2.RawValue - tx)), ty, true);
			}
			return to;
		}

		/// <summary>
		/// Finds where a ray from the center toward position leaves the rectangle. The ray is cut
		/// to length new FInt(10), so when the rectangle reaches farther than that in this
		/// direction no edge is hit and the X1,Y1 corner is returned. If position equals the
		/// center, NormBad points the ray along +X. Edges are tried bottom, right, top, left, and
		/// the first hit wins.
		/// </summary>
		public FVector PerimeterPoint(FVector position) {
			var center = Center;
			var direction = position - center;
			
			// We will trace a segment 
			direction = direction.NormBad (new FInt (10)) + center;

			var x = FVector.LineSegmentsIntersection (center, direction, new FVector (X1, Y1), new FVector (X2, Y1));
			if (x.HasValue)
				return x.Value;
				
			x = FVector.LineSegmentsIntersection (center, direction, new FVector (X2, Y1), new FVector (X2, Y2));
			if (x.HasValue)
				return x.Value;

			x = FVector.LineSegmentsIntersection (center, direction, new FVector (X2, Y2), new FVector (X1, Y2));
			if (x.HasValue)
				return x.Value;

			x = FVector.LineSegmentsIntersection (center, direction, new FVector (X1, Y2), new FVector (X1, Y1));
			if (x.HasValue)
				return x.Value;
			
			return new FVector (X1, Y1);
		}
	}
}
