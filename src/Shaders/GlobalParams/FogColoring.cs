/*
 * Sets RenderSettings.fogColor to FogColor when enabled. As an IGlobalLightLerp, it blends the
 * scene fog between this component's colour and another one's.
 */
using UnityEngine;
using WELVALIO.Scripts.Params;

namespace Shaders.GlobalParams {

    [ExecuteInEditMode]
    public class FogColoring : MonoBehaviour, IGlobalLightLerp {

        public string LightKey;

        public Color FogColor = Color.white;

        bool _disableUpdate;

        void OnEnable () {
            SetFogColor();
        }

        void SetFogColor () {
            SetFogColor(FogColor);
        }

        void SetFogColor (Color fogColor) {
            RenderSettings.fogColor = fogColor;
        }

        public string GetLightKey () {
            return LightKey;
        }

        public void Lerp(IGlobalLightLerp to, float t) {
            _disableUpdate = true;
            // A t of 0 gives this FogColor and a t of 1 gives the other's; the cast requires the
            // other component to be a FogColoring.
            SetFogColor(Color.Lerp(FogColor, ((FogColoring)to).FogColor, t));
        }

    }

}
