/*
 * Holds a width and height in FInt fixed point, with conversion to integer Size, ordering, growth,
 * point containment and quarter-turn rotation.
 */
using System;

namespace Common.Geometry
{
	public struct FSize : IComparable<FSize>
	{
		public FInt Width;
		public FInt Height;

		public FSize(FInt w, FInt h) {
			Width = w;
			Height = h;
		}

		public FSize(int w, int h, bool raw) {
			if (raw) {
				Width = FInt.FromRaw (w);
				Height = FInt.FromRaw (h);
			} else {
				Width = (FInt)w;
				Height = (FInt)h;
			}
		}

		public FSize(float w, float h) 
			: this((FInt)w, (FInt)h) {
			
		}

		public int WidthInt { get { return Width.IntValue; } }
		public int HeightInt { get { return Height.IntValue; } }
		
		public FInt Max() {
			return FInt.Max (Width, Height);
		}

		public FInt Min() {
			return FInt.Min (Width, Height);
		}

		public static FSize operator / (FSize size, int d) {
			return new FSize(size.Width / d, size.Height / d);
		}

		public Size ToSize() {
			return new Size (Width.IntValue, Height.IntValue);
		}

		/// <summary>
		/// Orders by width and then by height, using raw differences. For example, equal widths
		/// with heights of 3 and 5 units give a negative result.
		/// </summary>
		public int CompareTo(FSize rhs) {
			int wd = Width.RawValue - rhs.Width.RawValue;
			return wd != 0 ? wd : (Height.RawValue - rhs.Height.RawValue);
		}

		public override string ToString ()
		{
			return string.Format ("{{{0};{1}}}", Width.IntValue, Height.IntValue);
		}

		/// <summary>
		/// Adds size to each dimension once, not to both sides as FRect.Expand does.
		/// </summary>
		public FSize Expand(int size) {
			return new FSize (Width + size, Height + size);
		}

		/// <summary>
		/// Treats the size as a half-open box starting at the origin: 0 is inside, while Width and
		/// Height are not.
		/// </summary>
		public bool Contains(FVector p) {
			return p.X >= 0 && p.Y >= 0 && p.X < Width && p.Y < Height;
		}

		/// <summary>
		/// Swaps the dimensions whenever the R90 bit is set in rotation, whatever the other bits
		/// are.
		/// </summary>
		public FSize Rotate(Rotation rotation) {
			return (rotation & Rotation.R90) != 0 ? new FSize (Height, Width) : this;
		}
	}
}
