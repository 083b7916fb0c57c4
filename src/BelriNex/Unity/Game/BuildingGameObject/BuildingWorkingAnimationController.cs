/*
 * Forwards a building's working state to the BuildingWorkingAnimation under the owner transform.
 * The component is found lazily, only once the owner has children and the building is not under
 * construction. While the building is under construction, calls are ignored.
 */
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class BuildingWorkingAnimationController {
        private BuildingWorkingAnimation _workingAnimations;
        private readonly Transform _ownerTransform;
        private readonly IBuilding _building;
        private bool _inited;


        public BuildingWorkingAnimationController(IBuilding building, Transform ownerTransform) {
            _ownerTransform = ownerTransform;
            _building = building;
        }

        public void Update(bool working) {
            if (!_building.UnderConstruction) {
                // If the cached component is null, including one destroyed by Unity, _inited is
                // cleared. A search that found nothing is therefore repeated on every call until a
                // component turns up.
                if (_inited && _workingAnimations == null) {
                    _inited = false;
                }
                // The search waits until the owner has at least one child.
                if (!_inited && _ownerTransform != null && _ownerTransform.childCount > 0) {
                    _inited = true;
                    _workingAnimations = _ownerTransform.GetComponentInChildren<BuildingWorkingAnimation>();
                }
                if (_workingAnimations != null) {
                    _workingAnimations.Working = working;
                }
            }
        }
    }
}
