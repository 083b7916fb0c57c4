/*
 * Rebuilds the action panel for the current selection in one pass, between StartFullUpdate and
 * DoneFullUpdate. UpdateActions picks one of three branches from the first selected object: a
 * building not yet placed, an obstacle, or a built building. It then shows or hides the name
 * label. A built building's actions depend on whether it is under construction, on the upgrade
 * cost for the whole selection, on its tower type and on whether it is a wall. A single selection
 * also gets the actions added by the building's visitor.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui.Home
{
	public partial class SelectedBuilding
	{
		/// <summary>
		/// Shows the title, the name over the model and the action buttons that fit the
		/// selection: placing a new building, an obstacle, or one or more built buildings, whose
		/// own kind adds its actions through the visitor.
		/// </summary>
		public void UpdateActions()
		{
			// The pending flag is cleared first, so this call counts as the update that was asked
			// for.
			_needUpdateActions = false;
			_actionButtons.StartFullUpdate();
			var first = First;
			string name = null;
			if (first != null)
			{
				// An unplaced selection is checked before the obstacle and building cases.
				if (!_isRealBuilding)
					UpdateNewBuildingActions(first);
				else if (first.Obstacle != null)
					UpdateObstacleActions(first.Obstacle);
				else if (first.Building != null)
					UpdateBuildingActions(first.Building);
				// Only building descriptions give a name, so an obstacle gets no label.
				var buildingDescription = first.Description as BuildingDescription;
				if (buildingDescription != null)
					name = ShareUtils.DisplayName(buildingDescription);
			}
			// The label also hides when nothing is selected, since the name stays null, and so
			// first is never read while null.
			if (string.IsNullOrEmpty(name))
				_selectedBuildingNameIcon.Hide();
			else
				_selectedBuildingNameIcon.ShowBuildingName(first.RootModel, name, first.Level, _lastSelectionWrongPos);
			_actionButtons.DoneFullUpdate();
		}

		private void UpdateNewBuildingActions(SelectedOneObject first)
		{
			var description = first.Description as BuildingDescription;
			if (description != null)
			{
				_actionButtons.UpdateTitle(description, 1);
				// Shows the cost of a single building.
				_actionButtons.ShowAction(BuildingActionType.Build, Share.City.Buildings.Cost(description, 1));
			}
			_actionButtons.ShowAction(BuildingActionType.Cancel);
			// Several selected new objects can be rotated as a line.
			if (_selectedObjects.Count > 1)
				_actionButtons.ShowAction(BuildingActionType.RotateLine);
		}

		private void UpdateObstacleActions(Obstacle obstacle)
		{
			_actionButtons.UpdateTitle(obstacle.Description);
			_actionButtons.ShowAction(BuildingActionType.Info);
			// When FirstWorker is set, only the immediate-finish button is added. Otherwise an
			// obstacle that is not a grave gets its quest buttons.
			if (FirstWorker != null)
				_actionButtons.ShowImmediate(GetImmediateCost);
			else if (!obstacle.IsGrave)
				_obstacleQuests.AddActionButtons(obstacle, _actionButtons);
		}

		private void UpdateBuildingActions(Building building)
		{
			_actionButtons.UpdateTitle(building.Description, building.Level, _selectedObjects.Count);
			// Decorations get no Info button.
			if (building.Description.SpecialType != SpecialBuilding.Decoration)
				_actionButtons.ShowAction(BuildingActionType.Info);
			// A building under construction gets only Cancel and immediate finish; the return
			// skips the upgrade, tower and wall actions.
			if (building.UnderConstruction)
			{
				_actionButtons.ShowAction(BuildingActionType.Cancel);
				_actionButtons.ShowImmediate(GetImmediateCost);
				return;
			}

			Cost cost;
			// Shown only when MakeUpgradeList returns true, with the cost it reports.
			if (MakeUpgradeList(null, out cost))
				_actionButtons.ShowUpgradeOrRepair(cost, building);
			// In the editor only, for buildings above level 1, and only if every selected building
			// can be downgraded.
			if (Share.IsEditor && building.Level > 1 && CanDowngradeAllSelectedBuildings())
				_actionButtons.ShowAction(BuildingActionType.Downgrade);

			var tower = building as TowerBuilding;
			if (tower != null && tower.Description.SpecialType == SpecialBuilding.TurretXBow)
				_actionButtons.ShowAction(BuildingActionType.XBowMode);
			if (tower != null && tower.Description.SpecialType == SpecialBuilding.TurretAirSweeper)
				_actionButtons.ShowAction(BuildingActionType.Rotate);

			if (building.Description.IsWall)
			{
				_actionButtons.ShowAction(BuildingActionType.SelectLine);
				if (_selectedObjects.Count > 1)
					_actionButtons.ShowAction(BuildingActionType.RotateLine);
			}

			// The building's own visitor adds its actions only when exactly one object is
			// selected.
			if (_selectedObjects.Count == 1)
				building.Accept(_buildingDefaultActionUpdater);
		}
	}
}
