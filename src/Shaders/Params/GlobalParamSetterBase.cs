/*
 * Abstract component that publishes a subclass-defined set of GlobalParams and shader keywords, in
 * edit mode as well as play mode. Init asks LoadParams for two param arrays and a keyword list,
 * replaces nulls with empty arrays and precomputes IDs; each public entry point runs Init first if
 * it has not run yet. OnEnable applies the keywords and the first array's values, Update
 * re-applies the second array every frame, and disable and destroy can undo both.
 */
using WELVALIO.Extensions;
using WELVALIO.Scripts.Params;
using UnityEngine;


namespace Shaders.Params
{
	[ExecuteInEditMode]
	public abstract class GlobalParamSetterBase : MonoBehaviour, IGlobalLightLerp
	{
		public string LightKey;
		private GlobalParam[] _paramsAwake;
		private GlobalParam[] _paramsUpdate;
		private string[] _keywords;
		private bool _inited;
		private bool _disableUpdate;
		protected abstract void LoadParams(out GlobalParam[] paramsAwake, out GlobalParam[] paramsUpdate, out string[] keywords);

		/// <summary>
		/// By default nothing is undone on disable, while destroy runs UnsetAll; subclasses
		/// override these to choose otherwise.
		/// </summary>
		protected virtual bool UnsetOnDisable() { return false; }
		protected virtual bool UnsetOnDestroy() { return true; }

		public void SetKeywords()
		{
			if( ! _inited )
			{
				Init();
			}
			for (int i = 0; i < _keywords.Length; i++)
			{
				Shader.EnableKeyword(_keywords[i]);
			}
		}

		public void SetValues()
		{
			if (!_inited)
			{
				Init();
			}
			int iCount = _paramsAwake.Length;
			if (iCount > 0)
			{
				_paramsAwake.SetAuto(iCount);
			}
		}

		public void UpdateValues()
		{
			if (!_inited)
			{
				Init();
			}
			int iCount = _paramsUpdate.Length;
			if (iCount > 0)
			{
				_paramsUpdate.SetAuto(iCount);
			}
		}

		public void SetAll()
		{
			SetKeywords();
			SetValues();
		}

		public void UnsetKeywords()
		{
			if (!_inited)
			{
				Init();
			}
			for (int i = 0; i < _keywords.Length; i++)
			{
				Shader.DisableKeyword(_keywords[i]);
			}
		}

		public void UnsetValues()
		{
			if (!_inited)
			{
				Init();
			}
			_paramsAwake.UnsetAuto();
			_paramsUpdate.UnsetAuto();
		}

		public void UnsetAll()
		{
			UnsetKeywords();
			UnsetValues();
		}

		/// <summary>
		/// to must be a GlobalParamSetterBase or the cast throws InvalidCastException. Its first
		/// array must be at least as long as this one and hold a param with the same getter mode at
		/// each index. Only the first arrays are blended.
		/// </summary>
		public void Lerp(IGlobalLightLerp to, float t)
		{
			_disableUpdate = true;
			GlobalParamSetterBase b = (GlobalParamSetterBase)to;
			if (!_inited)
			{
				Init();
			}
			if (!b._inited)
			{
				b.Init();
			}


			for (int i = 0; i < _paramsAwake.Length; ++i)
			{
				var src = _paramsAwake[i];
				var dst = b._paramsAwake[i];

				src.Lerp(dst, t);
			}
		}


		public void OnEnable()
		{
			Init();
			SetAll();
		}

		public void Update()
		{
			UpdateValues();
		}

		public void OnDisable()
		{
			if( UnsetOnDisable() )
			{
				UnsetAll();
			}
		}

		public void OnDestroy()
		{
			if( UnsetOnDestroy() )
			{
				UnsetAll();
			}
		}

		/// <summary>
		/// OnEnable calls this unconditionally, so LoadParams runs again and IDs are recomputed on
		/// every enable.
		/// </summary>
		private void Init()
		{
			_inited = true;
			LoadParams( out _paramsAwake, out _paramsUpdate, out _keywords );
			if( _paramsAwake == null )
			{
				_paramsAwake = new GlobalParam[0];
			}
			if( _paramsUpdate == null )
			{
				_paramsUpdate = new GlobalParam[0];
			}
			if( _keywords == null)
			{
				_keywords = new string[0];
			}
			_paramsAwake.CalcIDs();
			_paramsUpdate.CalcIDs();
		}
	
		public string GetLightKey()
		{
			return LightKey;
		}
	}
}
