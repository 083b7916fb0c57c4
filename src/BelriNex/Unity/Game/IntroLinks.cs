/*
 * Wraps an assigned bundle list: Init forwards the config to it, AllBundlesLoaded polls for the
 * "intro" bundle, LoadMainPrefab requests the IntroMovie prefab through a callback, and Clear
 * releases the list.
 */
using BelriNex.Unity.Game.Islands;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
public class IntroLinks : MonoBehaviour
{
	public ConfigWithBundleList BundleObjectsList;
	private const string MainPrefabName = "IntroMovie";

	public bool AllBundlesLoaded
	{
		get
		{
			return BundleObjectsList != null && BundleObjectsList.Done &&
			       BundleObjectsList.IsBundleLoaded("intro");
		}
	}

	public void Init(ConfigWithBundleLinks configWithoutBundles)
	{
		if (BundleObjectsList != null)
		{
			BundleObjectsList.Init(configWithoutBundles);
		}
	}

	/// <summary>
	/// Needs BundleObjectsList assigned, because only Init checks it for null.
	/// </summary>
	public void LoadMainPrefab(ConfigWithBundleList.PrefabLoadedFromBundle handler)
	{
		BundleObjectsList.LoadPrefab(MainPrefabName, handler);
	}

	public void Clear()
	{
		BundleObjectsList.Clear();
	}
}
}
