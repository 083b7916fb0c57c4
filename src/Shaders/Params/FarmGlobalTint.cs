/*
 * Gives SetShaderColorBase the global tint colour property and its shader keyword, and asks for
 * them to be unset when the component is disabled.
 */
using UnityEngine;

namespace Shaders.Params {
    [AddComponentMenu("Shader Parameters/Global Tint")]
    public class FarmGlobalTint : SetShaderColorBase {

        protected override string GetPropertyName () {
            return "_gOverallFarm_TintColor";
        }

        protected override string[] GetKeywordNames () {
            return new[]{ "WELVALIO_SHDMODE_FARM_GLOBAL_TINT" };
        }

        protected override bool UnsetOnDisable () {
            return true;
        }

    }
}
