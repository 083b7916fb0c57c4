/*
 * Rebuilds the editor's action buttons and the floating name label for the current selection,
 * judged by its first object. A building gets info and, where it allows, delete, instant
 * finishing, tower modes and wall line actions. An obstacle gets instant finishing or removal at
 * its collect cost; anything else gets no buttons and no label.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
    public partial class SelectedBuildingEditor
    {
        /// <summary>
        /// Shows the name over the first selected object and the editor's action buttons that fit
        /// it: info, delete, finishing a build, a tower's mode, a wall line, or removing an
        /// obstacle.
        /// </summary>
        public void UpdateActions()
        {
            // Every branch falls through to DoneFullUpdate, so each StartFullUpdate is closed.
            _actionButtons.StartFullUpdate();
            var first = First;
            if (first != null && first.Building != null)
            {
                var building = first.Building;
                _actionButtons.ShowAction(BuildingActionType.Info);
                if (_canRemoveBuilding(building))
                    _actionButtons.ShowAction(BuildingActionType.EditorDelete);
                // The cost goes in as a method rather than a number, so it is read from the first
                // worker each time it is asked for.
                if (building.UnderConstruction && FirstWorker != null)
                    _actionButtons.ShowImmediate(ImmediateCost);
                var special = building.Description.SpecialType;
                if (special == SpecialBuilding.TurretXBow)
                    _actionButtons.ShowAction(BuildingActionType.XBowMode);
                if (special == SpecialBuilding.TurretAirSweeper)
                    _actionButtons.ShowAction(BuildingActionType.Rotate);
                if (first.IsWall)
                {
                    _actionButtons.ShowAction(BuildingActionType.SelectLine);
                    // Rotating a line needs more than one selected object, while selecting a line
                    // works from a single wall.
                    if (_selected.Count > 1)
                        _actionButtons.ShowAction(BuildingActionType.RotateLine);
                }
                var container = _getObjectContainer(first);
                var model = container != null ? container.Get<I3DModelComponent>() : null;
                // The label is anchored to the model's root, or to null when there is no container
                // or model; the last flag is true while the object is being moved to a spot that
                // is not yet correct.
                _selectedBuildingNameIcon.ShowBuildingName(model != null ? model.Root : null, first.DisplayName, first.DisplayLevel, _moving && !_movingCorrectPosition);
            }
            else
            {
                var obstacle = first != null ? first.OriginalObject as Obstacle : null;
                if (obstacle != null)
                {
                    if (FirstWorker != null)
                        _actionButtons.ShowImmediate(ImmediateCost);
                    else
                        _actionButtons.ShowAction(BuildingActionType.RemoveObstacle, obstacle.Description.CollectCost);
                }
                _selectedBuildingNameIcon.Hide();
            }
            _actionButtons.DoneFullUpdate();
        }

        private int ImmediateCost()
        {
            // With nothing selected or no worker, the cost is 0.
            var worker = HasSelected ? FirstWorker : null;
            return worker == null ? 0 : worker.ImmediateCompleteCost().Value;
        }
    }
}
