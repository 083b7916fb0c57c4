/*
 * Gives SetShaderBlackWhitePointBase the names of the global properties for the island rocks' dark
 * and bright points.
 */
using UnityEngine;

namespace Shaders.Params {

    [AddComponentMenu("Shader Parameters/Rocks Coloring")]
    public class FarmRocksColoring : SetShaderBlackWhitePointBase {

        protected override void GetPropertyName (out string darkProp, out string brightProp) {
            darkProp = "_gIslandRocks_BlackPoint";
            brightProp = "_gIslandRocks_WhitePoint";
        }

    }

}
