/*
 * A building model that starts hidden and becomes visible once VisibleNow returns true. After that
 * it stays visible, because Update only checks while it is still hidden. Subclasses supply
 * VisibleNow and OnBecomeVisible; in this class VisibleNow is always false.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
    public class HiddenBuildingModelComponent : BuildingModelComponent, IUpdatableComponent {
        private bool _lastVisible;

        protected readonly BattleBuilding _building;

        public HiddenBuildingModelComponent(BattleBuilding building, NeighborsController2 neighborsController)
            : base(building, true, neighborsController, building.Battle.HqId) {
            _building = building;
            // Hides Root at construction without calling OnBecomeVisible, because _lastVisible is
            // already false.
            ChangeVisible(false);
        }

        public virtual void Update() {
            bool visible = VisibleNow;
            // Once visible, Update does nothing, so the model is never hidden again here.
            if (!_lastVisible) {
                if (visible) {
                    ChangeVisible(visible);
                }
            }
        }

        protected virtual bool VisibleNow {
            get { return false; }
        }

        private void ChangeVisible(bool visible) {
            // OnBecomeVisible runs only on the hidden-to-visible change and before Root is
            // activated.
            if (!_lastVisible && visible) {
                OnBecomeVisible();
            }
            _lastVisible = visible;
            Root.SetActive(visible);
        }

        protected virtual void OnBecomeVisible() {
        }
    }
}
