/*
 * Tracks at most one selected building outside the editor and keeps its visuals and the action
 * panel in step. SelectBuilding toggles off a repeated pick, clears the previous selection's
 * components and adds selection and damage-radius components to the new building's container.
 * UpdateActions then refreshes the title, the Info action and the floating name icon.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Unlike SelectedBuildingEditor, it offers no moving, no multi-selection and no obstacles.
    /// </summary>
    public class SelectedBuildingSimple
    {
        #region Delegats
        public delegate Container<IComponent> GetBuildingContainer(IBuilding building);
        #endregion

        private readonly SelectionLayer _actionButtons;
        private readonly GetBuildingContainer _getBuildingContainer;
        private readonly SelectedBuildingNameIcon _selectedBuildingNameIcon;
        private readonly Transform _root;
        private Container<IComponent> _selectedBuildingContainer;

        public Building SelectedBuilding { get; private set; }

        public SelectedBuildingSimple(
            SelectedBuildingNameIcon selectedBuildingNameIcon,
            SelectionLayer actionButtons,
            GetBuildingContainer getBuildingContainer,
            Transform root
        ) {
            _actionButtons = actionButtons;
            _getBuildingContainer = getBuildingContainer;
            _selectedBuildingNameIcon = selectedBuildingNameIcon;
            _root = root;

            selectedBuildingNameIcon.Hide();
        }

        public void SelectNone()
        {
            if (SelectedBuilding != null) {
                RemoveSelectionFromContainer(_selectedBuildingContainer);
                SelectedBuilding = null;
            }
            UpdateActions();
        }

        public void SelectBuilding(Building building)
        {
            // Picking the selected building again only deselects it.
            if (SelectedBuilding == building) building = null;

            SelectNone();

            if (building != null) {
                // SelectedBuilding is set before AddSelectionToContainer, which reads it to build
                // the damage radius.
                SelectedBuilding = building;
                _selectedBuildingContainer = _getBuildingContainer(building);
                AddSelectionToContainer(_selectedBuildingContainer);
            }
            UpdateActions();
        }

        public void CenterCameraToSelected()
        {
            if (SelectedBuilding != null) {
                Share.Graphics.Camera3D.MoveTo(SelectedBuilding.Position, 1f);
            }
        }

        /// <summary>
        /// Rebuilds the panel between StartFullUpdate and DoneFullUpdate; with nothing selected it
        /// shows no title and hides the name icon.
        /// </summary>
        public void UpdateActions()
        {
            string name = null;
            int level = 0;
            _actionButtons.StartFullUpdate();
            if (SelectedBuilding != null) {
                name = ShareUtils.DisplayName(SelectedBuilding.Description);
                level = SelectedBuilding.Level;
                _actionButtons.UpdateTitle(SelectedBuilding.Description, SelectedBuilding.Level, 1);

                // Decorations get no Info action.
                if (SelectedBuilding.Description.SpecialType != SpecialBuilding.Decoration) {
                    _actionButtons.ShowAction(BuildingActionType.Info, null);
                }
            }

            // An empty display name also hides the icon.
            if (string.IsNullOrEmpty(name)) {
                _selectedBuildingNameIcon.Hide();
            }
            else {
                _selectedBuildingNameIcon.ShowBuildingName(SelectedRootModel, name, level, false);
            }
            _actionButtons.DoneFullUpdate();
        }

        /// <summary>
        /// Root of the selected building's 3D model that the name icon attaches to, or null when
        /// there is no container or model component.
        /// </summary>
        private GameObject SelectedRootModel {
            get {
                if (_selectedBuildingContainer != null) {
                    I3DModelComponent c3d = _selectedBuildingContainer.Get<I3DModelComponent>();
                    if (c3d != null) {
                        return c3d.Root;
                    }
                }
                return null;
            }
        }

        private void AddSelectionToContainer(Container<IComponent> container)
        {
            if (container != null) {
                container.CheckedAdd(SelectionComponent.Create(container));
                container.CheckedAdd(DamageRadiusComponent.Create(SelectedBuilding, _root));
            }
        }

        private void RemoveSelectionFromContainer(Container<IComponent> container)
        {
            if (container != null) {
                container.RemoveAllOf<SelectionComponent>(true);
                container.RemoveAllOf<DamageRadiusComponent>(true);
            }
        }
    }
}
