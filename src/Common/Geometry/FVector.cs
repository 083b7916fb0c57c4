/*
 * Implements a 2D vector of FInt fixed-point coordinates used across the geometry code: arithmetic
 * operators, distances and magnitudes, normalization, rotation and segment intersection. Members
 * with a 256 suffix work on raw FInt integers, one whole unit being 256 raw units, so their
 * squares are in raw units squared. The Bad variants estimate length with integer Newton steps
 * instead of FInt.SqrtI. RotateBy changes the vector in place; the other methods return new
 * values.
 */
using System;
using Common.Nexus;

namespace Common.Geometry
{
	public struct FVector : IComparable<FVector>
	{
		public static FVector Zero { get { return new FVector((FInt)0, (FInt)0); }}
		public static FVector Half { get { return new FVector((FInt)0.5f, (FInt)0.5f); }}
		/// <summary>
		/// One is the unit vector along X, built from 256 raw units.
		/// </summary>
		public static FVector One  { get { return new FVector(FInt.FromRaw(256), (FInt)0); }}
		
		public FInt X;
		public FInt Y;

		public FVector(FInt x, FInt y) {
			X = x;
			Y = y;
		}

		public FVector(int x, int y, bool raw) {
			if (raw) {
				X = FInt.FromRaw (x);
				Y = FInt.FromRaw (y);
			} else {
				X = (FInt)x;
				Y = (FInt)y;
			}
		}

		public FVector(Vector v) {
			X = (FInt)v.X;
			Y = (FInt)v.Y;
		}
		
		public FVector(float x, float y) 
			: this((FInt)x, (FInt)y) {
			
		}

		public int XInt { get {return X.IntValue; } }
		public int YInt { get {return Y.IntValue; } }
		public Vector Int { get {return new Vector(X.IntValue, Y.IntValue); } }

