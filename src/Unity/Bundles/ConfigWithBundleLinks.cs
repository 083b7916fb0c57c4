using UnityEngine;

namespace Unity.Bundles
{
	/// <summary>
	/// A config that links its prefabs directly instead of loading them from bundles.
	/// </summary>
	public class ConfigWithBundleLinks : ScriptableObject
	{
		public Object[] Links = new Object[0];
	}
}
