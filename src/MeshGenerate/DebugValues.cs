/*
 * Logs one data channel of a mesh to the Unity console, taking MeshToDebug or else the sharedMesh
 * of this object's MeshFilter. Each public method hands DebugAbstract a selector for one channel
 * and a label, and DebugAbstract builds a header with the item count followed by one item per
 * line.
 */
using System;
using WELVALIO.Extensions;
using UnityEngine;

namespace MeshGenerate {
  [AddComponentMenu("Mesh Generators/Debug Mesh")]
  public class DebugValues : MonoBehaviour {
    public Mesh MeshToDebug;


    /// <summary>
    /// MeshToDebug wins when assigned; the MeshFilter is only consulted as a fallback, so the
    /// result stays null if neither is present.
    /// </summary>
    private Mesh GetMesh() {
      Mesh m = MeshToDebug;
      if (!m) {
        var mf = gameObject.GetComponent<MeshFilter>();
        if (mf) {
          m = mf.sharedMesh;
        }
      }
      return m;
    }

    private void DebugAbstract<T>(Func<Mesh, T[]> getArrayFunc, string componentLable) {
      Mesh m = GetMesh();
      var arr = getArrayFunc(m);
      int arrLen = arr.Length;

      // For a mesh named Cube with 3 vertices, Verts logs "<Vertices> array for mesh 'Cube': 3
      // items" followed by three lines, one per vertex.
      var message = arrLen <= 0
                      ? "Empty <{0}> array for mesh '{1}'".Formatted(componentLable, m.name)
                      : "<{0}> array for mesh '{1}': {2} items\n".Formatted(componentLable, m.name, arrLen);

      // Each item is turned into text with ToString and the results are joined with newlines.
      message +=
          String.Join("\n",
                      arr.ConvertType(x => x.ToString())
          );

      Debug.Log(message);
    }

    public void Verts() {
      DebugAbstract<Vector3>(
          m => m.vertices,
          "Vertices"
      );
    }

    public void Normals() {
      DebugAbstract<Vector3>(
          m => m.normals,
          "Normals"
      );
    }

    public void Tangents() {
      DebugAbstract<Vector4>(
          m => m.tangents,
          "Tangents"
      );
    }

    public void Triangs() {
      DebugAbstract<int>(
          m => m.triangles,
          "Triangle Indices"
      );
    }

    public void Colors() {
      DebugAbstract<Color>(
          m => m.colors,
          "Colors"
      );
    }

    public void UVs1() {
      DebugAbstract<Vector2>(
          m => m.uv,
          "Primary UV-set"
      );
    }

    public void UVs2() {
      DebugAbstract<Vector2>(
          m => m.uv2,
          "Secondary UV-set"
      );
    }
  }
}
