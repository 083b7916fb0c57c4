/*
 * Applies to gold and steam mines only; Create returns null for any other building. About every
 * half second of real time, it tells the working-animation controller whether the building's fill
 * is Full or Filled.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
    class BuildingWorkingAnimaitonComponent : IUpdatableComponent {
        private const float CheckPeriod = 0.5f;

        private readonly BuildingWorkingAnimationController _workingAnimationController;
        private float _nextTimeCheck;
        private readonly BattleBuilding _building;

        public BuildingWorkingAnimaitonComponent(BattleBuilding building, GameObject buildingModel) {
            _building = building;
            _workingAnimationController = new BuildingWorkingAnimationController(building, buildingModel.transform);
        }

        public static BuildingWorkingAnimaitonComponent Create(BattleBuilding building, GameObject buildingModel) {
            var special = building.Description.SpecialType;
            if (special == SpecialBuilding.GoldMine || special == SpecialBuilding.SteamMine) {
                return new BuildingWorkingAnimaitonComponent(building, buildingModel);
            }
            return null;
        }

        public void Update() {
            // Uses real time, so the 0.5 s check period does not depend on the time scale. The
            // first Update checks at once because _nextTimeCheck starts at 0.
            if (Time.realtimeSinceStartup >= _nextTimeCheck) {
                _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
                var fill = _building.Fill;
                // Passes true for Full or Filled and false for any other fill value.
                _workingAnimationController.Update(fill == BuildingFill.Full || fill == BuildingFill.Filled);
            }
        }
    }
}
