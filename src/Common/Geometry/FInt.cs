/*
 * Holds a fixed-point value in one int, RawValue, and builds every operation on it: each result is
 * made through FromRaw from raw arithmetic. Whole ints are shifted into raw units before they meet
 * a raw value. Comparisons against an int widen to long first. Equality, hashing and ordering all
 * use RawValue alone, so two values are equal exactly when their raw ints match. The fixed-point
 * helpers (rounding, MulDiv, SqrtI, clamping) return raw-based results in the same way, and FIntIo
 * serializes RawValue directly.
 */
using System;
using Common.Nexus;

namespace Common.Geometry
{
	/// <summary>
	/// Fixed-point number with 8 fraction bits: RawValue 256 is 1; ints and floats convert to it
	/// implicitly (floats truncated to the raw unit). Products and quotients go
	/// through long and truncate toward zero; IntValue floors (raw >> 8).
	/// </summary>
	public struct FInt : IEquatable<FInt>, IComparable<FInt>
	{
		public const int Shift = 8;
		public const int One = 1 << Shift;

		public int RawValue;

		public FInt(int value) {
			// Shifting left by 8 multiplies by 256, so new FInt(3) holds raw 768. The argument
			// must lie within about ±8388607 for the shifted value to fit in an int.
			RawValue = value << Shift;
		}

		public static FInt FromRaw(int raw) {
			return new FInt { RawValue = raw };
		}

		public static FInt Zero { get { return new FInt(); } }
		public static FInt MaxValue { get { return FromRaw(int.MaxValue); } }

		/// <summary>
		/// The arithmetic shift floors, so raw -1 (-1/256) gives -1 rather than 0.
		/// </summary>
		public int IntValue { get { return RawValue >> Shift; } }
		/// <summary>
		/// The exclusive upper cell bound: the smallest whole number not below this one.
		/// </summary>
		public int IntHiValue { get { return Ceil(); } }
		/// <summary>
		/// Tests only the 8 fraction bits: raw 512 is whole, raw 513 is not.
		/// </summary>
		public bool IsInt { get { return (RawValue & (One - 1)) == 0; } }
		public FInt Inverse { get { return FromRaw(-RawValue); } }
		/// <summary>
		/// The square in raw units (scaled by 65536), to compare with squared raw distances.
		/// </summary>
		public int S256 { get { return RawValue * RawValue; } }

		public int ToInt() {
			return IntValue;
		}

		public float ToFloat() {
			return RawValue / (float)One;
		}

		public double ToDouble() {
			return RawValue / (double)One;
		}

		/// <summary>
		/// Nearest whole number, halves away from zero.
		/// </summary>
		public FInt Round() {
			var half = One / 2;
			// Adds half a unit and clears the fraction bits, mirrored for negatives. Raw 384 (1.5)
			// gives 512 (2), raw -384 gives -512 (-2), and raw 383 gives 256 (1).
			return FromRaw(RawValue >= 0 ? (RawValue + half) & ~(One - 1) : -((-RawValue + half) & ~(One - 1)));
		}

		/// <summary>
		/// Smallest whole number not below this one.
		/// </summary>
		public int Ceil() {
			// Adding 255 before the flooring shift rounds up. Raw 257 gives 2, raw 256 gives 1,
			// and raw -300 gives -1.
			return (RawValue + One - 1) >> Shift;
		}

		public FInt MulDiv(int m, int d) {
			// One 64-bit product keeps the intermediate from overflowing before the division. For
			// example, raw 1000 with m 3 and d 4 gives 750.
			return FromRaw((int)((long)RawValue * m / d));
		}

		public FInt MulDiv(FInt m, FInt d) {
			// The scales of m and d cancel, so the result stays in raw units. A zero d throws
			// DivideByZeroException.
			return FromRaw((int)((long)RawValue * m.RawValue / d.RawValue));
		}

		public FInt MulDiv(FInt m, int d) {
			// d is whole, so it is shifted to raw units to cancel the scale of m.
			return FromRaw((int)((long)RawValue * m.RawValue / ((long)d << Shift)));
		}

		public FInt Clamp(FInt min, FInt max) {
			return this < min ? min : (this > max ? max : this);
		}

		/// <summary>
		/// A value within r of this one, drawn from random.
		/// </summary>
		public FInt Rand(FInt r, IRandom random) {
			return FromRaw(RawValue + RandomUtils.Next(random, -r.RawValue, r.RawValue));
		}

		public static FInt Max(FInt a, FInt b) {
			return a.RawValue >= b.RawValue ? a : b;
		}

		public static FInt Min(FInt a, FInt b) {
			return a.RawValue <= b.RawValue ? a : b;
		}

		public static FInt Abs(FInt a) {
			return a.RawValue < 0 ? a.Inverse : a;
		}

