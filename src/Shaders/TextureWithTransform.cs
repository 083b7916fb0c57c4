/*
 * Pairs a texture with its scale and offset packed as one Vector4 (scale x, scale y, offset x,
 * offset y), defaulting to scale 1 and offset 0.
 */
using UnityEngine;

namespace Shaders
{
  public struct TextureWithTransform
  {
    public Texture Texture;
    public Vector4 Transform;


    public TextureWithTransform (Texture texture, Vector2 scale, Vector2 offset)
    {
      Texture = texture;
      Transform = new Vector4 (scale.x, scale.y, offset.x, offset.y);
    }


    public TextureWithTransform (Texture texture, float scaleX = 1f, float scaleY=1f, float offsetX = 0f, float offsetY = 0f)
    {
      Texture = texture;
      Transform = new Vector4 (scaleX, scaleY, offsetX, offsetY);
    }
  }
}
