/*
 * A turret component for flame throwers: when targeting releases its target, it calls
 * ShowFlash(null) on the building's shooter model component. If the model component is not a
 * ShoterComponent, the release does nothing.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
    class FlameThrowerComponent : TurretComponent {
        private readonly ShoterComponent _shooter;

        public FlameThrowerComponent(BattleScene scene, ITargetingBehaviour targeting, GameObject buildingModel, Vector3 initTargetPos, global::Unity.Utils.ObjectComponent modelComponent)
            : base(scene, targeting, buildingModel, initTargetPos) {
            // The as-cast gives null for other component types, and TargetReleased checks for
            // that.
            _shooter = modelComponent as ShoterComponent;
        }

        protected override void TargetReleased() {
            if (_shooter != null) {
                _shooter.ShowFlash(null);
            }
        }
    }
}
