/*
 * Component whose CalcMerge blends SourceColor toward MixedColor by MixedColor's alpha and then
 * restores SourceColor's alpha; the defaults give (0.75, 0.75, 0.75, 1).
 */
using UnityEngine;

namespace Shaders.Params
{
	[ExecuteInEditMode]
	[AddComponentMenu("Shader Parameters/Mix Colors (by Alpha)")]
	public class MixColors_byAlpha : MonoBehaviour
	{
		public Color SourceColor = new Color( 1, 1, 1, 1 );
		public Color MixedColor = new Color( 0.5f, 0.5f, 0.5f, 0.5f );

		[Space( 20 )]
		public Color ResultingColor = new Color(0, 0, 0, 0);

		public void CalcMerge()
		{
			ResultingColor = Color.Lerp( SourceColor, MixedColor, MixedColor.a );
			ResultingColor.a = SourceColor.a;
		}
	}
}
