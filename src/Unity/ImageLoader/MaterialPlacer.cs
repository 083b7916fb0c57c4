/*
 * Puts textures into a named material texture slot instead of a component's own image property;
 * subclasses only supply how to reach the material of their container. Tinting is not supported:
 * SetColor does nothing and GetColor reports ImageManager.Transparent.
 */
using UnityEngine;

namespace Unity.ImageLoader
{
    internal abstract class MaterialPlacer<TContainer> : ImagePlacer<TContainer,Texture> where TContainer: Component
    {
        /// <summary>
        /// The shader property name passed to Material.SetTexture and GetTexture.
        /// </summary>
        protected readonly string TextureName;
        protected abstract Material GetMaterial(TContainer container);

        protected MaterialPlacer(string textureName)
        {
            TextureName = textureName;
        }

        public override void SetImage(TContainer container, Texture image)
        {
            var m = GetMaterial(container);
            // With no container or no material there is nothing to write into, so the call is a
            // no-op.
            if (m != null) m.SetTexture(TextureName, image);
        }

        public override Texture GetImage(TContainer container)
        {
            var m = GetMaterial(container);
            return m != null ? m.GetTexture(TextureName) : null;
        }

        public override void SetColor(TContainer container, Color color)
        {
        }

        public override Color GetColor(TContainer container)
        {
            return ImageManager.Transparent;
        }
    }

    internal class ImageMaterialPlacer : MaterialPlacer<UnityEngine.UI.Image>
    {
        public ImageMaterialPlacer(string textureName)
            : base(textureName)
        {
        }
        protected override Material GetMaterial(UnityEngine.UI.Image container)
        {
            return container != null ? container.material : null;
        }
    }

    internal class MeshRendererMaterialPlacer : MaterialPlacer<MeshRenderer>
    {
        public MeshRendererMaterialPlacer(string textureName)
            : base(textureName)
        {
        }
        protected override Material GetMaterial(MeshRenderer container)
        {
            // MeshRenderer.material returns an instance owned by this renderer, so the texture set
            // here is not shared with other renderers.
            return container != null ? container.material : null;
        }
    }


}
