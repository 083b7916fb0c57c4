/*
 * Base MonoBehaviour exposing one inspector-assigned GameObject field, LinkPrefab, to its
 * subclasses.
 */
using UnityEngine;

namespace Unity.Utils {
	public abstract class PrefabSaverBase : MonoBehaviour {
        #region Link prefab
        [Header("Из какого префаба создан")]
        public GameObject LinkPrefab;
        #endregion
	}
}
