/*
 * Rotates 2D vectors counterclockwise by degrees using the standard rotation matrix.
 */
using UnityEngine;

namespace WELVALIO.Extensions {
	public static class Vector2Extension {
		/// <summary>
		/// For example, (1, 0) rotated by 90 gives about (0, 1).
		/// </summary>
		public static Vector2 Rotate(this Vector2 v, float degrees) {
			float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
			float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

			float tx = v.x;
			float ty = v.y;
			v.x = (cos * tx) - (sin * ty);
			v.y = (sin * tx) + (cos * ty);
			return v;
		}

		public static Vector2[] Rotate(this Vector2[] array, float degrees) {
			// Applies the single-vector rotation to each element through Modified.
			return array.Modified(x => Rotate(x, degrees));
		}
	}
}
