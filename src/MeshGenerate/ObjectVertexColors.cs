/*
 * Paints one uniform vertex color onto the mesh in a GameObject's MeshFilter. It can first replace
 * that mesh with the result of InstantiateMeshReadable and can release the CPU copy afterwards.
 */
using MeshGenerate;
using WELVALIO.Extensions;
using UnityEngine;

namespace MeshGenerate
{
    public class ObjectVertexColors
    {
        public GameObject GameObject;
        public bool  MarkNoLogerReadable = false;
        public Color Color               = Color.white;
        public bool  InstantiateNewMesh  = true;
        public bool  OptimizeIfCopied    = true;

        public void Set()
        {
            // GameObject must be set and must carry a MeshFilter.
            var meshFilter = GameObject.GetComponent<MeshFilter>();
            var mesh       = meshFilter.sharedMesh;

            if (InstantiateNewMesh)
            {
                mesh = new InstantiateMeshReadable()
                {
                    SourceMesh = mesh,
                    Colors     = false,
                    Optimize   = OptimizeIfCopied
                }.Do();
                meshFilter.sharedMesh = mesh;
            }

            mesh.colors = ArrayExtension.ArrayOfCopies(Color, mesh.vertexCount);

            if (MarkNoLogerReadable)
            {
                // UploadMeshData(true) frees the CPU-side data after upload, so the mesh is no
                // longer readable from script.
                mesh.UploadMeshData(true);
            }
        }
    }
}
