/*
 * Keeps the list of editor objects chosen while editing the home city and drives selection,
 * dragging, keyboard nudging, rotation and line selection over them. Every placement change goes
 * through the BuildingMover delegate, which both moves an object and reports whether its spot is
 * valid; UpdatePosition then marks each selection Ok or Bad and updates the grid border.
 * StartMoving and StopMoving bracket a drag, turning island moving components on and off.
 * Containers whose moving component is switched off on deselect are queued, so Update can remove
 * the component once its animation ends. The grid border reads the shared _selected list lazily,
 * and the arrow animators are built from it on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    //Используется при редактировании родного города
    public partial class SelectedBuildingEditor
    {
        #region
        /// <summary>
        /// Moves obj to newPosition and returns whether that spot is valid; UpdatePosition also
        /// calls it with the object's current position just to re-check validity.
        /// </summary>
        public delegate bool BuildingMover(BaseEditorObject obj, FVector newPosition);

        /// <summary>
        /// Returns the component container of an object's scene representation; callers here skip a
        /// null result.
        /// </summary>
        public delegate Container<IComponent> GetObjectContainer(BaseEditorObject obj);

        /// <summary>
        /// Applies a tower mode to obj; the returned value is ignored in this class.
        /// </summary>
        public delegate bool TowerModeChanger(BaseEditorObject obj, int mode);

        public delegate bool CheckBuilding(Building building);

        /// <summary>
        /// Reports on which side, if any, a wall line can be drawn from building at pos; None keeps
        /// the wall-line builder hidden.
        /// </summary>
        public delegate SelectedWallEditorAnimator.WallSide WallLineCanCreate(Building building, FVector pos);
        #endregion

        private readonly Transform _root;
        private readonly IEnumerable<IBuilding> _allBuildings;
        private readonly BuildingsGridContainer _buildingsGrid;
        /// <summary>
        /// Footprints drawn as error cells on the home grid through WrongPoints.
        /// </summary>
        private readonly IEnumerable<FRect> _allWrongBuildings;
        private readonly GetObjectContainer _getObjectContainer;
        private readonly SelectedBuildingNameIcon _selectedBuildingNameIcon;
        private readonly BuildingMover _buildingMover;
        private readonly TowerModeChanger _towerModeChanger;
        private readonly CheckBuilding _canRemoveBuilding;
        private readonly WallLineCanCreate _wallLineCanCreate;
        private readonly BaseEditorActionButtons _actionButtons;
        private readonly HotkeysBuildingMover _hotkeysMover;
        /// <summary>
        /// Created lazily by UpdateArrow on first use and parented to _root.
        /// </summary>
        private SelectedBuildingArrowAnimator _arrows;
        private SelectedWallEditorAnimator _wallBuilderArrows;
        /// <summary>
        /// XOR fingerprint of the selected description ids from the previous UpdateArrow call, used
        /// to tell the animators that the selection set changed.
        /// </summary>
        private int _lastArrowKey = 0;
        /// <summary>
        /// Set by BuildingsUtils.SelectLine in ActionSelectLine.
        /// </summary>
        private bool _canSelectMultiLevel = false;

        /// <summary>
        /// Current selection; index 0 is the anchor for movement offsets, the rotation pivot,
        /// camera focus and PredSelected.
        /// </summary>
        private readonly List<BaseEditorObject> _selected = new List<BaseEditorObject>(8);

        /// <summary>
        /// True between StartMoving and StopMoving, or until a committing UpdatePosition clears it.
        /// </summary>
        private bool _moving;
        private bool _movingCorrectPosition;
        /// <summary>
        /// First object's position when the drag began; a snap-back target equal to it is ignored.
        /// </summary>
        private FVector _startMovePosition;
        /// <summary>
        /// Last position of the first object at which every selected object was valid during a
        /// drag; FVector.Zero means none is recorded.
        /// </summary>
        private FVector _lastCorrectMovePosition;

        /// <summary>
        /// Containers whose IslandMovingComponent was disabled on deselect; Update removes the
        /// component once it stops animating and then drops the container.
        /// </summary>
        private readonly List<Container<IComponent>> _deleteMovingIslandWhenDoneAnimation = new List<Container<IComponent>>();


        public SelectedBuildingEditor(
            Transform root, Transform iconsLayer, BaseEditorActionButtons actionButtons, BuildingsGridContainer buildingsGrid,
            IEnumerable<IBuilding> allBuildings,
            IEnumerable<FRect> allWrongBuildings,
            GetObjectContainer getObjectContainer,
            BuildingMover buildingMover,
            TowerModeChanger towerModeChanger,
            CheckBuilding canRemoveBuilding,
            WallLineCanCreate wallLineCanCreate
        )
        {
            _root = root;
            _actionButtons = actionButtons;
            _buildingsGrid = buildingsGrid;
            _allBuildings = allBuildings;
            _allWrongBuildings = allWrongBuildings;
            _getObjectContainer = getObjectContainer;
            _buildingMover = buildingMover;
            _towerModeChanger = towerModeChanger;
            _canRemoveBuilding = canRemoveBuilding;
            _wallLineCanCreate = wallLineCanCreate;

            _selectedBuildingNameIcon = new SelectedBuildingNameIcon(iconsLayer);
            _selectedBuildingNameIcon.Hide();

            // Arrow-key nudges go through HotkeyCanMove and HotkeyMove.
            _hotkeysMover = 
                new HotkeysBuildingMover(HotkeyCanMove, HotkeyMove);

            // Cast is deferred, so the border sees the current contents of _selected rather than a
            // snapshot taken here.
            buildingsGrid.CreateBorderHome(root, _selected.Cast<IMovingObject>(), true);
            // WrongPoints is an iterator, so the error cells are recomputed from
            // _allWrongBuildings each time it is enumerated.
            buildingsGrid.BorderHome.AddSpecialObjects(WrongPoints, Share.PrefabLinks.GridHomeError, 0.35f);
            buildingsGrid.BorderHome.ShowBuildingsBorderWhenSelectedObstacle = true;
        }

        #region Data
        public BaseEditorObject First {
            get {
                return _selected.Count > 0 ? _selected[0] : null;
            }
        }

        public Building FirstBuilding {
            get {
                return _selected.Count > 0 ? _selected[0].Building : null;
            }
        }

        /// <summary>
        /// Resolves the worker from whatever the first selection wraps, a Building or an Obstacle;
        /// any other kind gives null.
        /// </summary>
        public IWorker FirstWorker {
            get {
                Building building = First.OriginalObject as Building;
                if (building != null) return BuildingUtils.Worker(building);
                Obstacle obstacle = First.OriginalObject as Obstacle;
                return obstacle != null ? ObstacleUtils.Worker(obstacle) : null;
            }
        }

        public bool HasSelected {
            get {
                return _selected.Count > 0;
            }
        }

        /// <summary>
        /// The anchor object of the selection that SelectNone last cleared.
        /// </summary>
        public BaseEditorObject PredSelected { get; private set; }
        #endregion

        #region Select
        public void SelectNone()
        {
            // A drag in progress is ended first, so moving islands are switched off before the
            // selection components are removed.
            if (_moving) {
                StopMoving();
            }
            _buildingsGrid.BorderHome.MovingOn = false;
            if (_selected.Count > 0) {
                PredSelected = _selected[0];
                foreach (BaseEditorObject obj in _selected) {
                    Container<IComponent> container = _getObjectContainer(obj);
                    RemoveSelectionFromContainer(container);
                }
                _selected.Clear();
                
                _buildingsGrid.BorderHome.Selected = BorderUnderHomeBuildings.SelectMode.None;
                UpdateActions();
            }
        }

        public void SelectObject(BaseEditorObject obj)
        {
            // Selecting the sole selected object again toggles it off: obj becomes null, so only
            // SelectNone runs.
            if (_selected.Count == 1 && _selected[0] == obj) obj = null;

            SelectNone();

            if (obj != null) {
                AddObjectToSelected(obj);

                // Objects without a Building are highlighted as obstacles by the border.
                _buildingsGrid.BorderHome.Selected = obj.Building == null
                    ? BorderUnderHomeBuildings.SelectMode.Obstacle
                    : BorderUnderHomeBuildings.SelectMode.Building;
            }
            UpdateActions();
        }

        public bool ObjectSelected(ICityObject obj)
        {
            for (int i = 0; i < _selected.Count; i++) {
                BaseEditorObject iobj = _selected[i];
                // Matches either the editor wrapper itself or the city object it wraps.
                if (obj == iobj || obj == iobj.OriginalObject) return true;
            }
            return false;
        }

        public void CenterCameraToSelected()
        {
            if (_selected.Count > 0) {
                Share.Graphics.Camera3D.MoveTo(_selected[0].Position, 1f);
            }
        }

        public IInputState CreateMoverInputState(bool getAnyMovedTouch = false)
        {
            // Only buildings can be dragged this way; an obstacle or an empty selection gives no
            // input state.
            if (FirstBuilding == null) return null;

            // The state starts from the first object's left-bottom corner and reports new corners
            // to MoveTo; it also receives SelectNone, the raw camera and the city size.
            MoveBuildingState moveCityState = new MoveBuildingState(
                _selected[0].Rect().LeftBottomCorner,
                MoveTo,
                SelectNone,
                Share.Graphics.Camera3D.CameraRaw,
                Share.City.Config.Building.CitySize
                );

            return new global::Unity.GameEngine.SingleFingerFilter(moveCityState) { GetAnyMovedTouch = getAnyMovedTouch };
        }

        public bool IsClickToWallLineBuilder(Vector2 screenPos)
        {
            // True only for a single selection whose wall-line arrows exist, are enabled and are
            // hit by the ray through screenPos.
            return
                (_selected.Count == 1) &&
                (_wallBuilderArrows != null) &&
                (_wallBuilderArrows.Disabled == false) &&
                (_wallBuilderArrows.IsRayToLineCollider(Share.Graphics.Camera3D.CameraRaw.ScreenPointToRay(screenPos)));
        }
        #endregion

        #region Actions

        public void ActionXBowMode()
        {
            var turret = FirstBuilding;
            if (turret.Description.SpecialType == SpecialBuilding.TurretXBow) {
                // Toggles between modes 0 and 1; any mode other than 0 becomes 0.
                int modOfTarget = _selected[0].Mode == 0 ? 1 : 0;
                _towerModeChanger(_selected[0], modOfTarget);
                // Mode 1 is announced as ground targets, mode 0 as both.
                if (modOfTarget == 1) {
                    MessageBoxLayer.Warning(LangUtils.Lang("WeaponInfo.Targets") + " " + LangUtils.Lang("WeaponInfo.Targets.Ground"), false);
                }
                else {
                    MessageBoxLayer.Warning(LangUtils.Lang("WeaponInfo.Targets") + " " + LangUtils.Lang("WeaponInfo.Targets.Both"), false);
                }
                // Revalidates placement and refreshes the selection state after the mode change.
                UpdatePosition(true);
            }
        }

        public void ActionRotate()
        {
            Building turret = FirstBuilding;
            // An air sweeper turret turns its facing through its mode instead of moving.
            if (turret.Description.SpecialType == SpecialBuilding.TurretAirSweeper) {
                int mode = TowerBuilding.RotatedDirectionInMode(_selected[0].Mode);
                _towerModeChanger(_selected[0], mode);
                UpdatePosition(true);
                return;
            }

            // Otherwise a rotation needs at least two objects, because the first one is the pivot
            // and stays put.
            if (_selected.Count <= 1) return;

            _buildingsGrid.BorderHome.MovingOn = true;
            FVector pivotPosition = _selected[0].Position;
            for (int i = 1; i < _selected.Count; i++) {
                BaseEditorObject obj = _selected[i];

                // Rotates each offset from the pivot by a quarter turn, (x, y) becoming (-y, x):
                // with the pivot at (10,10) and an object at (12,10), the offset (2,0) becomes
                // (0,2) and the object moves to (10,12).
                FVector startDir = obj.Position - pivotPosition;
                FInt dir = startDir.X;
                startDir.X = startDir.Y * -1;
                startDir.Y = dir;

                _buildingMover(obj, startDir + pivotPosition);
            }

            UpdatePosition(true);

            // The grid is rebuilt after the rotation, then StopMoving turns moving islands off and
            // restores the border.
            _buildingsGrid.Grid.Recreate();
            StopMoving();
        }

        public void ActionSelectLine()
        {
            if (_selected.Count == 0) return;

            // Only entries that wrap a Building are passed to SelectLine as seeds.
            var allPairBuildingsAndTowers = new List<IBuilding>();
            foreach (var o in _selected) {
                if (o != null && o.Building != null) {
                    allPairBuildingsAndTowers.Add((IBuilding)o);
                }
            }
            List<IBuilding> selectedbuilding;
            // SelectLine returns the buildings to add and also sets _canSelectMultiLevel.
            BuildingsUtils.SelectLine(_allBuildings, allPairBuildingsAndTowers, out selectedbuilding, out _canSelectMultiLevel);

            foreach (var building in selectedbuilding) {
                // Buildings already selected are skipped, and AddObjectToSelected also ignores
                // null.
                if (!ObjectSelected(building)) AddObjectToSelected(building as BaseEditorObject);
            }
            UpdateActions();
        }
        #endregion

        /// <summary>
        /// Returns the first collider hit by the ray through screenPos, checking selected objects
        /// in selection order rather than by distance; null when nothing is hit or nothing is
        /// selected.
        /// </summary>
        public Collider ScreenToSelectedBuildingCollider(Vector2 screenPos)
        {
            if (_selected.Count > 0) {
                var ray = Share.Graphics.Camera3D.CameraRaw.ScreenPointToRay(screenPos);

                foreach (var selected in _selected) {
                    Container<IComponent> container = _getObjectContainer(selected);
                    if (container != null) {
                        I3DModelComponent mdlComponent = container.Get<I3DModelComponent>();
                        GameObject modelObj = mdlComponent == null ? null : mdlComponent.Model;
                        if (modelObj != null) {
                            Collider[] colliders = modelObj.GetComponentsInChildren<Collider>();
                            foreach (Collider collider in colliders) {
                                RaycastHit hit;
                                if (collider.Raycast(ray, out hit, float.MaxValue)) {
                                    return collider;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first selected object whose rect, widened by Expand(1), contains pos.
        /// </summary>
        public BaseEditorObject GetSelectedObjectNearPosition(FVector pos)
        {
            for (int i = 0; i < _selected.Count; i++) {
                BaseEditorObject obj = _selected[i];
                FRect rect = obj.Rect();
                if (rect.Expand(1).Contains(pos)) return obj;
            }
            return null;
        }

        public void Update()
        {
            _selectedBuildingNameIcon.Update();
            _buildingsGrid.BorderHome.Update();

            // Walks the queue backwards so RemoveAt never shifts entries not yet visited.
            int count = _deleteMovingIslandWhenDoneAnimation.Count;
            while (count-- > 0) {
                Container<IComponent> container = _deleteMovingIslandWhenDoneAnimation[count];
                IslandMovingComponent movingComponent = container.Get<IslandMovingComponent>();
                // A finished moving component is removed from its container; a container whose
                // component is already gone also leaves the queue, while one still animating stays
                // for the next Update.
                if (movingComponent != null && movingComponent.Animating == false) {
                    container.Remove(movingComponent);
                    movingComponent = null;
                }
                if (movingComponent == null) {
                    _deleteMovingIslandWhenDoneAnimation.RemoveAt(count);
                }
            }
        }

        #region Mover
        /// <summary>
        /// Shifts every selected object by the offset between newLeftBottomCornerPos and the first
        /// object's current corner, which keeps the group's layout; moving the corner from (4,4) to
        /// (6,5) moves each object by (2,1).
        /// </summary>
        private void MoveTo(FVector newLeftBottomCornerPos, bool commit)
        {
            if (_selected.Count == 0) return;
            // The first non-committing call starts a drag; a commit on its own does not start one.
            if (!_moving && !commit) {
                StartMoving();
            }

            FVector moveDirection = newLeftBottomCornerPos - _selected[0].Rect().LeftBottomCorner;

            // Nothing moved and nothing to commit, so validation is skipped.
            if (moveDirection == FVector.Zero && !commit) return;

            for (int i = 0; i < _selected.Count; i++) {
                BaseEditorObject obj = _selected[i];
                _buildingMover(obj, obj.Position + moveDirection);
            }
            // A commit finishes the move in UpdatePosition and then ends the drag.
            UpdatePosition(commit);
            if (commit) StopMoving();
        }

        private void StartMoving()
        {
            _moving = true;
            _buildingsGrid.BorderHome.MovingOn = true;
            _buildingsGrid.BorderHome.SetSpecial(false, false);

            for (int i = 0; i < _selected.Count; i++) {
                BaseEditorObject obj = _selected[i];
                Container<IComponent> container = _getObjectContainer(obj);
                UpdateMovingIsland(container, obj, true);
            }
            // Clears the snap-back target so a previous drag's position is never reused.
            _lastCorrectMovePosition = FVector.Zero;

            if (_selected.Count > 0) {
                _startMovePosition = _selected[0].Position;
            }
        }

        private void StopMoving()
        {
            _moving = false;
            _lastCorrectMovePosition = FVector.Zero;
            _buildingsGrid.BorderHome.MovingOn = false;
            _buildingsGrid.BorderHome.SetSpecial(true, true);

            for (int i = 0; i < _selected.Count; i++) {
                BaseEditorObject obj = _selected[i];
                Container<IComponent> container = _getObjectContainer(obj);
                UpdateMovingIsland(container, obj, false);
            }
        }

        /// <summary>
        /// Turns an existing IslandMovingComponent on or off; when turning on and none exists, one
        /// is created only for buildings that have an IslandModelComponent, and its root is
        /// parented to _root.
        /// </summary>
        private void UpdateMovingIsland(Container<IComponent> container, BaseEditorObject building, bool turnOn)
        {
            if (container == null) return;
            IslandMovingComponent cmp = container.Get<IslandMovingComponent>();
            if (cmp != null) {
                cmp.Enabled = turnOn;
            }
            else {
                if (turnOn) {
                    IslandModelComponent islandMdlCmp = container.Get<IslandModelComponent>();
                    if (islandMdlCmp != null) {
                        if (building.Building != null) {
                            IslandMovingComponent movingCmp = container.Add(new IslandMovingComponent(building.Building, building, islandMdlCmp));
                            movingCmp.Root.transform.SetParent(_root);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-checks every selected object by calling the mover with its own position, marks each
        /// Ok or Bad, and records in _movingCorrectPosition whether all of them are valid.
        /// </summary>
        private void UpdatePosition(bool doneMove)
        {
            if (_selected.Count == 0) return;

            _movingCorrectPosition = true;

            for (int i = 0; i < _selected.Count; i++) {
                BaseEditorObject obj = _selected[i];

                bool objIsCorrect = _buildingMover(obj, obj.Position);
                if (!objIsCorrect) _movingCorrectPosition = false;

                Container<IComponent> container = _getObjectContainer(obj);
                UpdateSelectionComponent(container, !objIsCorrect ? SelectionState.Bad : SelectionState.Ok);
            }

            if (doneMove) {
                _moving = false;

                // When a finished move leaves a single object invalid, it is snapped to the last
                // valid drag position, provided one exists, differs from the start position and
                // delta.SMagnitude is at most 2.
                if (!_movingCorrectPosition && _selected.Count == 1) {
                    if (!_lastCorrectMovePosition.IsZero() && _lastCorrectMovePosition != _startMovePosition) {
                        FVector delta = _lastCorrectMovePosition - _selected[0].Position;
                        if (delta.SMagnitude <= 2) {
                            _movingCorrectPosition = _buildingMover(_selected[0], _lastCorrectMovePosition);
                            Container<IComponent> container = _getObjectContainer(_selected[0]);
                            UpdateSelectionComponent(container, !_movingCorrectPosition ? SelectionState.Bad : SelectionState.Ok);
                        }
                    }
                }
                _lastCorrectMovePosition = FVector.Zero;
            }
            else if (_movingCorrectPosition) {
                // While dragging with every object valid, the first object's position is
                // remembered as the snap-back target.
                _lastCorrectMovePosition = _selected[0].Position;
            }

            // The border shows the error state whenever any selected object is invalid.
            _buildingsGrid.BorderHome.UpdateMoving(!_movingCorrectPosition);
            UpdateActions();
        }

        /// <summary>
        /// Sets the selection state and asks each IComponentForCityObject in the container to
        /// refresh its model.
        /// </summary>
        private static void UpdateSelectionComponent(Container<IComponent> container, SelectionState state)
        {
            if (container == null) return;
            SelectionComponent selectionComponent = container.Get<SelectionComponent>();
            selectionComponent.State = state;
            foreach (IComponentForCityObject componentForCity in container.AllOf<IComponentForCityObject>()) {
                componentForCity.UpdateModel();
            }
        }

        private GameObject GetFirstRootModel()
        {
            if (_selected.Count > 0) {
                Container<IComponent> container = _getObjectContainer(_selected[0]);
                if (container != null) {
                    I3DModelComponent c3d = container.Get<I3DModelComponent>();
                    if (c3d != null) {
                        return c3d.Root;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Selected
        private void AddObjectToSelected(BaseEditorObject obj)
        {
            // Null and duplicates are ignored, so the list never holds an object twice.
            if (obj == null || _selected.Contains(obj)) return;
            _selected.Add(obj);
            Container<IComponent> container = _getObjectContainer(obj);
            AddSelectionToContainer(container, obj);
        }

        private void AddSelectionToContainer(Container<IComponent> container, BaseEditorObject obj)
        {
            if (container != null) {
                // Adds the selection marker and the damage radius view to the object's container.
                container.CheckedAdd(SelectionComponent.Create(container));
                container.CheckedAdd(DamageRadiusComponent.Create(obj, _root));
            }
        }

        private void RemoveSelectionFromContainer(Container<IComponent> container)
        {
            if (container != null) {
                container.RemoveAllOf<SelectionComponent>(true);
                container.RemoveAllOf<DamageRadiusComponent>(true);
                // The moving island is not removed at once; it is disabled and queued so Update
                // removes it after its animation finishes.
                IslandMovingComponent movingComponent = container.Get<IslandMovingComponent>();
                if (movingComponent != null) {
                    movingComponent.Enabled = false;
                    _deleteMovingIslandWhenDoneAnimation.Add(container);
                }
            }
        }
        #endregion

        #region WrongPoints
        /// <summary>
        /// Expands each wrong footprint into the integer grid cells it covers, with X2 and Y2
        /// exclusive: a rect from (2,3) to (4,5) yields (2,3), (3,3), (2,4) and (3,4).
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> WrongPoints {
            get {
                foreach (FRect rect in _allWrongBuildings) {
                    int x1 = rect.X1.ToInt();
                    int y1 = rect.Y1.ToInt();
                    int x2 = rect.X2.ToInt();
                    int y2 = rect.Y2.ToInt();
                    for (int y = y1; y < y2; y++) {
                        for (int x = x1; x < x2; x++) {
                            yield return new KeyValuePair<int, int>(x, y);
                        }
                    }
                }
            }
        }
        #endregion

        #region Hotkeys
        private bool HotkeyCanMove()
        {
            return _selected.Count > 0;
        }

        /// <summary>
        /// Nudges the selection by (dx, dy) and commits at once, so each key press is a complete
        /// move that is validated, possibly snapped back, and ended.
        /// </summary>
        private void HotkeyMove(int dx, int dy)
        {
            if (_selected.Count == 0) return;

            FVector newPos = _selected[0].Rect().LeftBottomCorner + new FVector(dx, dy);
            // MoveTo does not start a drag on a commit, so StartMoving is called here to enable
            // moving islands and record the start position.
            if (!_moving) StartMoving();
            MoveTo(newPos, true);
        }
        #endregion


        /// <summary>
        /// Positions the move arrows around the bounding rect of the selection, or shows the
        /// wall-line arrows instead when a single wall can extend a line.
        /// </summary>
        private void UpdateArrow()
        {
            int key = 0;
            bool enable = false;
            bool canMakeWall = false;

            Vector3 pos = Vector3.zero;
            Vector3 leftDown = Vector3.zero;
            Vector3 rightTop = Vector3.zero;

            if (_selected.Count > 0) {
                enable = true;

                key = 1;
                // The key starts at 1 and XORs in each description id, so a single object with id
                // 5 gives 4; a change from _lastArrowKey tells both animators that the selection
                // changed.
                foreach (var obj in _selected) key ^= obj.DescriptionId;

                if ((_selected.Count == 1) && _selected[0].IsWall) canMakeWall = true;

                // Union of all selected rects in model coordinates, converted to view space below.
                FRect rect = _selected[0].Rect();
                for (int i = 1; i < _selected.Count; i++) {
                    FRect second = _selected[i].Rect();
                    if (second.X1 < rect.X1) rect.X1 = second.X1;
                    if (second.X2 > rect.X2) rect.X2 = second.X2;
                    if (second.Y1 < rect.Y1) rect.Y1 = second.Y1;
                    if (second.Y2 > rect.Y2) rect.Y2 = second.Y2;
                }

                pos = View.Model2View(_selected[0].Position);
                leftDown = View.Model2View(rect.X1, rect.Y1);
                rightTop = View.Model2View(rect.X2, rect.Y2);
            }

            SelectedWallEditorAnimator.WallSide wallSide = SelectedWallEditorAnimator.WallSide.None;

            // No wall-line building while a drag is in progress.
            if (_moving) {
                canMakeWall = false;
            }

            if (canMakeWall) {
                wallSide = _wallLineCanCreate(_selected[0].Building, _selected[0].Position);
                if (wallSide == SelectedWallEditorAnimator.WallSide.None) canMakeWall = false;
            }

            if (_arrows == null) {
                _arrows = CreateArrows();
            }
            // The move arrows hide when nothing is selected or while the wall-line builder is
            // shown.
            _arrows.Disabled = !enable || canMakeWall;
            _arrows.UpdatePosition(pos, leftDown, rightTop, _lastArrowKey != key);

            if (_wallBuilderArrows == null) {
                _wallBuilderArrows = CreateWallArrows();
            }
            _wallBuilderArrows.UpdatePosition(pos, wallSide, _lastArrowKey != key);
            if (canMakeWall) {
                _actionButtons.ShowWallLineBuildTip();
            }

            _lastArrowKey = key;
        }

        /// <summary>
        /// Instantiates the arrow prefab under _root at a fixed local height and returns its
        /// animator component.
        /// </summary>
        private SelectedBuildingArrowAnimator CreateArrows()
        {
            GameObject obj = UnityEngine.Object.Instantiate(Share.PrefabLinks.Buildings.ArrowPrefab);
            obj.transform.SetParent(_root, false);
            obj.transform.localPosition = new Vector3(0, 0.3f, 0);

            return obj.GetComponent<SelectedBuildingArrowAnimator>();
        }

        /// <summary>
        /// Does the same as CreateArrows, but for the wall-line builder prefab.
        /// </summary>
        private SelectedWallEditorAnimator CreateWallArrows()
        {
            GameObject obj = UnityEngine.Object.Instantiate(Share.PrefabLinks.Buildings.EditorWallsArrowPrefab);
            obj.transform.SetParent(_root, false);
            obj.transform.localPosition = new Vector3(0, 0.3f, 0);

            return obj.GetComponent<SelectedWallEditorAnimator>();
        }
    }
}
