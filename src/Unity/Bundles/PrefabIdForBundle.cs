/*
 * Holds an override id read by GetPrefabId; resetting it in the editor fills it with the object's
 * name.
 */
using UnityEngine;

namespace Unity.Bundles
{
	public class PrefabIdForBundle : MonoBehaviour
	{
		[Tooltip("Имя по которому можно загрузить этот префаб из бандла")]
		public string	PrefabId;

		private void	Reset()
		{
			if (string.IsNullOrEmpty(PrefabId))
				PrefabId = name;
		}
	}
}
