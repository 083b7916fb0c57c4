/*
 * Builds flat Unity meshes from a BitGrid: each selected cell becomes one unit quad on the XZ
 * plane at height 0, with four vertices and four UVs. UpdateTriangles turns every four vertices
 * into two triangles and writes them into the target mesh. The public methods differ in which
 * cells they pick, through the grid's GetPointsBy enumerators, and in how UVs are made: the whole
 * texture, a quarter of it in a 2 x 2 checker, or an atlas tile chosen from the cell's eight
 * neighbours. Each call clears and refills the same two static lists and copies them to arrays
 * before writing the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Utils
{
    public static class BitGridMesh
    {
        /// <summary>
        /// Scratch buffers reused by every call; 10240 is only the starting capacity.
        /// </summary>
        private static readonly List<Vector3> TmpVertices = new List<Vector3>(10240);
        private static readonly List<Vector2> TmpUv = new List<Vector2>(10240);

        /// <summary>
        /// TextureCell names tiles of a 4 x 4 texture atlas used for border quads; None is never
        /// mapped to a tile.
        /// </summary>
        private enum UvCreatorType { Simple, Chessboard, Border }
        private enum TextureCell { None, Fill, LeftTopCorner, TopHLine, InsideBottomLeft, InsideR }

        /// <summary>
        /// Quads over cells equal to value when mask is 0, otherwise over cells with any bit of
        /// mask (value is then ignored), each showing the whole texture. Returns the index count
        /// from UpdateTriangles.
        /// </summary>
        public static int CreateSolidGrid(this BitGrid grid, Mesh targetMesh, int value, int mask = 0, int margin = 0)
        {
            return CreateMesh(grid, targetMesh, (mask == 0? grid.GetPointsByValue(value, margin) : grid.GetPointsByMask(mask, margin)), UvCreatorType.Simple);
        }

        /// <summary>
        /// Same cell choice, but neighbouring cells use different quarters of the texture, so each
        /// 2 x 2 block of cells shows it once.
        /// </summary>
        public static int CreateChessboardGrid(this BitGrid grid, Mesh targetMesh, int value, int mask = 0, int margin = 0)
        {
            return CreateMesh(grid, targetMesh, (mask == 0? grid.GetPointsByValue(value, margin) : grid.GetPointsByMask(mask, margin)), UvCreatorType.Chessboard);
        }

        /// <summary>
        /// Quads over cells with a borderMask bit and no buildingMask bit. Each tile and rotation
        /// comes from which of the eight neighbours have either mask, and cells whose pattern has
        /// no tile are left out.
        /// </summary>
        public static int CreateBorder(this BitGrid grid, Mesh targetMesh, int borderMask, int buildingMask, int margin = 0)
        {
            return CreateMesh(grid, targetMesh, grid.GetPointsByMaskWithExclude(borderMask, buildingMask, margin), UvCreatorType.Border, borderMask | buildingMask);
        }

        /// <summary>
        /// Quads for any list of cells, shrunk by margin on every side: with margin 0.1, cell (3,
        /// 5) covers x 3.1..3.9 and z 5.1..5.9. Points are not checked against a grid.
        /// </summary>
        public static int CreateSolidPoints(IEnumerable<KeyValuePair<int, int>> points, Mesh targetMesh, float margin = 0f)
        {
            TmpVertices.Clear();
            TmpUv.Clear();
            float size =  1 - margin;
            foreach (var point in points)
            {
                var xCell = point.Key;
                var yCell = point.Value;
                UvCreatorSimple(TmpUv);
                TmpVertices.Add(new Vector3(xCell + margin, 0f, yCell + margin));
                TmpVertices.Add(new Vector3(xCell + margin, 0f, yCell + size));
                TmpVertices.Add(new Vector3(xCell + size, 0f, yCell + size));
                TmpVertices.Add(new Vector3(xCell + size, 0f, yCell + margin));
            }
            return UpdateTriangles(targetMesh, TmpVertices.ToArray(), TmpUv.ToArray());
        }

        /// <summary>
        /// Shared by the grid methods; borderMask is used only by the Border UV type.
        /// </summary>
        private static int CreateMesh(BitGrid grid, Mesh targetMesh, IEnumerable<KeyValuePair<int, int>> points, UvCreatorType uvCreator, int borderMask = 0)
        {
            TmpVertices.Clear();
            TmpUv.Clear();
            foreach (var point in points)
            {
                var xCell = point.Key;
                var yCell = point.Value;
                switch (uvCreator)
                {
                    case UvCreatorType.Simple: UvCreatorSimple(TmpUv); break;
                    case UvCreatorType.Chessboard: UvCreatorChessboard(xCell, yCell, TmpUv); break;
                    // UvCreatorBorder adds no UVs when it returns false, so continue also skips
                    // the vertices and keeps both lists the same length, four entries per quad.
                    case UvCreatorType.Border: if (!UvCreatorBorder(grid.GetCorner8Type(xCell, yCell, borderMask), TmpUv)) continue; break;
                    default: throw new ArgumentOutOfRangeException("uvCreator", uvCreator, null);
                }
                // Corner order is lower-left, upper-left, upper-right, lower-right in XZ, matching
                // the UV order of every UV creator and the indices in UpdateTriangles.
                TmpVertices.Add(new Vector3(xCell, 0f, yCell));
                TmpVertices.Add(new Vector3(xCell, 0f, yCell + 1));
                TmpVertices.Add(new Vector3(xCell + 1, 0f, yCell + 1));
                TmpVertices.Add(new Vector3(xCell + 1, 0f, yCell));
            }
            return UpdateTriangles(targetMesh, TmpVertices.ToArray(), TmpUv.ToArray());
        }

        private static int UpdateTriangles(Mesh targetMesh, Vector3[] vertices, Vector2[] uvs)
        {
            // Six indices per quad: 10 quads give 40 vertices and 60 indices. The returned value
            // is this index count, three per triangle.
            var numTriangles = vertices.Length / 4 * 6;
            var triangles = new int[numTriangles];

            for (int i = 0, v = 0; i < numTriangles; i += 6, v += 4)
            {
                // Triangles (v, v+1, v+2) and (v, v+2, v+3) split the quad along its lower-left to
                // upper-right diagonal. Both are wound clockwise seen from above, the side Unity
                // treats as front.
                triangles[i + 0] = v;
                triangles[i + 1] = v + 1;
                triangles[i + 2] = v + 2;
                triangles[i + 3] = v;
                triangles[i + 4] = v + 2;
                triangles[i + 5] = v + 3;

            }
            // Clearing before assigning lets the vertex count shrink without the old triangles
            // referring to removed vertices.
            targetMesh.Clear();
            targetMesh.vertices = vertices;
            targetMesh.uv = uvs;
            targetMesh.triangles = triangles;
            targetMesh.RecalculateNormals();

            return numTriangles;
        }

        private static void UvCreatorSimple(List<Vector2> uv)
        {
            uv.Add(new Vector2(0, 0));
            uv.Add(new Vector2(0, 1));
            uv.Add(new Vector2(1, 1));
            uv.Add(new Vector2(1, 0));
        }

        /// <summary>
        /// uvx and uvy are 0 for even cells and 0.5 for odd ones, so each quad maps a quarter of
        /// the texture. Example: cell (3, 4) gives u 0.5..1 and v 0..0.5.
        /// </summary>
        private static void UvCreatorChessboard(int xCell, int yCell, List<Vector2> uv)
        {
            var uvx = (0.5f * xCell) % 1;
            var uvy = (0.5f * yCell) % 1;

            uv.Add(new Vector2(uvx, uvy));
            uv.Add(new Vector2(uvx, uvy + .5f));
            uv.Add(new Vector2(uvx + .5f, uvy + .5f));
            uv.Add(new Vector2(uvx + .5f, uvy));
        }

        /// <summary>
        /// Picks an atlas tile and a quarter-turn rotation from the eight-neighbour flags and adds
        /// its four UVs. It returns false and adds nothing when n is None or matches no pattern.
        /// </summary>
        private static bool UvCreatorBorder(BitGrid.Side n, List<Vector2> uv)
        {
            if (n == BitGrid.Side.None) return false;

            // Get cell and rotate from bitsides
            TextureCell tg;
            var tr = 0; // 0 - no rotate; 1..3 - rotate 90, 180, 270
            // Cases are chosen by the four direct neighbours, and the diagonals then tell a
            // straight edge from a corner. Example: Left | Right | Down with LeftUp set but not
            // LeftDown gives LeftTopCorner unrotated.
            switch (n & (BitGrid.Side.Left | BitGrid.Side.Right | BitGrid.Side.Up | BitGrid.Side.Down))
            {
                case BitGrid.Side.Left | BitGrid.Side.Right | BitGrid.Side.Down: 
                    if ((n & (BitGrid.Side.LeftUp | BitGrid.Side.LeftDown)) == BitGrid.Side.LeftUp) tg = TextureCell.LeftTopCorner;
                    else if ((n & (BitGrid.Side.RightUp | BitGrid.Side.RightDown)) == BitGrid.Side.RightUp) { tg = TextureCell.LeftTopCorner; tr = 3; }
                    else tg = TextureCell.TopHLine;
                    break;

                case BitGrid.Side.Left | BitGrid.Side.Right | BitGrid.Side.Up:
                    if ((n & (BitGrid.Side.RightUp | BitGrid.Side.RightDown)) == BitGrid.Side.RightDown) { tg = TextureCell.LeftTopCorner; tr = 2; }
                    else if ((n & (BitGrid.Side.LeftUp | BitGrid.Side.LeftDown)) == BitGrid.Side.LeftDown) { tg = TextureCell.LeftTopCorner; tr = 1; }
                    else { tg = TextureCell.TopHLine; tr = 2;}
                    break;

                case BitGrid.Side.Right | BitGrid.Side.Up | BitGrid.Side.Down:
                    if ((n & (BitGrid.Side.LeftDown | BitGrid.Side.RightDown)) == BitGrid.Side.LeftDown) { tg = TextureCell.LeftTopCorner; tr = 1; }
                    else if ((n & (BitGrid.Side.LeftUp | BitGrid.Side.RightUp)) == BitGrid.Side.LeftUp) tg = TextureCell.LeftTopCorner;
                    else { tg = TextureCell.TopHLine; tr = 1; }
                    break;

                case BitGrid.Side.Left | BitGrid.Side.Up | BitGrid.Side.Down:
                    if ((n & (BitGrid.Side.LeftUp | BitGrid.Side.RightUp)) == BitGrid.Side.RightUp) { tg = TextureCell.LeftTopCorner; tr = 3; }
                    else if ((n & (BitGrid.Side.LeftDown | BitGrid.Side.RightDown)) == BitGrid.Side.RightDown) { tg = TextureCell.LeftTopCorner; tr = 2; }
                    else { tg = TextureCell.TopHLine; tr = 3; }
                    break;

                // All four direct neighbours: every diagonal present gives Fill, two opposite
                // diagonals give InsideR, and three diagonals give InsideBottomLeft turned by
                // which one is missing; any other mix is skipped.
                case BitGrid.Side.Left | BitGrid.Side.Right | BitGrid.Side.Up | BitGrid.Side.Down:
                    switch (n & (BitGrid.Side.LeftUp | BitGrid.Side.LeftDown | BitGrid.Side.RightUp | BitGrid.Side.RightDown))
                    {
                        case BitGrid.Side.LeftUp | BitGrid.Side.LeftDown | BitGrid.Side.RightUp | BitGrid.Side.RightDown: 
                            tg = TextureCell.Fill;
                            break;
                        case BitGrid.Side.LeftUp | BitGrid.Side.RightDown: tg = TextureCell.InsideR; tr = 1; break;
                        case BitGrid.Side.LeftDown | BitGrid.Side.RightUp: tg = TextureCell.InsideR; break;
                        case BitGrid.Side.LeftUp | BitGrid.Side.RightUp | BitGrid.Side.RightDown: tg = TextureCell.InsideBottomLeft; break;
                        case BitGrid.Side.LeftUp | BitGrid.Side.LeftDown | BitGrid.Side.RightDown: tg = TextureCell.InsideBottomLeft; tr = 2; break;
                        case BitGrid.Side.LeftUp | BitGrid.Side.LeftDown | BitGrid.Side.RightUp: tg = TextureCell.InsideBottomLeft; tr = 1; break;
                        case BitGrid.Side.LeftDown | BitGrid.Side.RightUp | BitGrid.Side.RightDown: tg = TextureCell.InsideBottomLeft; tr = 3; break;
                        default: return false;
                    }
                    break;

                // Two or fewer direct neighbours: a corner tile only when two adjacent sides and
                // the diagonal between them are present, checked in the order right-down,
                // left-down, right-up, left-up.
                default:
                    if (((n & (BitGrid.Side.Right | BitGrid.Side.Down)) == (BitGrid.Side.Right | BitGrid.Side.Down))
                        && ((n & BitGrid.Side.RightDown) == BitGrid.Side.RightDown)) tg = TextureCell.LeftTopCorner;
                    else if (((n & (BitGrid.Side.Left | BitGrid.Side.Down)) == (BitGrid.Side.Left | BitGrid.Side.Down))
                        && ((n & BitGrid.Side.LeftDown) == BitGrid.Side.LeftDown)) { tg = TextureCell.LeftTopCorner; tr = 3; }
                    else if (((n & (BitGrid.Side.Right | BitGrid.Side.Up)) == (BitGrid.Side.Right | BitGrid.Side.Up))
                        && ((n & BitGrid.Side.RightUp) == BitGrid.Side.RightUp)) { tg = TextureCell.LeftTopCorner; tr = 1; }
                    else if (((n & (BitGrid.Side.Left | BitGrid.Side.Up)) == (BitGrid.Side.Left | BitGrid.Side.Up))
                        && ((n & BitGrid.Side.LeftUp) == BitGrid.Side.LeftUp)) { tg = TextureCell.LeftTopCorner; tr = 2; }
                    else return false;
                    break;
            }

            // Get uv for texture cell
            float u, v;
            // (u, v) is the lower-left corner of a 0.25 x 0.25 atlas tile. Example: TopHLine uses
            // u 0.5..0.75 and v 0.75..1.
            switch (tg)
            {
                case TextureCell.LeftTopCorner: u = 0.25f; v = 0.75f; break;
                case TextureCell.TopHLine: u = 0.5f; v = 0.75f; break;
                case TextureCell.InsideBottomLeft: u = 0.75f; v = 0.25f; break;
                case TextureCell.InsideR: u = 0.25f; v = 0.25f; break;
                case TextureCell.Fill: u = 0.5f; v = 0.5f; break;
                default: throw new ArgumentOutOfRangeException("Wrong tg=" + tg);
            }

            // Rotated uv for vertices
            switch (tr)
            {
                // Each step of tr moves every tile corner one vertex further around the quad,
                // turning the tile a quarter turn; case 0 maps tile corners to quad corners
                // directly.
                case 0:
                    uv.Add(new Vector2(u, v));
                    uv.Add(new Vector2(u, v + 0.25f));
                    uv.Add(new Vector2(u + 0.25f, v + 0.25f));
                    uv.Add(new Vector2(u + 0.25f, v));
                    break;
                case 1:
                    uv.Add(new Vector2(u, v + 0.25f));
                    uv.Add(new Vector2(u + 0.25f, v + 0.25f));
                    uv.Add(new Vector2(u + 0.25f, v));
                    uv.Add(new Vector2(u, v));
                    break;
                case 2:
                    uv.Add(new Vector2(u + 0.25f, v + 0.25f));
                    uv.Add(new Vector2(u + 0.25f, v));
                    uv.Add(new Vector2(u, v));
                    uv.Add(new Vector2(u, v + 0.25f));
                    break;
                case 3:
                    uv.Add(new Vector2(u + 0.25f, v));
                    uv.Add(new Vector2(u, v));
                    uv.Add(new Vector2(u, v + 0.25f));
                    uv.Add(new Vector2(u + 0.25f, v + 0.25f));
                    break;
                default: throw new ArgumentOutOfRangeException("Wrong rotate=" + tr);
            }
            return true;
        }
    }
}
