using UnityEngine;

namespace WELVALIO.Extensions {
	public static class ColorExtension {
		/// <summary>
		/// Scales red, green and blue; alpha stays.
		/// </summary>
		public static Color ScaledRGB(this Color c, float scale) {
			return new Color(c.r * scale, c.g * scale, c.b * scale, c.a);
		}

		public static Vector4 ToVector4(this Color c) {
			return new Vector4(c.r, c.g, c.b, c.a);
		}
	}
}
