/*
 * Gives SetShaderColorBase the trees tint colour property and its shader keyword; unlike the
 * global tint, it does not override UnsetOnDisable.
 */
using UnityEngine;

namespace Shaders.Params {
    [AddComponentMenu("Shader Parameters/Trees Tint")]
    public class FarmTreesTint : SetShaderColorBase {

        protected override string GetPropertyName () {
            return "_gTrees_TintColor";
        }

        protected override string[] GetKeywordNames () {
            return new[]{ "WELVALIO_SHDMODE_TREES_TINT" };
        }

    }
}
