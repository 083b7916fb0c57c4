/*
 * Shared static geometry for sprite meshes: a 4-vertex quad and an 8-vertex octagon with
 * placeholder vertices, white colors, UVs, centered offsets and triangle indices, plus UV/offset
 * conversions and regular-polygon builders. Static initializers run in textual order, so each
 * table must stay below the values it is built from.
 */
using WELVALIO.Extensions;
using System;
using UnityEngine;
namespace MeshGenerate.Sprite
{
    [Serializable]
    public class DefaultMeshData : ObjectMeshGenerator
    {
        #region Helpers
        protected static readonly float Sqrt2     = Mathf.Sqrt(2f);
        protected static readonly float SqrtHalf  = 1 / Sqrt2;

        private static readonly Vector2 V2_05 = new Vector2(0.5f, 0.5f);

        #region 2D Offsets and UVs

        /// <summary>
        /// UV space 0..1 maps to offsets centered on the origin; UV (1, 1) with spriteSize 2 gives
        /// (0.5, 0.5) × 2 = (1, 1), and OffsetsToUVs undoes this.
        /// </summary>
        protected static Vector2[] UVsToOffsets(Vector2[] uv)
        {
            return uv.Modified(x => x - V2_05);
        }

        protected static Vector2[] UVsToOffsets(Vector2[] uv, float spriteSize)
        {
            return uv.Modified(x => (x - V2_05) * spriteSize);
        }

        protected static Vector2[] OffsetsToUVs(Vector2[] uv)
        {
            return uv.Modified(x => x + V2_05);
        }
        protected static Vector2[] OffsetsToUVs(Vector2[] uv, float spriteSize)
        {
            return uv.Modified(x => x / spriteSize + V2_05);
        }

        public static Bounds SizeToBounds(float size)
        {
            // √2 is the diagonal of a 1×1 square, so a cube of side √2 × size holds the sprite at
            // any in-plane rotation; size exactly 1 reuses DefaultBounds.
            return size.Equals(1f)? DefaultBounds : new Bounds(Vector3.zero, new Vector3(Sqrt2, Sqrt2, Sqrt2) * size);
        }
        protected static readonly Vector3[] Vertices4 = ArrayExtension.ArrayOfCopies(Vector3.zero, 4);
        protected static readonly Vector3[] Vertices8 = ArrayExtension.ArrayOfCopies(Vector3.zero, 8);

        protected static readonly Color[] ColorsWhite4 = ColorsArrayWhite(4);
        protected static readonly Color[] ColorsWhite8 = ColorsArrayWhite(8);

        /// <summary>
        /// The corners are bottom-left, top-left, bottom-right and top-right. Triangles4 joins them
        /// as (BL, TL, TR) and (BL, TR, BR), both clockwise in an x-right, y-up view.
        /// </summary>
        protected static readonly Vector2[] UVs4     = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1)};
        protected static readonly Vector2[] Offsets4 = UVsToOffsets(UVs4);

        protected static readonly int[] Triangles4 = new int[] {0, 1, 3, 0, 3, 2};

        #endregion

        #region Polygon helper functions

        private static Vector2 UnitCircleCoord(float angleRad)
        {
            return new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
        }

        private static Vector2[] CircleCoordinatesGenerate(int sides, float startAngleDeg, Func<float, Vector2> radianAngleToCoordFunc)
        {
            var angleRad     = startAngleDeg * Mathf.Deg2Rad;
            // The negative step walks clockwise from startAngleDeg; sides 0 runs no iterations and
            // returns an empty array.
            var angleRadStep = -Mathf.PI * 2f / sides;

            var coords       = new Vector2[sides];

            for (int i = 0; i < sides; i++)
			{
                coords[i]   = radianAngleToCoordFunc(angleRad);
                      angleRad += angleRadStep;
			}
            return coords;
        }

        protected static Vector2[] OffsetsGenerate(int sides, float startAngleDeg)
        {
            return CircleCoordinatesGenerate(sides, startAngleDeg, a => UnitCircleCoord(a) * 0.5f);
        }
        protected static Vector2[] OffsetsGenerate(int sides, float startAngleDeg, float spriteSize)
        {
            return CircleCoordinatesGenerate(sides, startAngleDeg, a => UnitCircleCoord(a) * 0.5f * spriteSize);
        }

        protected static float InToOutCircleMultiplier(int sides)
        {
             var angle = Mathf.PI / sides;
             // tan(π/n)/sin(π/n) equals 1/cos(π/n), the ratio of a regular polygon's corner radius
             // to its edge radius: about 1.0824 for 8 sides, with OutToIn the inverse.
             return Mathf.Tan(angle) / Mathf.Sin(angle);
        }
        protected static float OutToInCircleMultiplier(int sides)
        {
             var angle = Mathf.PI / sides;
             return Mathf.Sin(angle) / Mathf.Tan(angle);
        }

        protected static readonly float InToOut8  = InToOutCircleMultiplier(8);
        protected static readonly float OutToIn8  = 1f / InToOut8;

        /// <summary>
        /// A corner radius of 0.5 × 1.0824 puts the flat edges on the unit square. From 202.5° in
        /// −45° steps, vertex 0 is (−0.5, −0.2071), vertex 1 is (−0.5, 0.2071), and the UV for
        /// vertex 0 is (0, 0.2929).
        /// </summary>
        protected static readonly Vector2[] Offsets8   = OffsetsGenerate(8, 202.5f, InToOut8);
        protected static readonly Vector2[] UVs8       = OffsetsToUVs(Offsets8);

        /// <summary>
        /// Six triangles, n − 2 for an octagon, zigzag from the left edge (0, 1) to the right edge
        /// (4, 5), each wound clockwise like the vertex order.
        /// </summary>
        protected static readonly int[]   Triangles8 = new int[] { 0, 1, 2, 0, 2, 7, 7, 2, 3, 7, 3, 6, 6, 3, 4, 6, 4, 5 };
        #endregion

        #endregion
        /// <summary>
        /// Bounds is a struct, so SizeToBounds hands each caller its own copy of this value.
        /// </summary>
        protected static Bounds DefaultBounds = new Bounds(Vector3.zero, new Vector3(Sqrt2, Sqrt2, Sqrt2));
    }
}
