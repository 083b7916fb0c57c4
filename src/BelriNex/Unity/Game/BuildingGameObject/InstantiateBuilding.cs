/*
 * On Start, asks the building bundle list to load the prefab named PrefabId, and in the callback
 * clones it as a child of this object. An empty or null id loads nothing, and a result that is not
 * a GameObject only logs a warning.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class InstantiateBuilding : MonoBehaviour {
        public string PrefabId;


        public void Start() {
            if (!string.IsNullOrEmpty(PrefabId)) {
                Share.PrefabLinks.Buildings.BundleObjectsList.LoadPrefab(PrefabId, OnLoaded);
            }
        }

        private void OnLoaded(string prefabName, Object prefab) {
            var gameObject = prefab as GameObject;
            if (gameObject != null) {
                Instantiate(gameObject, transform, false);
            } else {
                Debug.LogWarning("Error load prefab=" + PrefabId);
            }
        }
    }
}
