using UnityEngine;

namespace Unity.Bundles
{
	/// <summary>
	/// Prefabs linked directly in the scene, used instead of loading them from bundles.
	/// </summary>
	public class ConfigWithBundleLinks : ScriptableObject
	{
		public Object[] Links = new Object[0];
	}
}
