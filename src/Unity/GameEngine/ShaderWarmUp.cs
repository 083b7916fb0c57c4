/*
 * Gathers shader/keyword combinations from materials on object hierarchies into one shared variant
 * collection, then warms them all up in one call. CollectMaterialsFromObject and AddMaterial may
 * run any number of times before WarmUp, which empties the collection afterwards. AllMaterials is
 * never cleared, so a material seen once is not queued again after a later WarmUp.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    /// <summary>
    /// This class collect all materials that used by all interface/scene objects with renderers to avoid shader compile lag. (hack for Unity3d)
    /// </summary>
    public static class ShaderWarmUp
    {
        /// <summary>
        /// Reused buffer for the child renderer search; it is cleared at the start of each
        /// collection.
        /// </summary>
        private static readonly List<Renderer> AllRenderer
            = new List<Renderer>(64);

        private static readonly HashSet<Material> AllMaterials
            = new HashSet<Material>();

        private static ShaderVariantCollection _variants;

        private static ShaderVariantCollection Variants
        {
            get
            {
                if (_variants == null)
                {
                    _variants = new ShaderVariantCollection();
                }
                return _variants;
            }
        }

        public static void CollectMaterialsFromObject(GameObject obj)
        {
            AllRenderer.Clear();
            // Passing true includes renderers on inactive children.
            obj.GetComponentsInChildren(true, AllRenderer);
            for (var i = 0; i < AllRenderer.Count; i++)
            {
                var render = AllRenderer[i];
                if (render == null)
                    continue;
                var materials = render.sharedMaterials;
                foreach (var material in materials)
                {
                    AddMaterial(material);
                }
            }
        }

        public static void AddMaterial(Material material)
        {
            // Skips nulls; HashSet.Add returning false marks a material already queued.
            if (material == null || !AllMaterials.Add(material))
                return;
            // Only the Normal pass type is registered, with the material's current keywords.
            var variant = new ShaderVariantCollection.ShaderVariant(material.shader, UnityEngine.Rendering.PassType.Normal, material.shaderKeywords);
            Variants.Add(variant);
        }

        public static void WarmUp()
        {
            Variants.WarmUp();
            Variants.Clear();
        }
    }
}
