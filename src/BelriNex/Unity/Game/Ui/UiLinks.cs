/*
 * Gives UI code prefabs and assets from bundles through BundleObjectsList. Init hands the
 * bundle-free config to the list and registers CoreUiLayerPrefabs as direct links once; GetPrefab
 * does that registration itself if Init was skipped. The panel properties go through GetPrefab,
 * which asks the list for a prefab and reads back what the callback stored, so a prefab comes back
 * only if the callback ran before LoadPrefab returned; otherwise the result is null and an error
 * is logged. Npcs and Sprites keep their asset once it arrives, so a null result is tried again on
 * the next access.
 */
namespace BelriNex.Unity.Game.Ui
{
	using JetBrains.Annotations;
	using global::Unity.Bundles;
	using global::Unity.Utils;
	using UnityEngine;
	using Object = UnityEngine.Object;
	using System.Collections.Generic;

	/// <summary>
	/// Для UI ссылки на бандлы. Иногда нужно давать ссылку на все ресурсы и некоторые ссылки не подгружаются в другие бандлы через ссылки (например myclan)
	/// </summary>
	public class UiLinks : MonoBehaviour
	{
		/// <summary>
		/// Must be assigned before any property or GetPrefab is used; only AllBundlesLoaded and
		/// Init check it for null.
		/// </summary>
		public ConfigWithBundleList BundleObjectsList;

		[Header("UI слои без бандлов")]
		public GameObject[] CoreUiLayerPrefabs;

		private GameObject _loadedPrefab;
		/// <summary>
		/// Set on the first InitDirectLinks run, so the core prefabs are added to the list only
		/// once whichever of Init or GetPrefab comes first.
		/// </summary>
		bool _inited;

		public UiNpcs Npcs
		{
			get
			{
				if(_npcs == null)
				{
					BundleObjectsList.LoadPrefab("UiNpcs", OnNpcsLoaded);
				}
				return _npcs;
			}
		}

		public UiSprites Sprites
		{
			get
			{
				if(_sprites == null)
				{
					BundleObjectsList.LoadPrefab("UiSprites", OnSpritesLoaded);
				}
				return _sprites;
			}
		}

		public GameObject UnitPanelWithHeaderPrefab
		{
			get { return GetPrefab("WeaponPanelWithHeader"); }
		}

		public GameObject UnitProductionPanelPrefab
		{
			get { return GetPrefab("WeaponProductionPanel"); }
		}

		public GameObject BuildingIconPanelPrefab
		{
			get { return GetPrefab("BuildingIconPanel"); }
		}

		public GameObject ResourceTipPanel
		{
			get
			{
				return GetPrefab("ResourceTipPanel");
			}
		}

		public GameObject WorkersTipPanel
		{
			get
			{
				return GetPrefab("WorkersTipPanel");
			}
		}

		public GameObject ShieldTipPanel
		{
			get
			{
				return GetPrefab("ShieldTipPanel");
			}
		}

		public GameObject UnitInfoPanelPrefab
		{
			get
			{
				return GetPrefab("UnitInfoPanel");
			}
		}

		public GameObject TipPanel
		{
			get
			{
				return GetPrefab("TipPanel");
			}
		}

		public GameObject RobowaveBigTipPanel
		{
			get
			{
				return GetPrefab("RobowaveBigTipPanel");
			}
		}

		public GameObject RobowaveSmallTipPanel
		{
			get
			{
				return GetPrefab("RobowaveSmallTipPanel");
			}
		}

		public GameObject ChatMutedPanel
		{
			get
			{
				return GetPrefab("ChatMutedPanel");
			}
		}

		public GameObject ChatNoClanPanel
		{
			get
			{
				return GetPrefab("ChatNoClanPanel");
			}
		}

		public GameObject RectLightsShopButton
		{
			get
			{
				return GetPrefab("RectLightsShopButton");
			}
		}

		public GameObject RectLightsShopCategory
		{
			get
			{
				return GetPrefab("RectLightsShopCategory");
			}
		}

		public bool AllBundlesLoaded
		{
			get
			{
				return (BundleObjectsList != null) && BundleObjectsList.Done && BundleObjectsList.IsBundleLoaded("ui");
			}
		}

		public GameObject GetPrefab([NotNull] string prefabName)
		{
			if(!_inited)
			{
				InitDirectLinks();
			}
			// Cleared first so a prefab left from an earlier call is not returned when this load
			// does not call back.
			_loadedPrefab = null;
			BundleObjectsList.LoadPrefab(prefabName, OnLoaded);
			if(_loadedPrefab == null)
			{
				// The two messages tell an unknown name, where everything is loaded and still
				// nothing came back, apart from a request made before the ui bundle is ready.
				if(AllBundlesLoaded)
				{
					Debug.LogError("Undefined UI Layer prefab=\"" + prefabName + "\"");
				}
				else
				{
					Debug.LogError("Get UI Layer prefab=\"" + prefabName + "\" but bundle is not yet loaded");
				}
			}
			return _loadedPrefab;
		}

		/// <summary>
		/// Passes the handler straight to the list; unlike the other overload it neither registers
		/// direct links nor logs, and the result arrives only through the handler.
		/// </summary>
		public void GetPrefab([NotNull] string prefabName, ConfigWithBundleList.PrefabLoadedFromBundle handler)
		{
			BundleObjectsList.LoadPrefab(prefabName, handler);
		}

		public void Init(ConfigWithBundleLinks configWithoutBundles)
		{
			if(BundleObjectsList != null)
			{
				BundleObjectsList.Init(configWithoutBundles);
				InitDirectLinks();
			}
		}

		private void InitDirectLinks()
		{
			if(_inited)
			{
				return;
			}
			_inited = true;
			var link = new List<Object>();

			foreach(var prefab in CoreUiLayerPrefabs)
			{
				link.Add(prefab);
			}
			BundleObjectsList.AddDirectLinks(link);
		}

		void OnLoaded(string prefabname, Object prefab)
		{
			_loadedPrefab = prefab as GameObject;
		}

		void OnSpritesLoaded(string prefabName, Object prefab)
		{
			_sprites = prefab as UiSprites;
		}

		void OnNpcsLoaded(string prefabName, Object prefab)
		{
			_npcs = prefab as UiNpcs;
		}

		UiSprites _sprites;
		UiNpcs _npcs;

	}
}
