/*
 * Component that paints every vertex of this GameObject's mesh in one Inspector color through
 * ObjectVertexColors.
 */
using MeshGenerate;
using WELVALIO.Extensions;
using UnityEngine;

namespace MeshGenerate
{
    [AddComponentMenu("Mesh Generators/Set VerexColor")]
    public class SetVertexColor : MonoBehaviour {
        public bool MarkNoLogerReadable = false;
        public Color Color = Color.white;
        public bool InstantiateNewMesh = true;
        public bool OptimizeIfCopied   = true;

        private void SetColors(bool instantiate)
        {
            new ObjectVertexColors()
            {
                GameObject             = gameObject,
                Color                  = Color,
                InstantiateNewMesh     = instantiate,
                MarkNoLogerReadable    = MarkNoLogerReadable,
                OptimizeIfCopied       = OptimizeIfCopied
            }.Set();
        }

        public void UpdateMeshColors()
        {
            SetColors(InstantiateNewMesh);
        }

        public void Start()
        {
            // Start always copies the mesh before painting, while UpdateMeshColors copies only
            // when InstantiateNewMesh is set, so the same mesh can be repainted in place.
            SetColors(true);
        }
    }
}
