using System;

namespace Common.Geometry
{
	/// <summary>
	/// Angles in 4096 steps per turn, 0 along +X and counter-clockwise.
	/// </summary>
	public static class AngMath
	{
		public const int Full = 4096;

		public static double Cos(int angle) {
			return Math.Cos(angle * (2 * Math.PI / Full));
		}

		public static double Sin(int angle) {
			return Math.Sin(angle * (2 * Math.PI / Full));
		}

		/// <summary>
		/// Angle of (x, y), 0 to 4095.
		/// </summary>
		public static int Atan2(FInt y, FInt x) {
			var a = (int)Math.Round(Math.Atan2(y.RawValue, x.RawValue) * (Full / (2 * Math.PI)));
			return (a + Full) % Full;
		}

		/// <summary>
		/// Unsigned difference of two angles, 0 to 2048.
		/// </summary>
		public static int Dif(int a, int b) {
			var d = ((a - b) % Full + Full) % Full;
			return d > Full / 2 ? Full - d : d;
		}
	}
}
