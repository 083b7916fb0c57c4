using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Unity.Bundles
{
	/// <summary>
	/// Loads asset bundles by short name from the streaming assets folder, with the variant set
	/// for the bundle (or VariationDef) as their extension, and keeps them until unloaded.
	/// </summary>
	public static class BundleUtils
	{
		private static readonly Dictionary<string, AssetBundle> Loaded = new Dictionary<string, AssetBundle>();
		private static readonly Dictionary<string, string> Variations = new Dictionary<string, string>();
		private static readonly HashSet<string> ToUnload = new HashSet<string>();

		public static string VariationDef { get; set; }

		/// <summary>
		/// Bundles are read from local files, so nothing is ever downloading.
		/// </summary>
		public static bool HasDownloading { get { return false; } }
		public static float DownloadProgress { get { return 1f; } }
		public static DateTime LastDateBundleLoaded { get; private set; }

		public static void SetBundleVariation(string bundleName, string variation)
		{
			Variations[bundleName] = variation;
		}

		/// <summary>
		/// "ui.hd" and "bundles/ui" both give "ui".
		/// </summary>
		public static string ShortBundleName(string bundleName)
		{
			var name = Path.GetFileName(bundleName);
			var dot = name.IndexOf('.');
			return dot < 0 ? name : name.Substring(0, dot);
		}

		private static string FilePath(string bundleName)
		{
			string variation;
			if (!Variations.TryGetValue(bundleName, out variation))
				variation = VariationDef;
			var file = string.IsNullOrEmpty(variation) ? bundleName : bundleName + "." + variation;
			return Path.Combine(Application.streamingAssetsPath, file);
		}

		/// <summary>
		/// Calls back with null when the bundle file is missing.
		/// </summary>
		public static void LoadBundle(string bundleName, Action<AssetBundle> onLoaded)
		{
			var name = ShortBundleName(bundleName);
			ToUnload.Remove(name);
			AssetBundle bundle;
			if (!Loaded.TryGetValue(name, out bundle))
			{
				var path = FilePath(name);
				bundle = File.Exists(path) ? AssetBundle.LoadFromFile(path) : null;
				if (bundle != null)
				{
					Loaded[name] = bundle;
					LastDateBundleLoaded = DateTime.UtcNow;
				}
				else
				{
					Debug.LogWarning("Bundle \"" + name + "\" not found at " + path);
				}
			}
			if (onLoaded != null)
				onLoaded(bundle);
		}

		public static void LoadBundleWithAllPrefabs(string bundleName, Action<AssetBundle, UnityEngine.Object[]> onLoaded)
		{
			LoadBundle(bundleName, bundle =>
			{
				if (onLoaded != null)
					onLoaded(bundle, bundle == null ? null : bundle.LoadAllAssets());
			});
		}

		/// <summary>
		/// Every bundle is local, so there is nothing to cache before onDone runs.
		/// </summary>
		public static void CacheAllExternalBundles(Action onDone)
		{
			if (onDone != null)
				onDone();
		}

		/// <summary>
		/// A forced unload happens at once, with the objects loaded from the bundle; otherwise the
		/// bundle waits for UnloadAllUnusedBundleNow, unless it is used again first.
		/// </summary>
		public static void UnloadBundle(string bundleName, bool force)
		{
			var name = ShortBundleName(bundleName);
			if (!force)
			{
				ToUnload.Add(name);
				return;
			}
			AssetBundle bundle;
			if (Loaded.TryGetValue(name, out bundle))
			{
				Loaded.Remove(name);
				bundle.Unload(true);
			}
			ToUnload.Remove(name);
		}

		public static void StopUnloadBundle(string bundleName)
		{
			ToUnload.Remove(ShortBundleName(bundleName));
		}

		public static void UnloadAllUnusedBundleNow()
		{
			foreach (var name in new List<string>(ToUnload))
				UnloadBundle(name, true);
			Resources.UnloadUnusedAssets();
		}
	}
}
