/*
 * Adapts several Unity display components to one ImagePlacer<TContainer, TImage> contract, so
 * callers can get and set an image and a tint without knowing the component type. Each placer
 * reads or writes the component's own property: a sprite, a texture or a material's main texture.
 * Setters do nothing on a null container. Getters return null or ImageManager.Transparent instead
 * of throwing. GraphicPlacer keeps either a texture or a sprite behind one Object-typed image and
 * picks the slot by runtime type.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Utils.UiGraphics;

namespace Unity.ImageLoader
{
    internal class ImagePlacer : ImagePlacer<Image, Sprite>
    {
        public override void SetImage(Image container, Sprite image)
        {
            if (container != null)
                container.sprite = image;
        }

        public override Sprite GetImage(Image container)
        {
            return container != null ? container.sprite : null;
        }

        public override void SetColor(Image container, Color color)
        {
            if (container != null)
                container.color = color;
        }

        public override Color GetColor(Image container)
        {
            // A null container reports ImageManager.Transparent, so callers always get a color
            // value rather than an exception.
            return container != null ? container.color : ImageManager.Transparent;
        }
    }

    internal class RawImagePlacer : ImagePlacer<RawImage, Texture2D>
    {
        public override void SetImage(RawImage container, Texture2D image)
        {
            if (container != null)
                container.texture = image;
        }

        public override Texture2D GetImage(RawImage container)
        {
            // RawImage.texture is typed Texture, so the as-cast yields null when the shown texture
            // is not a Texture2D, such as a RenderTexture.
            return container != null ? container.texture as Texture2D : null;
        }

        public override void SetColor(RawImage container, Color color)
        {
            if (container != null)
                container.color = color;
        }

        public override Color GetColor(RawImage container)
        {
            return container != null ? container.color : ImageManager.Transparent;
        }
    }

    internal class RendererPlacer : ImagePlacer<Renderer, Texture>
    {
        public override void SetImage(Renderer container, Texture image)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // texture change does not reach other renderers sharing the same material asset.
            if (container != null && container.material != null)
                container.material.mainTexture = image;
        }

        public override Texture GetImage(Renderer container)
        {
            if (container == null || container.material == null)
                return null;

            return container.material.mainTexture;
        }

        public override void SetColor(Renderer container, Color color)
        {
            // Not every shader declares _Color, and HasProperty guards the write, so materials
            // without that tint property are left untouched.
            if (container != null && container.material != null && container.material.HasProperty("_Color"))
                container.material.color = color;
        }

        public override Color GetColor(Renderer container)
        {
            // A material without _Color reports ImageManager.Transparent, the same value as a
            // missing renderer or material.
            return container != null && container.material != null && container.material.HasProperty("_Color") ? container.material.color : ImageManager.Transparent;
        }
    }

    internal class SpriteRendererPlacer : ImagePlacer<SpriteRenderer, Sprite>
    {
        public override void SetImage(SpriteRenderer container, Sprite image)
        {
            if (container != null)
                container.sprite = image;
        }

        public override Sprite GetImage(SpriteRenderer container)
        {
            return container != null ? container.sprite : null;
        }

        public override void SetColor(SpriteRenderer container, Color color)
        {
            if (container != null)
                container.color = color;
        }

        public override Color GetColor(SpriteRenderer container)
        {
            return container != null ? container.color : ImageManager.Transparent;
        }
    }



    /// <summary>
    /// The image type is Object because the container can show either a Texture or a Sprite.
    /// </summary>
    internal class GraphicPlacer : ImagePlacer<GraphicWithTextureAndSprite, Object>
    {
        public override void SetImage(GraphicWithTextureAndSprite container, Object image)
        {
            if (container == null) return;

            // Null clears both slots; because GetImage checks the texture first, clearing only one
            // slot could leave the other one still being reported.
            if (image == null)
            {
                container.texture = null;
                container.sprite = null;
                return;
            }
            // Texture is tested first, and anything else goes to the sprite slot; an object that
            // is neither a Texture nor a Sprite becomes null through the as-cast.
            if (image is Texture) container.texture = (Texture) image;
            else container.sprite = image as Sprite;
        }

        public override Object GetImage(GraphicWithTextureAndSprite container)
        {
            if (container == null) return null;

            // When both slots are set, the texture wins.
            if (container.texture != null) return container.texture;
            return container.sprite;
        }

        public override void SetColor(GraphicWithTextureAndSprite container, Color color)
        {
            if (container != null)
                container.color = color;
        }

        public override Color GetColor(GraphicWithTextureAndSprite container)
        {
            return container != null ? container.color : ImageManager.Transparent;
        }
    }
}
