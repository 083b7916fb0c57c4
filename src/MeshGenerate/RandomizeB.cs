using MeshGenerate;
using WELVALIO.Extensions;
using UnityEngine;

namespace MeshGenerate
{
    [AddComponentMenu("Mesh Generators/Random VerexColor B")]
    public class RandomizeB : MonoBehaviour {

        /// <summary>
        /// Copies the mesh and gives every vertex the same random blue, keeping red, green and
        /// alpha.
        /// </summary>
        public void Start()
        {
            var meshFilter    = gameObject.GetComponent<MeshFilter>();
            var newMesh       = Instantiate(meshFilter.sharedMesh);

            var blue      = Random.value;
            var numItems  = newMesh.vertexCount;
            // If the mesh has no colors this array is empty, and white is used inside the loop
            // instead.
            var oldColors = newMesh.colors;
            var newColors = new Color[numItems];

            for (int i = 0; i < numItems; i++)
            {
                newColors[i]   = oldColors.Length > 0 ? oldColors[i] : Color.white;
                newColors[i].b = blue;
            }
            newMesh.colors    = newColors;
            meshFilter.sharedMesh = newMesh;
        }
    }
}
