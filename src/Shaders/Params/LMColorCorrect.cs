/*
 * Lightmap colour correction component: on Start and OnEnable, in edit and play mode, it enables a
 * shader keyword and publishes a lift colour and three per-channel exponents. It disables the
 * keyword again on disable or destroy.
 */
using UnityEngine;

namespace Shaders.Params
{
	[ExecuteInEditMode]
	[AddComponentMenu("Shader Parameters/LM Color-Correct")]
	public class LMColorCorrect : MonoBehaviour
	{
		[Tooltip("Тень станет этого цвета (вместо абсолютно чёрного)")]
		public Color blackColor = new Color( 0, 0, 0, 1 );

		public float gamma = 1.0f;
		public float gammaR = 1.0f;
		public float gammaG = 1.0f;
		public float gammaB = 1.0f;

		/// <summary>
		/// Negative gammas are clamped to zero in place, so the serialized values change as well.
		/// </summary>
		public void ValidateValues()
		{
			if (gamma < 0.0f)
			{
				gamma = 0.0f;
			}
			if (gammaR < 0.0f)
			{
				gammaR = 0.0f;
			}
			if (gammaG < 0.0f)
			{
				gammaG = 0.0f;
			}
			if (gammaB < 0.0f)
			{
				gammaB = 0.0f;
			}
		}

		public void SetValues()
		{
			ValidateValues();

			Shader.EnableKeyword("WELVALIO_SHDMODE_LIGHTMAP_CC");
			Shader.SetGlobalColor("_LM_CC_ColorLift", blackColor);
			// Each exponent is the reciprocal of the overall gamma times the channel gamma: gamma
			// 2 with gammaR 1 gives 0.5, and gamma 1 with gammaR 0.5 gives 2.
			Shader.SetGlobalFloat("_LM_CC_ColorPowX", 1.0f/(gamma * gammaR));
			Shader.SetGlobalFloat("_LM_CC_ColorPowY", 1.0f / (gamma * gammaG));
			Shader.SetGlobalFloat("_LM_CC_ColorPowZ", 1.0f / (gamma * gammaB));
		}

		public static void UnsetValues()
		{
			Shader.DisableKeyword("WELVALIO_SHDMODE_LIGHTMAP_CC");
		}

		void Start()
		{
			SetValues();
		}

		void OnEnable()
		{
			SetValues();
		}

		void Update()
		{
		}

		void OnDisable()
		{
			UnsetValues();
		}

		void OnDestroy()
		{
			UnsetValues();
		}
	}
}
