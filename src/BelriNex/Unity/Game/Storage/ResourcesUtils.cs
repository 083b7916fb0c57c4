/*
 * Static asset-path helpers for the storage namespace; SoundLinker and SpriteLinker call AssetPath
 * to turn assets assigned in the inspector into the path strings they store.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Storage
{
	public static class ResourcesUtils
	{
		const string ResourcesPath = "Assets/Resources/";

		static int ResourcesPathLength
		{
			get
			{
				return ResourcesPath.Length;
			}
		}

		public static string AssetPath(UnityEngine.Object obj)
		{
			return string.Empty;

		}

		public static T AssetByResourcesPath<T>(string path, params string[] extensions)
			where T : UnityEngine.Object
		{
			return null;
		}
	}
}
