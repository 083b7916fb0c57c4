/*
 * On Start, copies the mesh from this GameObject's mesh filter and randomises it through a
 * SpriteMesh. If UpdateShape is set, it picks a size and rotation from the From–To ranges; if
 * UpdateColor is set, it picks a colour between ColorFrom and ColorTo. It logs an error and stops
 * when the filter has no mesh or the vertex count does not match Mode: 8 for Octagon8, 4 for
 * Quad4.
 */
using UnityEngine;

namespace MeshGenerate.Sprite {

    [AddComponentMenu("Mesh Generators/Update Sprite")]
    public class UpdateSpriteMesh : MonoBehaviour {

        public const string DefaultMeshName = "sprite";

        [Space(15)]
        public bool UpdateShape;
        public SpriteMesh.SpriteMode Mode = SpriteMesh.SpriteMode.Octagon8;

        [Range(-360, 360)] public float RotationFrom = 0;
        [Range(-360, 360)] public float RotationTo = 0;

        public float SizeFrom = 1;
        public float SizeTo = 1;

        [Space(15)]
        public bool UpdateColor;

        public Color ColorFrom = Color.white;
        public Color ColorTo = Color.white;

        public void UpdateMesh () {
            if ( !UpdateShape && !UpdateColor )
                return;

            // Mesh filter
            var spriteMesh = new SpriteMesh {
                Mode = Mode,
                GameObject = gameObject,
                DefaultMeshName = DefaultMeshName,
            };
            var meshFilter = spriteMesh.MeshFilterComponent;

            // Check and instantiate mesh object
            var mesh = meshFilter.sharedMesh;
            if ( !mesh ) {
                Debug.LogError("Mesh Filter has no mesh assigned");
                return;
            }
            var vertices = mesh.vertexCount;
            if ( (Mode == SpriteMesh.SpriteMode.Octagon8 && vertices != 8)
              || (Mode == SpriteMesh.SpriteMode.Quad4 && vertices != 4) )
            {
                Debug.LogError("Wrong number of vertices in the mesh");
                return;
            }
            // Edits go to a copy, so the filter's shared mesh asset stays unchanged.
            var meshObj = Instantiate(mesh);
            meshObj.name = DefaultMeshName;
            spriteMesh.Mesh = meshObj;

            // Set values
            if ( UpdateShape ) {
                // Equal bounds skip Random.Range and use the value exactly; otherwise a float is
                // drawn between them.
                var size = SizeFrom.Equals(SizeTo)
                         ? SizeFrom
                         : Random.Range(SizeFrom, SizeTo);
                var rotation = RotationFrom.Equals(RotationTo)
                             ? RotationFrom
                             : Random.Range(RotationFrom, RotationTo);
                spriteMesh.UpdateMesh(size, rotation);
            }

            if ( UpdateColor ) {
                // Random.value in 0..1 picks a point on the straight line between the two colours,
                // with the same blend factor for every channel.
                spriteMesh.UpdateMesh(Color.Lerp(ColorFrom, ColorTo, Random.value));
            }
        }

        public void Start () {
            UpdateMesh();
        }

    }

}
