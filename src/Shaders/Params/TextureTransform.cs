/*
 * Serializable tiling-and-offset pair that packs to and from a Vector4 laid out as (tiling x,
 * tiling y, offset x, offset y).
 */
using UnityEngine;

namespace Shaders.Params {
  [System.Serializable]
  public struct TextureTransform {
    public Vector2 Tiling;
    public Vector2 Offset;


    public TextureTransform(Vector2 tiling, Vector2 offset) {
      Tiling = tiling;
      Offset = offset;
    }


    public TextureTransform(float tilingX = 1f, float tilingY = 1f, float offsetX = 0f, float offsetY = 0f) {
      Tiling = new Vector2(tilingX, tilingY);
      Offset = new Vector2(offsetX, offsetY);
    }


    public Vector4 TransformVector {
      get {
        return new Vector4(Tiling.x, Tiling.y, Offset.x, Offset.y);
      }
      set {
        // The Vector4-to-Vector2 conversion keeps x and y, so (2, 3, 0.5, 0.25) gives Tiling (2,
        // 3) and Offset (0.5, 0.25).
        Tiling = value;
        Offset = new Vector2(value.z, value.w);
      }
    }
  } // struct
} // ns
