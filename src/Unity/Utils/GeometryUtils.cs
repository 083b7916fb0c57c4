/*
 * Computes a triangle's height onto side a from its three side lengths: Heron's formula gives
 * twice the area, which is divided by a.
 */
using UnityEngine;

namespace Unity.Utils
{
    public static class GeometryUtils
    {
        public static float TriangleHeightA(float a, float b, float c)
        {
            float p = (a + b + c) * 0.5f;
            float s = 2f * Mathf.Sqrt(p * (p - a) * (p - b) * (p - c));

            // For sides 3, 4, 5: p = 6, s = 2 * sqrt(36) = 12, so the result is 12 / 3 = 4.
            return s / a;
        }
    }
} // Namespace Unity.Utils
