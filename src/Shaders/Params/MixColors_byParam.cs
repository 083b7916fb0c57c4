/*
 * Component whose CalcMerge blends SourceColor toward MixedColor by Mix, alpha included; with the
 * defaults ResultingColor becomes (0.75, 0.75, 0.75, 0.75).
 */
using UnityEngine;

namespace Shaders.Params
{
	[ExecuteInEditMode]
	[AddComponentMenu("Shader Parameters/Mix Colors (by Parameter)")]
	public class MixColors_byParam : MonoBehaviour
	{
		public Color SourceColor = new Color( 1, 1, 1, 1 );
		public Color MixedColor = new Color( 0.5f, 0.5f, 0.5f, 0.5f );
		[Range(0,1)]
		public float Mix = 0.5f;

		[Space( 20 )]
		public Color ResultingColor = new Color(0, 0, 0, 0);

		public void CalcMerge()
		{
			ResultingColor = Color.Lerp( SourceColor, MixedColor, Mix );
		}
	}
}
