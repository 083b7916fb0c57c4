/*
 * Checks the mesh-building components and the ObjectGenerator and MeshGenerator pair. Each test
 * builds a GameObject and sets the component's inputs. It then triggers generation, either by
 * calling the build method directly or by activating the object and advancing one FrameLoop frame.
 * Finally it reads back the MeshFilter's sharedMesh and compares vertices, indices, normals, UVs,
 * colours and bounds. Components that work on start-up are added through AddInactive, so their
 * settings are in place before Unity's enable callbacks run.
 */
using System;
using MeshGenerate;
using MeshGenerate.LineRender;
using MeshGenerate.Sprite;
using UnityEngine;
using WELVALIO.Scripts;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Components
{
    public class MeshGenerateTests
    {
        /// <summary>
        /// Compares by distance under 1e-4 because generated positions carry float rounding. The
        /// failure message shows both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);

        static T AddInactive<T>(GameObject go) where T : MonoBehaviour
        {
            // Deactivating the object defers Awake and OnEnable, so the caller must call
            // SetActive(true) after setting fields.
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void VertexColorColoursACopyOfTheFiltersMesh()
        {
            var go = new GameObject("colored");
            var source = new Mesh { name = "rock", vertices = new[] { Vector3.zero, Vector3.up, Vector3.right } };
            go.AddComponent<MeshFilter>().sharedMesh = source;
            AddInactive<SetVertexColor>(go).Color = Color.red;
            go.SetActive(true);
            // Activation plus one frame lets the component replace the filter's mesh.
            FrameLoop.Step();

            var mesh = go.GetComponent<MeshFilter>().sharedMesh;
            // The result must be a new mesh that keeps the source's name and vertices and has one
            // red colour per vertex. The source is left with no colours at all.
            Assert.NotSame(source, mesh);
            Assert.Equal("rock", mesh.name);
            Assert.Equal(source.vertices, mesh.vertices);
            Assert.Equal(new[] { Color.red, Color.red, Color.red }, mesh.colors);
            Assert.Empty(source.colors);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void SingleSegmentLineMeshFollowsItsTwoPoints()
        {
            var go = new GameObject("line");
            var line = go.AddComponent<SingleSegmentLineRender>();
            line.EndPosition = new Vector3(0f, 2f, 0f);
            line.SpecialValueGraph = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            line.CombinedGradient = new Gradient();
            line.GenerateMesh();

            var mesh = go.GetComponent<MeshFilter>().sharedMesh;
            // Each end is doubled into a pair of vertices. Triangles (2,1,0) and (3,2,1) join the
            // two pairs into one quad. Normals point up for the start pair and down for the end
            // pair.
            Assert.Equal(new[] { Vector3.zero, Vector3.zero, line.EndPosition, line.EndPosition }, mesh.vertices);
            Assert.Equal(new[] { 2, 1, 0, 3, 2, 1 }, mesh.triangles);
            Assert.Equal(new[] { Vector3.up, Vector3.up, Vector3.down, Vector3.down }, mesh.normals);
            // u: stretched along the line; uv2: offset mask and the graph's value along the line
            Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0) }, mesh.uv);
            // The mask order flips between the pairs: −1 then 1 at the start, 1 then −1 at the
            // end. The y value is the linear graph read at 0 and at 1.
            Assert.Equal(new[] { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(-1, 1) }, mesh.uv2);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void MultiSegmentLineMeshFollowsTheSplineOnItsObject()
        {
            var go = new GameObject("curve");
            go.AddComponent<BezierSpline>().Points = new[] { Vector3.zero, Vector3.up, new Vector3(1, 1, 0), Vector3.right };
            var line = go.AddComponent<MultiSegmentLineRender>();
            // Three samples along the spline give 3 × 2 = 6 vertices. Two segments of two
            // triangles give 12 indices.
            line.PointsNum = 3;
            line.SpecialValueGraph = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            line.GenerateColorsMode = MeshGenerator.ColorsMode.ConstantColor;
            line.ConstantColor = Color.green;
            line.GenerateMesh();

            var mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(6, mesh.vertexCount);
            Assert.Equal(12, mesh.triangles.Length);
            Near(Vector3.zero, mesh.vertices[0]);
            // Vertex 2 is the middle sample. A cubic Bézier over the four points at t = 0.5 has
            // weights 0.125, 0.375, 0.375 and 0.125, so x = 0.375 + 0.125 = 0.5 and y = 0.375 +
            // 0.375 = 0.75.
            Near(new Vector3(0.5f, 0.75f, 0f), mesh.vertices[2]);
            Near(Vector3.right, mesh.vertices[5]);
            Assert.All(mesh.colors, c => Assert.Equal(Color.green, c));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void SpriteMeshIsBuiltFromItsModeSizeRotationAndColour()
        {
            var go = new GameObject("sprite");
            var sprite = go.AddComponent<CreateSpriteMesh>();
            sprite.Mode = SpriteMesh.SpriteMode.Quad4;
            sprite.Size = 2f;
            sprite.Rotation = 90f;
            sprite.Color = Color.red;
            sprite.CreateMesh();

            var mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal("sprite", mesh.name);
            // Quad4 gives four vertices and two triangles, 0-1-3 and 0-3-2.
            Assert.Equal(new[] { 0, 1, 3, 0, 3, 2 }, mesh.triangles);
            Assert.Equal(new[] { Color.red, Color.red, Color.red, Color.red }, mesh.colors);
            var offsets = new[] { new Vector2(1, -1), new Vector2(-1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
            for (int i = 0; i < 4; i++)
            {
                // uv2 holds each corner's ±1 offset in vertex order.
                Near(offsets[i], mesh.uv2[i]);
            }
            // The expected bounds are 2√2 ≈ 2.83 on all three axes, which is the diagonal of a
            // square of side 2 rather than the side itself.
            Near(Vector3.one * Mathf.Sqrt(2f) * 2f, mesh.bounds.size);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void LineCapsAddAPairAndAQuadEachAndOnePointIsRefused()
        {
            var points = new[] { Vector3.zero, Vector3.up, new Vector3(1, 1, 0) };
            var go = new GameObject("capped");
            var generator = new ObjectGenerator(points, go)
            {
                GenerateStart = true,
                GenerateEnd = true,
                GenerationMode = MeshGenerator.GenerationModes.AutoDetect,
                SpecialValueGraph = AnimationCurve.Linear(0f, 0f, 1f, 1f),
                GenerateColorsMode = MeshGenerator.ColorsMode.None,
            };
            // Generate assigns the mesh it returns to the object's MeshFilter.
            var mesh = generator.Generate();

            Assert.Same(mesh, go.GetComponent<MeshFilter>().sharedMesh);
            // Three points make 6 vertices, and each cap adds a pair, giving 10. Two segments plus
            // two cap quads make four quads, and 4 × 6 = 24 indices.
            Assert.Equal(10, mesh.vertexCount);
            Assert.Equal(24, mesh.triangles.Length);
            // A single point is refused when the generator is constructed. Forcing one segment on
            // three points is refused when Generate is called.
            Assert.Throws<ArgumentException>(() => new MeshGenerator(new[] { Vector3.zero }));
            generator.GenerationMode = MeshGenerator.GenerationModes.ForceOneSegment;
            Assert.Throws<ArgumentException>(() => generator.Generate());
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void SpriteUpdateRecoloursACopyAndLeavesAMeshOfTheWrongShape()
        {
            var go = new GameObject("sprite");
            var create = go.AddComponent<CreateSpriteMesh>();
            create.CreateMesh();
            var octagon = go.GetComponent<MeshFilter>().sharedMesh;
            // The default mode builds an octagon. Its 8 vertices are fanned into 6 triangles,
            // giving 18 indices.
            Assert.Equal(8, octagon.vertexCount);
            Assert.Equal(18, octagon.triangles.Length);

            var update = AddInactive<UpdateSpriteMesh>(go);
            update.UpdateColor = true;
            update.ColorFrom = update.ColorTo = Color.blue;
            go.SetActive(true);
            // With UpdateColor on and both ends blue, one frame should swap in a blue copy while
            // the octagon keeps its white colours.
            FrameLoop.Step();
            var copy = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.NotSame(octagon, copy);
            Assert.All(copy.colors, c => Assert.Equal(Color.blue, c));
            Assert.All(octagon.colors, c => Assert.Equal(Color.white, c));

            update.Mode = SpriteMesh.SpriteMode.Quad4;
            update.UpdateMesh();
            // The copy still has the octagon's eight vertices, which do not fit Quad4, so
            // UpdateMesh is expected to keep the same mesh object on the filter.
            Assert.Same(copy, go.GetComponent<MeshFilter>().sharedMesh);
            Object.DestroyImmediate(go);
        }
    }
}
