/*
 * Shows the air sweeper's damage area as a single prefab instance, created on first use under
 * Root. The instance is scaled to the outer radius and turned to the building's mode angle; the
 * inner radius is not used.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components.Home;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class AirSweeperDamageRadiusComponent : DamageRadiusComponent {
        public AirSweeperDamageRadiusComponent(IBuilding building, Transform parent) : base(building, parent) {
        }

        BuildingLinks.DamageRadius _damageRadius;

        protected override void UpdateRadiusModels(float radiusInner, float radiusOuter) {
            if (ModelOuter == null) {
                if (_damageRadius == null) {
                    _damageRadius = Share.PrefabLinks.Buildings.DamageRadiusAirSweeper;
                }
                ModelOuter = Object.Instantiate(_damageRadius.Prefab);
                ModelOuter.transform.SetParent(Root.transform, false);
            }
            UpdateTransform(radiusOuter);
        }

        private void UpdateTransform(float radius) {
            if (ModelOuter == null) {
                return;
            }
            // Scale is relative to the prefab's own Radius. A prefab radius of 5 and an outer
            // radius of 10 give a scale of 2.
            var scale = radius/_damageRadius.Radius;
            var m3 = ModelOuter.transform;
            m3.localPosition = new Vector3(0, DefYPos, 0);
            m3.localScale = new Vector3(scale, scale, scale);
            var direction = AirSweeperComponent.GetAirSweeperAngle(AirSweeperComponent.GetAirSweeperMode(Building as IBuildingWithMode));
            // Uses the mode angle directly, without the 180 degree offset that
            // AirSweeperControllerUnity applies to its turret model.
            m3.eulerAngles = new Vector3(0, direction, 0);
        }

        protected override bool NeedUpdateRadius(float radiusInner, float radiusOuter) {
            // Returns true for every radius pair, so no radius change is filtered out here.
            return true;
        }

    }


}
