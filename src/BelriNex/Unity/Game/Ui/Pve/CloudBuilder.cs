/*
 * Walks the map once, row by row, and adds quads to four separate buffers, one per output mesh;
 * only at the end are the buffers whose build flag is set written into their meshes. Every cell
 * that is not opened gets a deck quad and a skirt on each side facing an opened cell. Hiding cells
 * also add hill walls and a two-layer top plane.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// Builds the fog of war meshes over a cell map: a cloud deck over every cell that is not
    /// open, a see-through skirt where the deck meets open cells, and for hiding cells a raised
    /// hill with its top plane. Cell (x, y) spans [x, x+1) * cellSize on X and Z. This plain
    /// builder draws flat boxes; the puff and noise settings (segments, rings, jitter, seed) are
    /// taken but not used.
    /// </summary>
    public static class CloudBuilder
    {
        /// <summary>
        /// map is read row-major with sizeX cells per row and must hold sizeX * sizeY entries;
        /// states use the type's default equality, and any state other than opened or hiding gets
        /// only deck and skirts.
        /// </summary>
        public static void CombineMesh<T>(Mesh opaque, Mesh transparent, Mesh hills, Mesh hillPlanes, bool clear,
            T[] map, int sizeX, int sizeY, T opened, T hiding,
            float cellSize, float cloudHeight, float skirtHeight, float skirtWidth, float skirtAlpha,
            int segmentsX, int segmentsY, int layers, float hillHeight, int hillSegments, int hillRings,
            float hillTopScale, float hillBottomScale, float jitter, float hillTopHeight, float hillBorderWidth, int seed,
            Color lowerBorderColor, Color upperBorderColor, Color hillBottomColor, Color hillTopColor, Color hillTopBorderColor,
            bool buildOpaque, bool buildTransparent, bool buildHills, bool buildHillPlanes, bool recalculateNormals)
        {
            var cmp = EqualityComparer<T>.Default;
            var deck = new MeshData();
            var skirt = new MeshData();
            var hill = new MeshData();
            var plane = new MeshData();
            // The deck takes the upper border colour with its alpha forced to 1, since it goes
            // into the opaque mesh.
            var deckColor = upperBorderColor;
            deckColor.a = 1f;
            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    var state = map[y * sizeX + x];
                    if (cmp.Equals(state, opened))
                        continue;
                    var x0 = x * cellSize;
                    var z0 = y * cellSize;
                    // Corners run clockwise seen from above, so the deck faces up; with cellSize
                    // 1, cell (2, 3) spans x 2..3 and z 3..4.
                    deck.Quad(new Vector3(x0, cloudHeight, z0), new Vector3(x0, cloudHeight, z0 + cellSize),
                        new Vector3(x0 + cellSize, cloudHeight, z0 + cellSize), new Vector3(x0 + cellSize, cloudHeight, z0), deckColor, deckColor);

                    // Skirts face the open neighbours: from the ground out in the open cell up
                    // to the deck's edge.
                    AddSkirt(skirt, map, sizeX, sizeY, x - 1, y, opened, cmp, new Vector3(x0, 0, z0), new Vector3(x0, 0, z0 + cellSize), new Vector3(-skirtWidth, 0, 0), cloudHeight, lowerBorderColor, upperBorderColor, skirtAlpha);
                    // from and to swap per side so all four skirts wind alike relative to their
                    // outward direction; e.g. with cellSize 1 the right skirt of cell (2, 3) runs
                    // from z 4 to z 3, its top edge at x 3 and cloudHeight, its ground edge at x 3
                    // + skirtWidth.
                    AddSkirt(skirt, map, sizeX, sizeY, x + 1, y, opened, cmp, new Vector3(x0 + cellSize, 0, z0 + cellSize), new Vector3(x0 + cellSize, 0, z0), new Vector3(skirtWidth, 0, 0), cloudHeight, lowerBorderColor, upperBorderColor, skirtAlpha);
                    AddSkirt(skirt, map, sizeX, sizeY, x, y - 1, opened, cmp, new Vector3(x0 + cellSize, 0, z0), new Vector3(x0, 0, z0), new Vector3(0, 0, -skirtWidth), cloudHeight, lowerBorderColor, upperBorderColor, skirtAlpha);
                    AddSkirt(skirt, map, sizeX, sizeY, x, y + 1, opened, cmp, new Vector3(x0, 0, z0 + cellSize), new Vector3(x0 + cellSize, 0, z0 + cellSize), new Vector3(0, 0, skirtWidth), cloudHeight, lowerBorderColor, upperBorderColor, skirtAlpha);

                    // A hiding cell keeps its deck and skirts too; the hill starts at cloudHeight,
                    // on top of the deck.
                    if (cmp.Equals(state, hiding))
                        AddHill(hill, plane, x0, z0, cellSize, cloudHeight, hillHeight, hillBorderWidth, hillBottomColor, hillTopColor, hillTopBorderColor);
                }
            }
            // All buffers are filled whatever the flags say; a false flag only leaves that mesh
            // untouched.
            if (buildOpaque) deck.Apply(opaque, clear, recalculateNormals);
            if (buildTransparent) skirt.Apply(transparent, clear, recalculateNormals);
            if (buildHills) hill.Apply(hills, clear, recalculateNormals);
            if (buildHillPlanes) plane.Apply(hillPlanes, clear, recalculateNormals);
        }

        private static void AddSkirt<T>(MeshData skirt, T[] map, int sizeX, int sizeY, int nx, int ny, T opened, EqualityComparer<T> cmp,
            Vector3 from, Vector3 to, Vector3 outward, float height, Color lower, Color upper, float alpha)
        {
            // Only open cells inside the map get a skirt, so the map's outer edge never does; cell
            // (0, y) adds no left skirt because nx is -1.
            if (nx < 0 || ny < 0 || nx >= sizeX || ny >= sizeY || !cmp.Equals(map[ny * sizeX + nx], opened))
                return;
            // Color is a struct, so this scales only this call's copies; a skirtAlpha of 0.5
            // halves both alphas.
            lower.a *= alpha;
            upper.a *= alpha;
            skirt.Quad(from + outward, from + Vector3.up * height, to + Vector3.up * height, to + outward, lower, upper);
        }

        private static void AddHill(MeshData hill, MeshData plane, float x0, float z0, float size, float baseHeight, float height, float border,
            Color bottom, Color top, Color topBorder)
        {
            var y0 = baseHeight;
            var y1 = baseHeight + height;
            // The corner list repeats a so the loop can take each side as a consecutive pair; only
            // x and z are used, and the heights come from y0 and y1.
            var a = new Vector3(x0, 0, z0);
            var b = new Vector3(x0, 0, z0 + size);
            var c = new Vector3(x0 + size, 0, z0 + size);
            var d = new Vector3(x0 + size, 0, z0);
            var corners = new[] { a, b, c, d, a };
            for (int i = 0; i < 4; i++)
            {
                var p = corners[i];
                var q = corners[i + 1];
                hill.Quad(new Vector3(p.x, y0, p.z), new Vector3(p.x, y1, p.z), new Vector3(q.x, y1, q.z), new Vector3(q.x, y0, q.z), bottom, top);
            }
            // Clamping to half the cell keeps the inner quad from turning inside out; with size 2
            // and border 1.5 the inset is 1 and the inner quad shrinks to a point.
            var inset = Mathf.Clamp(border, 0f, size / 2f);
            // The border-coloured outer quad and the top-coloured inner quad lie at the same
            // height, with the inner one added second.
            plane.Quad(new Vector3(x0, y1, z0), new Vector3(x0, y1, z0 + size), new Vector3(x0 + size, y1, z0 + size), new Vector3(x0 + size, y1, z0), topBorder, topBorder);
            plane.Quad(new Vector3(x0 + inset, y1, z0 + inset), new Vector3(x0 + inset, y1, z0 + size - inset),
                new Vector3(x0 + size - inset, y1, z0 + size - inset), new Vector3(x0 + size - inset, y1, z0 + inset), top, top);
        }

        /// <summary>
        /// Buffers for one output mesh; each Quad adds four vertices, four colours and six indices.
        /// </summary>
        private class MeshData
        {
            private readonly List<Vector3> _vertices = new List<Vector3>();
            private readonly List<Color> _colors = new List<Color>();
            private readonly List<int> _triangles = new List<int>();

            /// <summary>
            /// Quad a-b-c-d, clockwise seen from its front; a and d get the first colour, b and c
            /// the second.
            /// </summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color ad, Color bc)
            {
                // Indices count from the vertex total before this quad, so quads share no
                // vertices.
                var i = _vertices.Count;
                _vertices.Add(a);
                _vertices.Add(b);
                _vertices.Add(c);
                _vertices.Add(d);
                _colors.Add(ad);
                _colors.Add(bc);
                _colors.Add(bc);
                _colors.Add(ad);
                _triangles.Add(i);
                _triangles.Add(i + 1);
                _triangles.Add(i + 2);
                _triangles.Add(i);
                _triangles.Add(i + 2);
                _triangles.Add(i + 3);
            }

            public void Apply(Mesh mesh, bool clear, bool recalculateNormals)
            {
                if (clear)
                    mesh.Clear();
                mesh.SetVertices(_vertices);
                mesh.SetColors(_colors);
                mesh.SetTriangles(_triangles, 0);
                if (recalculateNormals)
                    mesh.RecalculateNormals();
                // Bounds are recomputed every time because the vertices were replaced.
                mesh.RecalculateBounds();
            }
        }
    }
}
