/*
 * Vector helpers: a 90-degree counter-clockwise turn, complex-style multiplication that rotates
 * and scales, a 2D dot product, and angles carrying a sign.
 */
using UnityEngine;

namespace Unity.Utils
{
    public static class VectorUtils
    {
        public static Vector2 Rotate90(this Vector2 v)
        {
            return new Vector2(-v.y, v.x);
        }

        /// <summary>
        /// Multiplies v and (x, y) as complex numbers. Example: (1,0) relative to (0,1) gives
        /// (0,1).
        /// </summary>
        public static Vector2 Relative(this Vector2 v, float x, float y)
        {
            return new Vector2(v.x * x - v.y * y, v.x * y + v.y * x);
        }

        public static Vector2 Relative(this Vector2 v, Vector2 r)
        {
            return Relative(v, r.x, r.y);
        }

        public static float Dot(this Vector2 lhs, Vector2 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y;
        }

        /// <summary>
        /// The sign comes from the cross product's y, so the angle is signed about the world up
        /// axis. Mathf.Sign returns 1 for zero, so a zero y counts as positive.
        /// </summary>
        public static float SignedAngle(this Vector3 a, Vector3 b)
        {
            var angle = Vector3.Angle(a, b);
            var sgn = Mathf.Sign(Vector3.Cross(a, b).y);
            
            return angle * sgn;
        }
        public static float SignedAngle(this Vector2 a, Vector2 b)
        {
            var angle = Vector2.Angle(a, b);
            var sgn = Mathf.Sign(a.x * b.y - a.y * b.x);

            return angle * sgn;
        }
    }
}
