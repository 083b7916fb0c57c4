/*
 * Shows or hides an upgrade icon under this object. The first enable clones Prefab as a child and
 * keeps it, and later calls only switch that kept instance on or off.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class BuildingUpgradeIcon2 : MonoBehaviour {
        public GameObject Prefab;

        private GameObject _icon;


        public void Init(bool enable) {
            if (enable) {
                if (_icon == null) {
                    _icon = Instantiate(Prefab, transform, false);
                } else {
                    _icon.SetActive(true);
                }
            } else if (_icon != null) {
                _icon.SetActive(false);
            }
        }
    }
}