		/// <summary>
		/// Square root, exact to the last raw unit (rounded down).
		/// </summary>
		public static FInt SqrtI(FInt a) {
			if (a.RawValue <= 0)
				return Zero;
			// Taking the root of raw*256 yields sqrt(value)*256, already in raw units. The loops
			// correct Math.Sqrt's rounding. For 2: n is 131072, its root is 362.03, giving raw 362
			// (about 1.414).
			var n = (long)a.RawValue << Shift;
			var x = (long)Math.Sqrt(n);
			while (x * x > n) --x;
			while ((x + 1) * (x + 1) <= n) ++x;
			return FromRaw((int)x);
		}

		/// <summary>
		/// p clamped to [center - half, center + half].
		/// </summary>
		public static int GetClosest(int p, int center, int half) {
			return p < center - half ? center - half : (p > center + half ? center + half : p);
		}

		public static FInt GetClosest(FInt p, FInt center, FInt half) {
			return FromRaw(GetClosest(p.RawValue, center.RawValue, half.RawValue));
		}

		public static implicit operator FInt(int value) {
			return new FInt(value);
		}

		public static implicit operator FInt(float value) {
			// Scales and casts, which truncates toward zero: 1.999f becomes 511.744, then raw 511.
			return FromRaw((int)(value * One));
		}

		public static explicit operator FInt(double value) {
			return FromRaw((int)(value * One));
		}

		public static explicit operator int(FInt value) {
			return value.IntValue;
		}

		public static FInt operator +(FInt a, FInt b) { return FromRaw(a.RawValue + b.RawValue); }
		public static FInt operator -(FInt a, FInt b) { return FromRaw(a.RawValue - b.RawValue); }
		public static FInt operator -(FInt a) { return FromRaw(-a.RawValue); }
		/// <summary>
		/// Raw times raw is scaled by 65536, so the shift brings it back to raw units. For 1.5 * 2:
		/// 384 * 512 = 196608, shifted by 8 gives 768 (3).
		/// </summary>
		public static FInt operator *(FInt a, FInt b) { return FromRaw((int)(((long)a.RawValue * b.RawValue) >> Shift)); }
		/// <summary>
		/// Shifting the numerator first keeps the quotient in raw units. For 1 / 2: 65536 / 512 =
		/// 128 (0.5).
		/// </summary>
		public static FInt operator /(FInt a, FInt b) { return FromRaw((int)(((long)a.RawValue << Shift) / b.RawValue)); }
		public static FInt operator +(FInt a, int b) { return FromRaw(a.RawValue + (b << Shift)); }
		public static FInt operator -(FInt a, int b) { return FromRaw(a.RawValue - (b << Shift)); }
		public static FInt operator +(int a, FInt b) { return FromRaw((a << Shift) + b.RawValue); }
		public static FInt operator -(int a, FInt b) { return FromRaw((a << Shift) - b.RawValue); }
		/// <summary>
		/// A raw value times a plain int is already in raw units, so no shift is needed.
		/// </summary>
		public static FInt operator *(FInt a, int b) { return FromRaw(a.RawValue * b); }
		public static FInt operator *(int a, FInt b) { return FromRaw(a * b.RawValue); }
		public static FInt operator /(FInt a, int b) { return FromRaw(a.RawValue / b); }
		public static FInt operator %(FInt a, FInt b) { return FromRaw(a.RawValue % b.RawValue); }

		public static bool operator ==(FInt a, FInt b) { return a.RawValue == b.RawValue; }
		public static bool operator !=(FInt a, FInt b) { return a.RawValue != b.RawValue; }
		public static bool operator <(FInt a, FInt b) { return a.RawValue < b.RawValue; }
		public static bool operator >(FInt a, FInt b) { return a.RawValue > b.RawValue; }
		public static bool operator <=(FInt a, FInt b) { return a.RawValue <= b.RawValue; }
		public static bool operator >=(FInt a, FInt b) { return a.RawValue >= b.RawValue; }
		/// <summary>
		/// Widening b to long before the shift lets large ints compare correctly instead of
		/// wrapping.
		/// </summary>
		public static bool operator ==(FInt a, int b) { return a.RawValue == (long)b << Shift; }
		public static bool operator !=(FInt a, int b) { return a.RawValue != (long)b << Shift; }
		public static bool operator <(FInt a, int b) { return a.RawValue < (long)b << Shift; }
		public static bool operator >(FInt a, int b) { return a.RawValue > (long)b << Shift; }
		public static bool operator <=(FInt a, int b) { return a.RawValue <= (long)b << Shift; }
		public static bool operator >=(FInt a, int b) { return a.RawValue >= (long)b << Shift; }

		public bool Equals(FInt other) {
			return RawValue == other.RawValue;
		}

		public override bool Equals(object obj) {
			return obj is FInt && Equals((FInt)obj);
		}

		public override int GetHashCode() {
			return RawValue;
		}

		public int CompareTo(FInt other) {
			return RawValue.CompareTo(other.RawValue);
		}

		public override string ToString() {
			// The invariant culture always prints a '.' decimal point, whatever the thread's
			// locale.
			return ToDouble().ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
