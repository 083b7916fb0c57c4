/*
 * Feeds grass wind settings to shaders. The noise texture, intensity and colour go in the awake
 * list, while _gGrassWindNoise_ST is taken from NoiseScroll.Scroll() in the update list, so only
 * the scroll is re-read over time. No keywords are enabled.
 */
using UnityEngine;

namespace Shaders.Params {

    [AddComponentMenu("Shader Parameters/Farm Grass Wind")]
    public class FarmGrassWind : GlobalParamSetterBase {

        public Texture  NoiseTexture;
        public Color    WindColor           = new Color(1, 1, 1, 1);
        public Scroller NoiseScroll         = new Scroller {
            SpeedScale = .1f,
        };

        [Range(0, 1)]
        public float    WindIntensity      = 1;

        protected override void LoadParams (
                            out GlobalParam[] paramsAwake,
                            out GlobalParam[] paramsUpdate,
                            out string[] keywords)
        {
            keywords = new string[0];

            paramsAwake = new[]{
                GlobalParam.New("_gGrassWindNoise", () => NoiseTexture),
                GlobalParam.New("_gGrassWind_intensity", () => WindIntensity),
                GlobalParam.New("_gGrassWind_color", () => WindColor),
            };
            paramsUpdate = new[]{
                GlobalParam.NewVector4("_gGrassWindNoise_ST", () => NoiseScroll.Scroll()),
            };
        }

    }
}
