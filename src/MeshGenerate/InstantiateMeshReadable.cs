/*
 * Produces a named copy of SourceMesh. A readable source is cloned with Instantiate. Otherwise a
 * new Mesh is filled channel by channel, each channel only when its flag is set and the source
 * array passes CheckArray. Both paths keep the source name.
 */
using System;
using UnityEngine;

namespace MeshGenerate {
  public class InstantiateMeshReadable {
    public bool Vertices = true;
    public bool Triangles = true;
    public bool Bounds = true;
    public bool Colors = true;
    public bool Normals = true;
    public bool Tangents = true;
    public bool UV1 = true;
    public bool UV2 = true;
    public bool UV3 = true;
    public bool UV4 = true;
    public bool Optimize = true;
    public Mesh SourceMesh;


    public Mesh Do() {
      Mesh m;
      var name = SourceMesh.name;

      // Channels are copied in a fixed order: vertices first, then the per-vertex channels, then
      // indices, then bounds.
      if (!SourceMesh.isReadable) {
        m = new Mesh();

        if (Vertices) {
          CopyMeshData<Vector3>(
              SourceMesh,
              m,
              srcM => srcM.vertices,
              (dstM, data) => dstM.vertices = data);
        }

        if (Colors) {
          CopyMeshData<Color>(
              SourceMesh,
              m,
              srcM => srcM.colors,
              (dstM, data) => dstM.colors = data);
        }

        if (Normals) {
          CopyMeshData<Vector3>(
              SourceMesh,
              m,
              srcM => srcM.normals,
              (dstM, data) => dstM.normals = data);
        }

        if (Tangents) {
          CopyMeshData<Vector4>(
              SourceMesh,
              m,
              srcM => srcM.tangents,
              (dstM, data) => dstM.tangents = data);
        }

        if (UV1) {
          CopyMeshData<Vector2>(
              SourceMesh,
              m,
              srcM => srcM.uv,
              (dstM, data) => dstM.uv = data);
        }

        if (UV2) {
          CopyMeshData<Vector2>(
              SourceMesh,
              m,
              srcM => srcM.uv2,
              (dstM, data) => dstM.uv2 = data);
        }

        if (UV3) {
          CopyMeshData<Vector2>(
              SourceMesh,
              m,
              srcM => srcM.uv3,
              (dstM, data) => dstM.uv3 = data);
        }

        if (UV4) {
          CopyMeshData<Vector2>(
              SourceMesh,
              m,
              srcM => srcM.uv4,
              (dstM, data) => dstM.uv4 = data);
        }

        // Indices come after vertices so that they refer to vertices already present on the new
        // mesh.
        if (Triangles) {
          CopyMeshData<int>(
              SourceMesh,
              m,
              srcM => srcM.triangles,
              (dstM, data, srcM) => {
                // All indices go into submesh 0, using the topology of the source's submesh 0.
                dstM.SetIndices(
                    data,
                    srcM.GetTopology(0),
                    0);

              });
        }

        // Bounds are set last so the copied value replaces any bounds computed while the indices
        // were set.
        if (Bounds) {
          m.bounds = SourceMesh.bounds;
        }

      } else {
        // Instantiate names the clone with a "(Clone)" suffix, which the assignment below replaces
        // with the source name.
        m = UnityEngine.Object.Instantiate(SourceMesh);
      }

      m.name = name;

      return m;
    }

    /// <summary>
    /// Returns false for a null array, an empty array or a null first element. For value types such
    /// as Vector3, the first-element test never fails.
    /// </summary>
    private static bool CheckArray<T>(T[] arr) {
      if (arr == null || arr.Length < 1) {
        return false;
      }

      if (arr[0] == null) {
        return false;
      }

      return true;
    }

    private static void CopyMeshData<T>(Mesh srcMesh, Mesh dstMesh, Func<Mesh, T[]> getFunc, Action<Mesh, T[]> setAction) {
      var data = getFunc(srcMesh);

      if (!CheckArray(data)) {
        return;
      }

      setAction(dstMesh, data);
    }

    /// <summary>
    /// Same as the overload above, but also passes the source mesh to setAction so it can read data
    /// such as topology.
    /// </summary>
    private static void CopyMeshData<T>(Mesh srcMesh, Mesh dstMesh, Func<Mesh, T[]> getFunc, Action<Mesh, T[], Mesh> setAction) {
      var data = getFunc(srcMesh);

      if (!CheckArray(data)) {
        return;
      }

      setAction(dstMesh, data, srcMesh);
    }
  }
}
