/*
 * Supplies the black and white point property names for grass obstacles to the inherited
 * black/white point setter through GetPropertyName.
 */
using UnityEngine;

namespace Shaders.Params
{
	[AddComponentMenu("Shader Parameters/Grass Obstacles Coloring")]
	public class GrassObstaclesColoring : SetShaderBlackWhitePointBase
	{
		protected override void GetPropertyName(out string darkProp, out string brightProp)
		{
			darkProp = "_gGrassBlackPoint_Obstacles";
			brightProp = "_gGrassWhitePoint_Obstacles";
		}
	}
}
