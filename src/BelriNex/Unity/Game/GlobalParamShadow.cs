/*
 * Pushes a brightness-style shadow intensity onto the shared ProjectedShadow.Current instance when
 * enabled and when a light blend runs. Lerp blends this component's intensity toward another's and
 * applies the result. It does not change either component's own field.
 */
using Shaders.Params;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class GlobalParamShadow : MonoBehaviour, WELVALIO.Scripts.Params.IGlobalLightLerp
    {
        public string LightKey;
        [Range(0,1)] public float ShadowsIntensity = 1f;

        public void OnEnable()
        {
            SetShadowsIntensity(ShadowsIntensity);
        }

        private void SetShadowsIntensity(float shadowsIntensity)
        {
            var instance = ProjectedShadow.Current;
            if (instance != null)
            {
                // Changes of 0.01 or less are ignored, so SetIntensity is not reapplied for tiny
                // steps. Example: current 0.5 and target 0.505 leave the shadow at 0.5.
                if (Mathf.Abs(instance.ShadowsIntensity - shadowsIntensity) > 0.01f)
                {
                    instance.ShadowsIntensity = shadowsIntensity;
                    instance.SetIntensity();
                }
            }
            else
            {
                Debug.LogWarning("Undefined ProjectedShadow.Current");
            }
        }

        public string GetLightKey()
        {
            return LightKey;
        }

        public void Lerp(WELVALIO.Scripts.Params.IGlobalLightLerp to, float t)
        {
            // `to` must be a GlobalParamShadow, or the cast throws. Mathf.Lerp clamps t to 0..1.
            var shadow = (GlobalParamShadow) to;

            var a = ShadowsIntensity;
            var b = shadow.ShadowsIntensity;

            SetShadowsIntensity(Mathf.Lerp(a, b, t));
        }
    }
}
