/*
 * Supplies grass and noise textures, scales, tints and intensities as global shader parameters in
 * the awake list. It enables the WELVALIO_SHDMODE_GRASS_NOISE keyword and has no per-update
 * parameters. Each entry is a getter, so the fields are read when the getter runs, not when the
 * list is built.
 */
using UnityEngine;
using WELVALIO.Extensions;

namespace Shaders.Params {

    [AddComponentMenu("Shader Parameters/Farm Grass")]
    public class FarmGrassNoise : GlobalParamSetterBase {

        public Texture  GrassTexture;
        public float    GrassScale          = 1;
        public Color    GrassBlackPoint     = Color.black;
        public Color    GrassWhitePoint     = Color.white;
        public float    GrassIntensity      = 1;

        [Space(20)]
        public Texture  NoiseTexture;
        public float    NoiseScale          = 1;
        public Color    NoiseBlackTint      = Color.black;
        public float    NoiseIntensity      = 1;

        /// <summary>
        /// Scales every channel by GrassIntensity, alpha included, then forces alpha back to 1. For
        /// example, grey (0.5, 0.5, 0.5, 1) with intensity 2 becomes (1, 1, 1, 1). The result is
        /// cast back to Color where it is registered.
        /// </summary>
        Vector4 GetGrassTint (Color c) {
            var col = c.ToVector4() * GrassIntensity;
            col.w = 1;
            return col;
        }

        protected override void LoadParams (
                            out GlobalParam[] paramsAwake,
                            out GlobalParam[] paramsUpdate,
                            out string[] keywords)
        {
            paramsUpdate = new GlobalParam[0];
            keywords = new[] { "WELVALIO_SHDMODE_GRASS_NOISE" };
            paramsAwake = new[]{
                GlobalParam.New("_gGrassTex", () => GrassTexture),
                GlobalParam.New("_gGrassNoiseTex", () => NoiseTexture),

                GlobalParam.New("_gGrassTexScale", () => GrassScale),

                GlobalParam.New("_gGrassBlackPoint", () => (Color)GetGrassTint(GrassBlackPoint)),
                GlobalParam.New("_gGrassWhitePoint", () => (Color)GetGrassTint(GrassWhitePoint)),

                GlobalParam.New("_gGrassNoiseScale", () => NoiseScale),
                GlobalParam.New("_gGrassNoiseBlackTint", () => NoiseBlackTint),
                GlobalParam.New("_gGrassNoiseIntensity", () => NoiseIntensity),
            };
        }

    }

}
