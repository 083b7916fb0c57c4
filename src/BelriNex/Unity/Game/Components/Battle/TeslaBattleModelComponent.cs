/*
 * A hidden building model for the tesla tower. It and its island model stay hidden until the
 * building's VisibleTower is true. At that point the island is activated and a TeslaAppeared
 * effect is placed at the model's position.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Islands;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
    public class TeslaBattleModelComponent : HiddenBuildingModelComponent {
        private readonly IslandModelComponent _island;

        public TeslaBattleModelComponent(BattleBuilding building, NeighborsController2 neighborsController, IslandModelComponent island)
            : base(building, neighborsController) {
            _island = island;
            // Runs after the base constructor, which has already hidden the root.
            SetIslandActive(false);
        }

        private void SetIslandActive(bool active) {
            if (_island != null && _island.Root != null) {
                _island.Root.SetActive(active);
            }
        }

        protected override bool VisibleNow {
            get { return _building.VisibleTower; }
        }

        protected override void OnBecomeVisible() {
            SetIslandActive(true);
            // The effect is spawned only when a model and a battle pool exist; a null effect is
            // skipped.
            if (Model != null && Share.Pools != null && Share.Pools.BattlePool != null) {
                var effect = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.TeslaAppeared, 1);
                if (effect != null) {
                    effect.transform.position = Model.transform.position;
                }
            }
        }
    }
}