		public FInt SMagnitude {
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// Squared length in raw units; for example, one unit along X gives 256·256 = 65536.
		/// </summary>
		public int SMagnitude256 {
			get { return X.RawValue * X.RawValue + Y.RawValue * Y.RawValue; }
		}

		public FInt Magnitude {
			get { return FInt.SqrtI(SMagnitude); }
		}
		
		public int Ang {
			get { return AngMath.Atan2(Y, X); }
		}

		public FInt SDistanceTo(FVector dest) {
			FInt x = X - dest.X;
			FInt y = Y - dest.Y;
			return x * x + y * y;
		}

		public FInt SDistanceToMax(FVector dest) {
			FInt x = X - dest.X;
			FInt y = Y - dest.Y;
			return FInt.Max(x * x, y * y);
		}

		public int SDistanceTo256(FVector dest) {
			int x = X.RawValue - dest.X.RawValue;
			int y = Y.RawValue - dest.Y.RawValue;
			return x * x + y * y;
		}

		/// <summary>
		/// Approximate length in raw units. It starts from the larger component plus half the
		/// smaller, then takes two Newton steps toward sqrt(x²+y²). For example, raw (768,1024)
		/// starts at 1408, then gives 1285 and then 1280, which is exactly 5 units. The zero vector
		/// returns 0 before any division.
		/// </summary>
		public int Magnitude256Bad() {
			int x = X.RawValue;
			int y = Y.RawValue;

			if (x < 0)
				x = -x;
			if (y < 0)
				y = -y;

			int srt = x*x + y*y;
			int start;
			
			if (x < y) {
				start = y + x / 2;
			} else {
				start = x + y / 2;
			}

			if (start == 0)
				return 0;

			start = (start + srt / start) / 2;
			if (start == 0)
				return 0;
			
			return (start + srt / start) / 2;
		}

		public int DistanceTo256Bad(FVector v) {
			return (this - v).Magnitude256Bad ();
		}

		public int SDistanceTo256(FInt x, FInt y) {
			int dx = X.RawValue - x.RawValue;
			int dy = Y.RawValue - y.RawValue;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Squared raw distance to the nearest point of the unit cell whose low corner is cell.
		/// </summary>
		public int SDistanceToCell256(Vector cell) {
			return FRect.NearestPointTo (this, cell, 1).SDistanceTo256 (this);
		}

		public FInt DistanceTo(FVector dest) {
			return FInt.SqrtI(SDistanceTo(dest));
		}
		
		public float DistanceToF(FVector dest) {
			float x = (X - dest.X).ToFloat(), y = (Y - dest.Y).ToFloat();
			return (float)Math.Sqrt(x * x + y * y);
		}

		public static FVector operator +(FVector a, FVector b) {
			return new FVector(a.X + b.X, a.Y + b.Y);
		}

		public static FVector operator -(FVector a, FVector b) {
			return new FVector(a.X - b.X, a.Y - b.Y);
		}
		
		public static FVector operator + (FVector a, FSize b) {
			return new FVector(a.X + b.Width, a.Y + b.Height);
		}
		
		public static FVector operator - (FVector a, FSize b) {
			return new FVector(a.X - b.Width, a.Y - b.Height);
		}


		public static bool operator == (FVector lhs, FVector rhs) {
			return lhs.X == rhs.X && lhs.Y == rhs.Y;
		}

		public static bool operator != (FVector lhs, FVector rhs) {
			return lhs.X != rhs.X || lhs.Y != rhs.Y;
		}
		
		public static FVector operator / (FVector lhs, int rhs) {
			return new FVector(lhs.X / rhs, lhs.Y / rhs);
		}

		public static FVector operator * (FVector lhs, int rhs) {
			return new FVector(lhs.X * rhs, lhs.Y * rhs);
		}
		
		public static FVector operator / (FVector lhs, FInt rhs) {
			return new FVector(lhs.X / rhs, lhs.Y / rhs);
		}
		
		public static FVector operator * (FVector lhs, FInt rhs) {
			return new FVector(lhs.X * rhs, lhs.Y * rhs);
		}

		public bool Equals(FVector other) {
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			return obj is FVector && Equals((FVector) obj);
		}

		public static FVector FromSize(FSize size) {
			return new FVector (size.Width, size.Height);
		}

		public FVector MulDiv(int m, int d) {
			return new FVector (X.MulDiv (m, d), Y.MulDiv (m, d));
		}

		public FVector MulDiv(FInt m, FInt d) {
			return new FVector (X.MulDiv (m, d), Y.MulDiv (m, d));
		}

		public FVector MulDiv(FInt m, int d) {
			return new FVector (X.MulDiv (m, d), Y.MulDiv (m, d));
		}
		
		public int Product256(FVector v) {
			return X.RawValue * v.X.RawValue + Y.RawValue * v.Y.RawValue;
		}

		public override string ToString ()
		{
			return string.Format ("[FVector {0};{1}]", X.ToFloat(), Y.ToFloat());
		}

		public static FVector CellCenter(int x, int y) {
			return new FVector((new FInt(x * 2 + 1)) / 2, ((new FInt(y * 2 + 1)) / 2));
		}
		
		public override int GetHashCode() {
			unchecked {
				return (X.RawValue * 397) ^ Y.RawValue;
			}
		}

		/// <summary>
		/// Orders by X and then by Y, using raw differences.
		/// </summary>
		public int CompareTo(FVector rhs) {
			int x = X.RawValue - rhs.X.RawValue;
			return x != 0 ? x : (Y.RawValue - rhs.Y.RawValue);
		}

		public FVector Round() {
			return new FVector (X.Round(), Y.Round());
		}

		public Vector ToVector() {
			return new Vector (X.IntValue, Y.IntValue);
		}
		
		public FVector Scale(FVector scale) {
			return new FVector (X * scale.X, Y * scale.Y);
		}

		public FVector Scale(Vector scale) {
			return new FVector (X * scale.X, Y * scale.Y);
		}

		/// <summary>
		/// Scales the vector to length len using MulDiv(len, mag) on each axis. A zero vector has
		/// no direction, so it yields (len, 0) instead.
		/// </summary>
		public FVector Norm(FInt len) {
			FInt mag = Magnitude;
			if (mag == 0)
				return new FVector (len, (FInt)0);
			return new FVector (this.X.MulDiv (len, mag), this.Y.MulDiv (len, mag));
		}

		public FVector NormBad(FInt len) {
			FInt mag = FInt.FromRaw(Magnitude256Bad ());
			if (mag == 0)
				return new FVector (len, (FInt)0);
			return new FVector (this.X.MulDiv (len, mag), this.Y.MulDiv (len, mag));
		}

		/// <summary>
		/// Returns the vector unchanged when its length is below len, comparing squares in raw
		/// units so no square root is needed. Otherwise it rescales the vector to length len. The
		/// raw square is divided by 256 to bring it back to FInt scale before SqrtI.
		/// </summary>
		public FVector Maxlen(FInt len) {
			int sMag256 = SMagnitude256;
			if (sMag256 < len.RawValue * len.RawValue)
				return this;

			var mag = FInt.SqrtI (FInt.FromRaw (sMag256 / 256));
			return new FVector (this.X.MulDiv (len, mag), this.Y.MulDiv (len, mag));
		}

		public FInt Dot(FVector v) {
			return X * v.X + Y * v.Y;
		}

		/// <summary>
		/// Returns a vector along this one whose length is Dot(v), obtained through Norm, so a
		/// negative dot points it the opposite way. A zero vector or a zero dot gives Zero.
		/// </summary>
		public FVector ProjOnMe(FVector v) {
			if (this == Zero) return Zero;
			var dot = Dot(v);
			if (dot == 0) return Zero;
			var proj = this;
			proj = proj.Norm(dot);
			return proj;
		}

		public FVector Rand(FInt r, IRandom rand) {
			return new FVector(X.Rand(r, rand), Y.Rand(r, rand));
		}

		/// <summary>
		/// Clamps each coordinate into the closed range of r, so X2 and Y2 can be reached, unlike
		/// in FRect.Contains.
		/// </summary>
		public FVector Bound(FRect r) {
			FVector rv = new FVector(X, Y);
			if (rv.X < r.X1) rv.X = r.X1;
			if (rv.Y < r.Y1) rv.Y = r.Y1;
			if (rv.X > r.X2) rv.X = r.X2;
			if (rv.Y > r.Y2) rv.Y = r.Y2;
			return rv;
		}

		/// <summary>
		/// Steps speed units toward targetPoint, or lands on it when it is closer than that. For
		/// example, moving from (0,0) toward (10,0) at speed 3 gives (3,0).
		/// </summary>
		public FVector MoveTo(FVector targetPoint, float speed) {
			FVector difference = targetPoint - this;
			var mag = difference.Magnitude;
			FInt fSpeed = (FInt) speed;
			if (mag < fSpeed)
				return targetPoint;
			return this + difference.MulDiv (fSpeed, mag);
		}
		
		public static FVector RandRound(FInt r, IRandom random) {
			int a = Nexus.RandomUtils.Next (random, 0, 4096 - 1);
			return new FVector ((int)(r.RawValue * (float)AngMath.Cos (a)), (int)(r.RawValue * (float)AngMath.Sin (a)), true);
		}

		/// <summary>
		/// Rotates in place by angle degrees, converted to 4096 steps per full turn (90 becomes
		/// 1024), using the standard rotation matrix in float. Results are truncated to raw
		/// integers.
		/// </summary>
		public void RotateBy(int angle) {
			int x = X.RawValue;
			int y = Y.RawValue;
			angle = (int)(angle * (4096f / 360));
			float cos = (float)AngMath.Cos (angle);
			float sin = (float)AngMath.Sin (angle);
			X = FInt.FromRaw ((int)(x * cos - y * sin));
			Y = FInt.FromRaw ((int)(x * sin + y * cos));
		}
		
		/// <summary>
		/// Quarter-turn rotation built from swaps and Inverse; a value not matched by the switch
		/// leaves the vector unchanged.
		/// </summary>
		public FVector Rotate(Rotation rotation) {
			switch (rotation) {
			case Rotation.R0: return this;
			case Rotation.R90: return new FVector(Y, X.Inverse);
			case Rotation.R180: return new FVector(X.Inverse, Y.Inverse);
			case Rotation.R270: return new FVector(Y.Inverse, X);
			}
			return this;
		}
		
		/// <summary>
		/// Returns the sign of v's component along this vector rotated by R90, which tells which
		/// side of this vector v lies on. The result is 0 when the two are parallel or either is
		/// zero.
		/// </summary>
		public int VectorOrientation(FVector v) {
			var r90 = Rotate(Rotation.R90);
			var dot = r90.Dot(v);
			return dot > 0 ? 1 : (dot < 0 ? -1 : 0);
		}
		
		/// <summary>
		/// Intersects segments p0–p1 and p2–p3. rzc is the cross product of their directions. lp
		/// and ln are the crossing parameters on p2–p3 and p0–p1 multiplied by rzc, so checking
		/// that they lie between 0 and rzc, with isPVectorBasis supplying the sign, avoids a
		/// division until a hit is certain. Touching endpoints are accepted, while parallel or
		/// collinear segments return null. For example, (0,0)-(2,2) and (0,2)-(2,0) give rzc=-8,
		/// lp=ln=-4 and t=0.5, which yields (1,1).
		/// </summary>
		public static FVector? LineSegmentsIntersection(FVector p0, FVector p1, FVector p2, FVector p3) {
			FInt dx = p1.X - p0.X;
			FInt dy = p1.Y - p0.Y;
			
			FInt ex = p3.X - p2.X;
			FInt ey = p3.Y - p2.Y;
			
			FInt rzc = dx * ey - ex * dy;
			if (rzc == 0) {
				return null;
			}
			
			bool isPVectorBasis = rzc > 0;
			
			FInt dxc = p0.X - p2.X;
			FInt dyc = p0.Y - p2.Y;
			// Probe CD segment
			FInt lp = dx * dyc - dy * dxc;
			if((lp < 0) == isPVectorBasis) {//LP is same side as PxP
				return null;
			}
			
			// Probe AB segment
			FInt ln = ex * dyc - ey * dxc;
			if((ln < 0) == isPVectorBasis) {//LN is same side as PxP
				return null;
			}
			
			if(lp > rzc == isPVectorBasis || ln > rzc == isPVectorBasis) {
				return null;
			}

			var t = ln / rzc;
			
			return new FVector (p0.X + t * dx, p0.Y + t * dy);
		}

		public bool IsZero() {
			return X == 0 && Y == 0;
		}
	}
}
