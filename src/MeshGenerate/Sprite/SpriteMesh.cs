/*
 * Builds and edits a procedural sprite mesh in one of two shapes, a four-vertex quad or an
 * eight-vertex octagon, chosen by Mode. The Create methods build a mesh from the shape's static
 * vertex, triangle, colour, UV and offset arrays. The Update methods then write per-vertex offsets
 * into uv2 or colours into colors, building the default mesh first when MeshIsNew is set. Update
 * methods return the same instance so calls can be chained.
 */
using UnityEngine;
using WELVALIO.Extensions;

namespace MeshGenerate.Sprite {

    [System.Serializable]
    public class SpriteMesh : DefaultMeshData {

        public enum SpriteMode {
            Quad4 = 1,
            Octagon8 = 2,
        }

        public SpriteMode    Mode = SpriteMode.Quad4;
        public bool IsQuad => Mode == SpriteMode.Quad4;
        public bool IsOctagon => Mode == SpriteMode.Octagon8;

        /// <summary>
        /// Passed to CreateMesh as the callback that fills the UV channels; uv2 gets the default
        /// offsets that UpdateMeshOffsets later replaces.
        /// </summary>
        static void SetDefaultQuadArrays (Mesh mesh) {
            mesh.uv = UVs4;
            mesh.uv2 = Offsets4;
        }

        static void SetDefaultOctagonArrays (Mesh mesh) {
            mesh.uv = UVs8;
            mesh.uv2 = Offsets8;
        }

        public void CreateQuadMesh () {
            Mesh = CreateMesh(Vertices4, Triangles4, ColorsWhite4, SetDefaultQuadArrays);
            // Set after CreateMesh returns; UpdateMeshOffsets overwrites it again with
            // SizeToBounds(size).
            Mesh.bounds = DefaultBounds;
        }

        public void CreateOctagonMesh () {
            Mesh = CreateMesh(Vertices8, Triangles8, ColorsWhite8, SetDefaultOctagonArrays);
            Mesh.bounds = DefaultBounds;
        }

        /// <summary>
        /// Any mode other than Octagon8 builds a quad, whereas the UpdateMesh overloads treat any
        /// mode other than Quad4 as an octagon.
        /// </summary>
        public void CreateSpriteMesh () {
            if ( Mode == SpriteMode.Octagon8 )
                CreateOctagonMesh();
            else
                CreateQuadMesh();
        }

        /// <summary>
        /// On first use the create action replaces Mesh, so Mesh is read again; without that second
        /// read setValuesAction would get the mesh from before creation. Clearing MeshIsNew makes
        /// later calls reuse that mesh.
        /// </summary>
        void UpdateMeshValues (System.Action createDefaultMeshAction, System.Action<Mesh> setValuesAction) {
            var mesh = Mesh;
            if ( MeshIsNew ) {
                createDefaultMeshAction();
                mesh = Mesh;
                MeshIsNew = false;
            }

            setValuesAction(mesh);
        }

        SpriteMesh UpdateMeshOffsets (
            Vector2[] defaultArray,
            System.Action createDefaultMeshAction,
            float size = 1,
            float rotation = 0
        ) {
            // Exact comparisons pick one of four paths. Size 1 with rotation 0 reuses defaultArray
            // as it is; otherwise each offset is rotated, then scaled. For example, size 2 and
            // rotation 0 doubles every offset.
            var modifiesOffsets = !size.Equals(1);
            var rotates = !rotation.Equals(0);

            Vector2[] offsets;
            if ( !modifiesOffsets && !rotates ) {
                offsets = defaultArray;
            }
            else if ( modifiesOffsets && rotates ) {
                offsets = defaultArray.Modified(x => x.Rotate(rotation) * size);
            }
            else if ( rotates ) {
                offsets = defaultArray.Modified(x => x.Rotate(rotation));
            }
            else {
                offsets = defaultArray.Modified(x => x * size);
            }

            UpdateMeshValues(createDefaultMeshAction, m => m.uv2 = offsets);
            // Runs after UpdateMeshValues because that call may replace Mesh; it overrides the
            // DefaultBounds set at creation.
            Mesh.bounds = SizeToBounds(size);

            return this;
        }

        // Update shapes

        public SpriteMesh UpdateQuad (float size = 1, float rotation = 0) {
            return UpdateMeshOffsets(Offsets4, CreateQuadMesh, size, rotation);
        }

        public SpriteMesh UpdateQuad (Color[] colors) {
            UpdateMeshValues(CreateQuadMesh, m => m.colors = colors);
            return this;
        }

        public SpriteMesh UpdateQuad (Color color) {
            // White reuses the shared ColorsWhite4 array instead of building a new four-element
            // one.
            var arr = (color == Color.white) ? ColorsWhite4 : color.ArrayOfCopies(4);
            return UpdateQuad(arr);
        }

        public SpriteMesh UpdateOctagon (float size = 1, float rotation = 0) {
            return UpdateMeshOffsets(Offsets8, CreateOctagonMesh, size, rotation);
        }

        public SpriteMesh UpdateOctagon (Color[] colors) {
            UpdateMeshValues(CreateOctagonMesh, m => m.colors = colors);
            return this;
        }

        public SpriteMesh UpdateOctagon (Color color) {
            var arr = (color == Color.white) ? ColorsWhite8 : color.ArrayOfCopies(8);
            return UpdateOctagon(arr);
        }

        public SpriteMesh UpdateMesh (float size = 1, float rotation = 0) {
            return IsQuad ? UpdateQuad(size, rotation) : UpdateOctagon(size, rotation);
        }

        public SpriteMesh UpdateMesh (Color[] colors) {
            return IsQuad ? UpdateQuad(colors) : UpdateOctagon(colors);
        }

        public SpriteMesh UpdateMesh (Color color) {
            return IsQuad ? UpdateQuad(color) : UpdateOctagon(color);
        }

    }
}
