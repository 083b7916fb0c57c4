using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Unity.Bundles
{
	/// <summary>
	/// Loads asset bundles by short name from the bundles folder, each in its variation ("sd", "hd"),
	/// and keeps them until unloaded. An unload that is not immediate waits for
	/// UnloadAllUnusedBundleNow and is dropped when the bundle is asked for again.
	/// </summary>
	public static class BundleUtils
	{
		private static readonly Dictionary<string, AssetBundle> Loaded = new Dictionary<string, AssetBundle>();
		private static readonly Dictionary<string, string> Variations = new Dictionary<string, string>();
		private static readonly HashSet<string> PendingUnloads = new HashSet<string>();

		public static string VariationDef = "sd";

		public static string BundlesPath = Path.Combine(Application.streamingAssetsPath, "Bundles");

		/// <summary>Bundles that are not shipped are downloaded; none are here, so nothing downloads.</summary>
		public static bool HasDownloading { get { return false; } }

		public static float DownloadProgress { get { return HasDownloading ? 0f : 1f; } }

		public static DateTime LastDateBundleLoaded { get; private set; } = DateTime.MinValue;

		public static void SetBundleVariation(string bundleName, string variation)
		{
			Variations[bundleName] = variation;
		}

		/// <summary>"Bundles/config.hd" gives "config".</summary>
		public static string ShortBundleName(string bundleName)
		{
			var name = Path.GetFileName(bundleName);
			var dot = name.IndexOf('.');
			return dot < 0 ? name : name.Substring(0, dot);
		}

		public static void LoadBundle(string bundleName, Action<AssetBundle> callback)
		{
			PendingUnloads.Remove(bundleName);
			AssetBundle bundle;
			if (!Loaded.TryGetValue(bundleName, out bundle) || bundle == null)
			{
				string variation;
				if (!Variations.TryGetValue(bundleName, out variation))
					variation = VariationDef;
				bundle = AssetBundle.LoadFromFile(Path.Combine(BundlesPath, bundleName + "." + variation))
					?? AssetBundle.LoadFromFile(Path.Combine(BundlesPath, bundleName));
				if (bundle != null)
				{
					Loaded[bundleName] = bundle;
					LastDateBundleLoaded = DateTime.UtcNow;
				}
				else
					Debug.LogWarning("Bundle not found: " + bundleName);
			}
			if (callback != null)
				callback(bundle);
		}

		public static void LoadBundleWithAllPrefabs(string bundleName, Action<AssetBundle, UnityEngine.Object[]> callback)
		{
			LoadBundle(bundleName, bundle =>
			{
				if (callback != null)
					callback(bundle, bundle != null ? bundle.LoadAllAssets() : null);
			});
		}

		public static void UnloadBundle(string bundleName, bool now)
		{
			if (!now)
			{
				if (Loaded.ContainsKey(bundleName))
					PendingUnloads.Add(bundleName);
				return;
			}
			PendingUnloads.Remove(bundleName);
			AssetBundle bundle;
			if (Loaded.TryGetValue(bundleName, out bundle))
			{
				Loaded.Remove(bundleName);
				if (bundle != null)
					bundle.Unload(true);
			}
		}

		public static void StopUnloadBundle(string bundleName)
		{
			PendingUnloads.Remove(bundleName);
		}

		public static void UnloadAllUnusedBundleNow()
		{
			foreach (var name in new List<string>(PendingUnloads))
				UnloadBundle(name, true);
		}

		/// <summary>
		/// Downloads every external bundle into the cache; all bundles ship with the game here, so the
		/// callback runs at once.
		/// </summary>
		public static void CacheAllExternalBundles(Action callback)
		{
			if (callback != null)
				callback();
		}
	}
}
