/*
 * Supplies the grass decal's black and white remap property names to the inherited black/white
 * point setter through GetPropertyName.
 */
using UnityEngine;

namespace Shaders.Params
{
	[AddComponentMenu("Shader Parameters/Grass Decal Coloring")]
	public class GrassDecalColoring : SetShaderBlackWhitePointBase
	{
		protected override void GetPropertyName(out string darkProp, out string brightProp)
		{
			darkProp = "_GrassDecal_RemapBlackTo";
			brightProp = "_GrassDecal_RemapWhiteTo";
		}
	}
}
