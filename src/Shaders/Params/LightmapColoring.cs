/*
 * Supplies the lightmap black and white colour property names to the inherited black/white point
 * setter through GetPropertyName.
 */
using UnityEngine;

namespace Shaders.Params
{
	[AddComponentMenu("Shader Parameters/LightMap Coloring (from grayscale)")]
	public class LightmapColoring : SetShaderBlackWhitePointBase
	{
		protected override void GetPropertyName(out string darkProp,out string brightProp)
		{
			darkProp = "_LM_ColorBlack";
			brightProp = "_LM_ColorWhite";
		}

	}
}
