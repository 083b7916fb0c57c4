/*
 * Publishes a background colour as the global parameter _gColorBG through the awake list. The
 * colour comes from the main camera, or from DefaultColor when there is none. There are no update
 * parameters and no keywords.
 */
using UnityEngine;

namespace Shaders.Params {
    [AddComponentMenu("Shader Parameters/BG color from Camera")]
    public class BackgroundColorFromCamera : GlobalParamSetterBase {

        [Tooltip("Used when no <Main Camera> is in the scene")]
        public Color    DefaultColor = new Color(0, 0, 0, 0);

        public Color GetCameraColor () {
            var cam = Camera.main;
            var col = !cam ? DefaultColor : cam.backgroundColor;
            return col;
        }

        protected override void LoadParams (
                            out GlobalParam[] paramsAwake,
                            out GlobalParam[] paramsUpdate,
                            out string[] keywords)
        {
            // The method group is stored rather than a colour, so Camera.main is looked up each
            // time the getter runs.
            paramsAwake = new GlobalParam[]{
                GlobalParam.New("_gColorBG", GetCameraColor),
            };
            paramsUpdate = new GlobalParam[0];
            keywords = new string[0];
        }

    }
}
