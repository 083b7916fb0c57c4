/*
 * Publishes the global texture, bounds, height mask, intensity and colours for a projected
 * vertical shadow and turns its shader keyword on, from Awake and OnEnable in edit and play mode.
 * SetParameters runs all five setters and only the last one re-enables the keyword; each setter
 * can also be called alone with reEnableKW. The static Current tracks the enabled instance:
 * OnEnable always takes it, Awake only fills an empty slot, and disable or destroy clears it only
 * if it still points here. Disable and destroy always turn the keyword off.
 */
using UnityEngine;

namespace Shaders.Params
{
	[ExecuteInEditMode]
	[AddComponentMenu("Shader Parameters/Projected Shadow")]
	public class ProjectedShadow : MonoBehaviour
	{
		public static ProjectedShadow Current;

		[Space(10)]
		public Texture ProjectedTexture;

		[Header("Vertical mask")]
		public float VisibleHeight;

		[Space(10)]
		[Button("SetParameters", "Set All Global Parameters", -1f)]
		public bool SetAllBtn;

		[Button("DisableKeyword", "Disable Shadow")]
		public bool UnsetAllBtn;

		public bool SetBoundaries = true;
		[Tooltip("Projection Boundaries: min X/Z, max X/Z")]
		public Vector4 ProjectionBoundaries = new Vector4(-10, -10, 10, 10);

		public float NoShadowHeight = -1;

		[Space(10)]
		[Range(0,1)]
		public float ShadowsIntensity = 1;

		[Space(10)]
		[Header("LightMap Colorisation")]

		public Color BlackColor = Color.black;
		public Color WhiteColor = Color.white;

		public static void EnableKeyword()
		{
			Shader.EnableKeyword( "WELVALIO_SHDMODE_SHADOWPROJ_VERT" );
		}

		public static void DisableKeyword()
		{
			Shader.DisableKeyword( "WELVALIO_SHDMODE_SHADOWPROJ_VERT" );
		}

		/// <summary>
		/// With no texture assigned, a 256x256 RenderTexture without a depth buffer is created and,
		/// if this object has a Camera, set as that camera's target texture.
		/// </summary>
		public void SetTexture( bool reEnableKW = false )
		{
			if( ProjectedTexture == null )
			{
				var tmp = new RenderTexture(256, 256, 0 );
				tmp.Create();

				var camera = GetComponent<Camera>();
				if (camera != null )
				{
					camera.targetTexture = tmp;
				}

				ProjectedTexture = tmp;
			}
			Shader.SetGlobalTexture( "_gShadowProjTex", ProjectedTexture );

			if( reEnableKW )
			{
				EnableKeyword();
			}
		}

		public void SetProjectionBoundaries( bool reEnableKW = false )
		{
			// With SetBoundaries off, the global bounds keep their earlier value and the keyword
			// is not re-enabled even when requested.
			if( !SetBoundaries )
			{
				return;
			}

			Shader.SetGlobalVector( "_gShadowProjBoundaries", ProjectionBoundaries );

			if( reEnableKW )
			{
				EnableKeyword();
			}
		}

		public void SetVerticalMask( bool reEnableKW = false )
		{
			Shader.SetGlobalFloat( "_gShadowProjVisHeight", VisibleHeight );
			Shader.SetGlobalFloat( "_gShadowProjUnvisHeight", NoShadowHeight);

			if ( reEnableKW )
			{
				EnableKeyword();
			}
		}

		public void SetIntensity( bool reEnableKW = false )
		{
			Shader.SetGlobalFloat( "_gShadowProjIntensity", ShadowsIntensity );

			if ( reEnableKW )
			{
				EnableKeyword();
			}
		}

		public void SetColors( bool reEnableKW = false )
		{
			Shader.SetGlobalColor( "_gShadowProj_defaultColorBlack", BlackColor );
			Shader.SetGlobalColor("_gShadowProj_defaultColorWhite", WhiteColor);

			if( reEnableKW )
			{
				EnableKeyword();
			}
		}


		public void SetParameters()
		{
			SetTexture();
			SetProjectionBoundaries();
			SetVerticalMask();
			SetIntensity();
			SetColors( true );
		}


		private void Awake()
		{
			SetParameters();
			if( Current == null )
			{
				Current = this;
			}
		}

		void OnEnable()
		{
			SetParameters();
			Current = this;
		}

		void OnDisable()
		{
			DisableKeyword();
			if( Current == this )
			{
				Current = null;
			}
		}

		void OnDestroy()
		{
			DisableKeyword();
			if( Current == this )
			{
				Current = null;
			}
		}
	}
}
