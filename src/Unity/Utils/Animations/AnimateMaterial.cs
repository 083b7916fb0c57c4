/*
 * Holds settings for tinting a material and changing an intensity value, both interpolated by a
 * progress fraction.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class AnimateMaterial
    {
        public Renderer Mesh;
        public Material Mat;
        public bool ColorEnabled;
        public Color StartColor;
        public Color EndColor;
        public bool IntensityEnable;
        public float StartIntensity;
        public float EndIntensity;


        /// <summary>
        /// Lerp clamps percent to 0..1, so values outside that range give the start or end values;
        /// without a material, nothing happens.
        /// </summary>
        public void DoAnimate(float percent)
        {
            if (Mat == null)
            {
                return;
            }
            if (ColorEnabled)
            {
                Mat.SetColor(ShaderConstants.MaterialTintId, Color.Lerp(StartColor, EndColor, percent));
            }
            if (IntensityEnable)
            {
                Mat.SetFloat(ShaderConstants.MaterialIntensityId,
                    Mathf.Lerp(StartIntensity, EndIntensity, percent));
            }
        }


        /// <summary>
        /// True when the renderer's shared material is no longer Mat, and false when no renderer is
        /// set.
        /// </summary>
        public bool MaterialsChanged => Mesh != null && Mesh.sharedMaterial != Mat;
    }
}
