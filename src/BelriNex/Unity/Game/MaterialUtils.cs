/*
 * Swaps materials and lightmap textures on mesh renderers. ChangeMaterialAllChilds walks a
 * transform hierarchy depth-first and runs ChangeMaterial on every node it reaches. ChangeMaterial
 * matches the renderer's current material names by prefix against each replacement pair, and swaps
 * From to To, or To back to From when returnOriginal is set. ChangeLightmap gives every listed
 * renderer one shared property block.
 */
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static class MaterialUtils
    {
        public static void ChangeLightmap(MeshRenderer[] applyTo, Texture lightmap)
        {
            // One block serves all renderers; SetPropertyBlock replaces any block a renderer
            // already had, so other per-renderer block values on these renderers are dropped.
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            mpb.SetTexture("_LightMapTex", lightmap);
            foreach (MeshRenderer mesh in applyTo)
            {
                mesh.SetPropertyBlock(mpb);
            }
        }

        public static void ChangeMaterialAllChilds(GameObject obj, ReplaceMaterial[] newMaterials, bool returnOriginal = false, bool includeInactive = false)
        {
            if (obj == null || newMaterials == null)
            {
                return;
            }
            // An inactive object ends the recursion at that point, so its children are skipped
            // even if they are active themselves.
            if (!includeInactive && !obj.activeSelf)
            {
                return;
            }
            Transform t = obj.transform;
            ChangeMaterial(t, newMaterials, returnOriginal);
            for (int i = 0; i < t.childCount; i++)
            {
                ChangeMaterialAllChilds(t.GetChild(i).gameObject, newMaterials, returnOriginal, includeInactive);
            }
        }

        public static void ChangeMaterial(Transform t, ReplaceMaterial[] newMaterials, bool returnOriginal = false)
        {
            MeshRenderer mr = t.GetComponent<MeshRenderer>();
            if (mr == null)
            {
                return;
            }
            Material[] mts = null;
            Material[] curMts = mr.sharedMaterials;
            foreach (ReplaceMaterial material in newMaterials)
            {
                // Matching is by name prefix, so a renderer material named "Rock (Instance)" still
                // matches a replacement whose source is named "Rock".
                var find = (!returnOriginal ? material.FromMaterial : material.ToMaterial).name;
                for (int i = 0; i < curMts.Length; i++)
                {
                    if (curMts[i].name.StartsWith(find))
                    {
                        if (mts == null)
                        {
                            // Reading materials creates per-renderer instances, so it is done only
                            // on the first match; renderers with no match keep their shared
                            // materials untouched.
                            mts = mr.materials;
                        }
                        // Each pair is checked against every slot, so if two pairs match the same
                        // slot, the later pair in newMaterials wins.
                        mts[i] = !returnOriginal ? material.ToMaterial : material.FromMaterial;
                    }
                }
            }
            if (mts != null)
            {
				mr.materials = mts;
			}
		}
	}
}
