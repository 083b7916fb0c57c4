/*
 * Drives an editing scene in which the player rearranges the buildings of a city into a draft
 * layout and then saves or applies it. A Layout copy in _current holds the draft positions, tower
 * modes and removals, while Share.City stays the source of the real buildings and obstacles. Edits
 * change _current and then call SyncCity, which rebuilds one component container per shown
 * building or obstacle through a mark-and-sweep over _containers using _tmpSync. Input is routed
 * through CreateInputState to selection, moving, removal, wall-line drawing or camera panning.
 * Overlap tests share a FindOverlap index that is rebuilt at most once per frame, and the draft is
 * autosaved to layout slot 0.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.ObstacleQuests;
using BelriNex.Unity.Game.UserScenes;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Home {
    public class BaseEditorScene : SceneWithBundles, IUserScene {
        /// <summary>
        /// Fixed order in which WallLineCanCreate probes the four neighbours of a wall; the results
        /// are OR-ed into one WallSide value.
        /// </summary>
        private static readonly SelectedWallEditorAnimator.WallSide[] WallSides = {
            SelectedWallEditorAnimator.WallSide.Left,
            SelectedWallEditorAnimator.WallSide.Right,
            SelectedWallEditorAnimator.WallSide.Up,
            SelectedWallEditorAnimator.WallSide.Down,
        };

        /// <summary>
        /// Size of one grid cell, used for single-wall rectangles in wall-line probing and
        /// placement.
        /// </summary>
        private static readonly FSize FSizeOne = new FSize(1, 1);

        private readonly BaseEditorLayer _layer;
        /// <summary>
        /// Draft layout that every edit writes to; _savedLayout is the last copy sent to the
        /// server, and Save compares the two to skip sends when nothing changed.
        /// </summary>
        private Layout _current;
        private float _lastSave;
        private Layout _savedLayout;

        /// <summary>
        /// One container per shown city object, holding its model component plus optional turret,
        /// mode, island or progress components; list position is also the index into _tmpSync.
        /// </summary>
        private readonly IList<Container<IComponent>> _containers;
        private readonly GameObject _buildingsLayer;
        private readonly SelectedBuildingEditor _selected;

        /// <summary>
        /// Mark flags for SyncCity, indexed by container position; FindOrCreateContainer writes at
        /// index _containers.Count, so this size caps how many containers can be marked.
        /// </summary>
        private readonly bool[] _tmpSync = new bool[2048];
        private readonly PoolManager _effectsPool;
        private readonly PoolManager.PoolOne _iconPoolAddResource;
        private readonly PoolManager.PoolOne _iconPoolProgressbar;
        private readonly BuildingsGridContainer _buildingsGrid;
        /// <summary>
        /// Reused buffer filled by GetAllOf in Update so the per-frame loop does not allocate a
        /// list for each container.
        /// </summary>
        private readonly IList<IUpdatableComponent> _tempUpdateComponent = new List<IUpdatableComponent>();
        /// <summary>
        /// Overlap index sized to the city minus two cells, refilled lazily by IsOverlap once per
        /// frame.
        /// </summary>
        private readonly FindOverlap _findOverlap;

        private bool _lastRemoveMode;
        private MoveBaseArrows _moveBaseArrows;
        private InputWallLineBuilder _wallLineBuilder;
        private bool _firstSync;
        /// <summary>
        /// Frame number of the last FindOverlap rebuild; setting it to 0 forces the next IsOverlap
        /// call to rebuild.
        /// </summary>
        private int _lastFindOverlapFrame;
        /// <summary>
        /// Shared buffer for GetAllOf calls; AllComponentForCityObject and BuildingChanged both
        /// refill it, so an enumeration of that property must finish before another user refills
        /// the buffer.
        /// </summary>
        private readonly List<IComponentForCityObject> _tmpCityObject = new List<IComponentForCityObject>();
        /// <summary>
        /// Pool of walls WallLineBuilderCreate may place: earlier line walls first, then unplaced
        /// walls of the same type and level.
        /// </summary>
        private readonly List<Building> _freeWalls = new List<Building>(64);


        public BaseEditorScene()
            : base("BaseEditor", BackingSceneMode.Generate) {
            // Parent object for all building, island and obstacle models created in AddBuilding
            // and AddStaticObstacle.
            _buildingsLayer = CreateSubGameObject("Buildings", null);
            _containers = new List<Container<IComponent>>();

            _layer = InstantiateLayer<BaseEditorLayer>(Share.UiLayerManager, LayerUiMode.Base);
            // Hands the UI layer its callbacks; the buttons then act on the draft only through
            // these methods.
            _layer.Init(OnRemoveAll, OnApplyAsc, Save, OnLater, OnCopyBase, EnableMoveBaseArrows,
                OnBuildingClick, OnBuildingDrag);
            _layer.ActionButtons.OnBuildingAction += ActionButtonsOnOnBuildingAction;

            var iconsLayer = Share.UiLayerManager.CreateEmptyLayer("BaseEditorIconsOverBuildings",
                LayerUiMode.Background);
            RegisterLayer(iconsLayer);
            var iconsPoolManager = new PoolManager(iconsLayer.transform);
            // Pools for floating icons: reward pop-ups from ShowResourceCollectEffect and progress
            // bars from SyncProgress.
            _iconPoolAddResource = iconsPoolManager.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.AddResource));
            _iconPoolProgressbar = iconsPoolManager.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.BuildProgressbar));

            var effects = CreateSubGameObject("Effects", null);
            _effectsPool = new PoolManager(effects.transform);
            var citySize = Share.ConfigCity.Building.CitySize;
            // The overlap index is two cells smaller than the city in each dimension.
            _findOverlap = new FindOverlap(citySize.WidthInt - 2, citySize.HeightInt - 2);
            // The grid pulls components lazily through AllComponentForCityObject, so it sees
            // whatever containers exist at the time it queries.
            _buildingsGrid = new BuildingsGridContainer(new GridForBuildings(citySize, 2), AllComponentForCityObject);
            ((GridForBuildings) _buildingsGrid.Grid).Set(AllBuildings, Share.City.Obstacles);
            // Makes the neighbours controller treat walls as joined to a wall being moved, which
            // changes how connected wall models are drawn.
            _buildingsGrid.NeighborsController.ConnectWallsToMoving = true;

            // The selection helper does not touch the layout directly; it edits through the
            // delegates passed here (BuildingMover, TowerModeChanger, CanBuildingRemove,
            // WallLineCanCreate) and reads state through the two enumerations.
            _selected = new SelectedBuildingEditor(
                Root.transform, iconsLayer.transform, _layer.ActionButtons,
                _buildingsGrid,
                AllBuildings, AllWrongBuildings,
                GetObjectContainer,
                BuildingMover, TowerModeChanger, CanBuildingRemove,
                WallLineCanCreate
            );

            // Resubscribes city events whenever the user object is replaced while the scene is open.
            // AddUserEvents removes the handlers first, so repeated calls do not add duplicates.
            Share.Client.UserUpdated += OnUserUpdated;
        }

        protected override void Init() {
            HotkeysUtils.AddArrowsCameraMove(this);
        }

        /// <summary>
        /// Per-frame work that waits until asset bundles are ready: clearing the selection on a
        /// remove-mode toggle, ticking the selection, grid and updatable components, then
        /// autosaving.
        /// </summary>
        public override void Update() {
            base.Update();
            if (!CheckBundlesReady()) return;
            // Switching remove mode on or off drops the selection so an earlier selection cannot
            // be moved or acted on in the other mode.
            if (_lastRemoveMode != _layer.RemoveMode) {
                _lastRemoveMode = _layer.RemoveMode;
                _selected.SelectNone();
            }
            _selected.Update();
            _buildingsGrid.Update();
            for (var i = 0; i < _containers.Count; i++) {
                _containers[i].GetAllOf(_tempUpdateComponent);
                for (var j = 0; j < _tempUpdateComponent.Count; j++) {
                    _tempUpdateComponent[j].Update();
                }
            }
            // Autosave runs once 20 seconds of real time have passed since the last Save; Save
            // resets the timer even when there is nothing to send, so an unchanged draft is
            // checked again 20 seconds later.
            if (Time.realtimeSinceStartup - _lastSave > 20) Save();
        }

        public override void Scroll(float scroll) {
            Share.Graphics.Scroll(scroll);
        }

        /// <summary>
        /// Yields the editor wrapper of each building container (AddBuilding stores a
        /// BaseEditorObject in bm.Building), so positions come from the draft rather than the live
        /// city.
        /// </summary>
        public IEnumerable<IBuilding> AllBuildings {
            get {
                for (var i = 0; i < _containers.Count; i++) {
                    var bm = _containers[i].Get<BuildingModelComponent>();
                    if (bm != null) {
                        yield return bm.Building;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the draft rectangle of each building that IsOverlap reports as colliding; the
        /// selection helper uses these to mark misplaced buildings.
        /// </summary>
        public IEnumerable<FRect> AllWrongBuildings {
            get {
                for (var i = 0; i < _containers.Count; i++) {
                    var bm = _containers[i].Get<BuildingModelComponent>();
                    if (bm != null) {
                        var r = bm.Building.Rect();
                        if (IsOverlap(r, bm.OriginalBuilding as Building)) yield return r;
                    }
                }
            }
        }

        public IEnumerable<IComponentForCityObject> AllComponentForCityObject {
            get {
                for (var i = 0; i < _containers.Count; i++) {
                    var container = _containers[i];
                    container.GetAllOf(_tmpCityObject);
                    for (var j = 0; j < _tmpCityObject.Count; j++) {
                        yield return _tmpCityObject[j];
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: _firstSync is set before InitLayout so its SyncCity does the one-time
        /// grid update and bundle check, and city events are subscribed only after the containers
        /// exist.
        /// </summary>
        protected override void OnEnterSceneStack() {
            base.OnEnterSceneStack();
            _firstSync = true;
            var chat = Share.PrimaryScenes.Chat;
            if (chat.IsOn) chat.IsOn = false;
            chat.transform.SetAsLastSibling();
            InitLayout();
            AddUserEvents();
            // Restarts the autosave clock so the first autosave comes 20 seconds after entering.
            _lastSave = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Tears down everything built while open: event handlers, selection, any wall line in
        /// progress, cached building textures and all containers.
        /// </summary>
        protected override void OnExitSceneStack() {
            base.OnExitSceneStack();
            RemoveUserEvents();
            _selected.SelectNone();
            WallLineBuildingDone();
            BuildingRendererHelper.ClearBuildingTextureCache();
            BuildingRendererHelper.Disable();
            _containers.DestroyAll();
            _containers.Clear();
            _layer.Clear();
        }

        /// <summary>
        /// Back first clears a selection; only a second press with nothing selected saves and
        /// closes.
        /// </summary>
        protected override void BackButtonPressed() {
            if (_selected.HasSelected) _selected.SelectNone();
            else OnLater();
        }

        private void OnUserUpdated() {
            if (OnStack) AddUserEvents();
        }

        private void AddUserEvents() {
            RemoveUserEvents();
            Share.City.Buildings.Added += OnAddBuilding;
            Share.City.Buildings.Changed += BuildingChanged;
            Share.City.Obstacles.Added += AddStaticObstacle;
            Share.City.Obstacles.Changed += ObstacleChanged;
            Share.City.Obstacles.Removed += ObstacleRemoved;
        }

        private void RemoveUserEvents() {
            if (Share.City == null) return;
            Share.City.Buildings.Added -= OnAddBuilding;
            Share.City.Buildings.Changed -= BuildingChanged;
            Share.City.Obstacles.Added -= AddStaticObstacle;
            Share.City.Obstacles.Changed -= ObstacleChanged;
            Share.City.Obstacles.Removed -= ObstacleRemoved;
        }

        /// <summary>
        /// Uses layout slot 0; with no stored layouts, or an empty one, the draft starts as a copy
        /// of the current city.
        /// </summary>
        private void InitLayout() {
            if (Share.City.Layouts.Count == 0) {
                _current = new Layout();
                _current.CopyCity(Share.City);
            } else {
                _current = new Layout(Share.City.Layouts[0]);
                if (_current.Empty()) _current.CopyCity(Share.City);
            }

            // Taken before RemoveOnObstacles, so if that call drops buildings the draft no longer
            // equals _savedLayout and the next Save uploads the trimmed layout.
            _savedLayout = new Layout(_current);

            // Anything other than Success means some buildings were dropped from the draft, and
            // the player is warned.
            if (_current.RemoveOnObstacles(Share.ConfigCity, Share.City, true, true) != ChangeCityReply.Success) {
                MessageBoxLayer.Warning(LangUtils.Lang("EditMode.Warning.PartlyRemoved"));
            }
            SyncCity();
        }

        protected override void OnActivated() {
            base.OnActivated();
            Share.PrimaryScenes.Chat.Attach(this);
            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.Base);
            _selected.UpdateActions();
        }

        #region Ui callbacks

        private void OnLater() {
            _selected.SelectNone();
            Save();
            Close();
        }

        /// <summary>
        /// Sends the draft to slot 0 only when it differs from the last sent copy; _savedLayout is
        /// updated first, so the next comparison is made against what was just sent.
        /// </summary>
        private void Save() {
            _lastSave = Time.realtimeSinceStartup;
            if (_current.Equals(_savedLayout)) return;
            _savedLayout.CopyFrom(_current);
            Share.Client.City.UpdateLayout(0, _current);
        }

        private void OnApplyNow() {
            OnApply(true);
        }

        private void OnApplyAsc() {
            OnApply(false);
        }

        /// <summary>
        /// Apply is two-phase: the draft is uploaded to slot 0, and ApplyLayout with false gives a
        /// reply. On Success with doIt false only a confirmation is shown, whose OK runs
        /// OnApply(true), which checks again and then calls ApplyLayout with true. Each failure
        /// reply maps to its own warning, and an overlap also selects and centres the first wrong
        /// building.
        /// </summary>
        private void OnApply(bool doIt) {
            _selected.SelectNone();
            Share.Client.City.UpdateLayout(0, _current);
            var reply = Share.Client.City.ApplyLayout(0, false);
            string message = null;
            var isWarning = true;
            if (reply == ChangeCityReply.Success) {
                if (doIt) {
                    Share.Client.City.ApplyLayout(0, true);
                    Close();
                    // After the layout is applied the draft is reset and saved, so slot 0 holds
                    // the result of Reset whenever it differs from the last saved copy.
                    _current.Reset();
                    Save();
                    Share.PrimaryScenes.HomeScene.OnBaseChanged();
                    isWarning = false;
                    message = LangUtils.Lang("EditMode.Warning.Saved");
                } else {
                    MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("EditMode.Confirm.Apply"), OnApplyNow);
                }
            } else if (reply == ChangeCityReply.Overlap) {
                message = LangUtils.Lang("EditMode.Warning.Overlap");
                HighlightFirstWrongBuilding();
            } else if (reply == ChangeCityReply.InvalidCount || reply == ChangeCityReply.NotAvailable) {
                message = LangUtils.Lang("EditMode.Warning.InvalidCount");
            } else {
                message = LangUtils.Lang("EditMode.Warning.NeedReset");
            }
            if (message != null) {
                MessageBoxLayer.Warning(message, isWarning);
            }
        }

        /// <summary>
        /// Picks the first container in list order whose building IsOverlap reports as colliding,
        /// selects it and moves the camera to it.
        /// </summary>
        private void HighlightFirstWrongBuilding() {
            foreach (var container in _containers) {
                var bm = container.Get<BuildingModelComponent>();
                if (bm != null && IsOverlap(bm.Building.Rect(), bm.OriginalBuilding as Building)) {
                    _selected.SelectObject(bm.Building as BaseEditorObject);
                    _selected.CenterCameraToSelected();
                    return;
                }
            }
        }

        private void OnRemoveAll() {
            _current.Clear(Share.City);
            _selected.SelectNone();
            SyncCity();
        }

        private void OnCopyBase() {
            _current.CopyCity(Share.City);
            _selected.SelectNone();
            SyncCity();
        }

        /// <summary>
        /// Shifts the whole draft on a trial copy first: OutOfMap keeps the draft and warns,
        /// Success or Overlap commits the copy, and any other reply is dropped without a message.
        /// </summary>
        private void OnMove(int dx, int dy) {
            _selected.SelectNone();
            var test = new Layout(_current);
            test.Move(Share.City, dx, dy);
            var r = test.RemoveOnObstacles(Share.ConfigCity, Share.City, false);
            if (r == ChangeCityReply.OutOfMap) {
                MessageBoxLayer.Warning(LangUtils.Lang("EditMode.Warning.CantMoveBound"));
                return;
            }
            if (r == ChangeCityReply.Success || r == ChangeCityReply.Overlap) {
                _current.CopyFrom(test);
                SyncCity();
            }
        }
        
        /// <summary>
        /// Maps arrow sides to one-cell shifts, with Up as +1 on the model Y axis and Down as -1.
        /// </summary>
        private void OnMove(MoveBaseArrows.Side side) {
            switch (side) {
                case MoveBaseArrows.Side.Left:
                    OnMove(-1, 0);
                    break;
                case MoveBaseArrows.Side.Right:
                    OnMove(1, 0);
                    break;
                case MoveBaseArrows.Side.Up:
                    OnMove(0, 1);
                    break;
                case MoveBaseArrows.Side.Down:
                    OnMove(0, -1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("side", side, null);
            }
        }

        /// <summary>
        /// Dropping a dragged inventory item places a free building under the finger and hands
        /// input straight to the mover, so the same drag keeps moving it.
        /// </summary>
        private void OnBuildingDrag(int descId, int level, Vector2 screenPos) {
            var pos = Share.Graphics.Camera3D.ScreenToModel(screenPos);
            var b = AddNewBuilding(descId, level, pos);
            if (b == null) return;
            _selected.SelectObject(FindObject(b));
            // user has just pushed button somewhere in building panel, so I need to reset touches' states
            // not very good solution
            Share.UiEngine.ResetTouches();
            SetInputState(_selected.CreateMoverInputState(true));
        }

        /// <summary>
        /// A click on an inventory item places the building at FindPlaceForNewBuilding's choice and
        /// centres the camera on it.
        /// </summary>
        private void OnBuildingClick(int descId, int level, Vector2 screenPos) {
            var b = AddNewBuilding(descId, level, null);
            if (b == null) return;
            _selected.SelectObject(FindObject(b));
            _selected.CenterCameraToSelected();
        }

        /// <summary>
        /// Takes the first unplaced building with that description and level, places it at the
        /// given point or a found one (kept inside the base), and resyncs; returns null and logs an
        /// error when none is free.
        /// </summary>
        private Building AddNewBuilding(int descriptionId, int level, FVector? atPos) {
            var nb = FindFreeBuildingByDescriptionId(descriptionId, level);
            if (nb != null) {
                if (!atPos.HasValue) atPos = FindPlaceForNewBuilding(nb.Description);
                _current.SetPosition(nb, CorrectPositionInsideBase(atPos.Value, nb.Size));
                SyncCity();
            } else {
                Debug.LogError("Undefined free building with descId=" + descriptionId);
            }
            return nb;
        }

        /// <summary>
        /// Shifts the centre by the offset OutOfMapValue reports for the rectangle, so a rectangle
        /// that sticks out of the map is pulled back inside; a rectangle already inside keeps its
        /// centre when that offset is zero.
        /// </summary>
        private FVector CorrectPositionInsideBase(FVector center, FSize size) {
            var corr = Share.ConfigCity.Building.OutOfMapValue(FRect.FromCenterAndSize(center, size));
            return center - corr;
        }

        /// <summary>
        /// Chooses the input state for a new touch. In order: a touch on the wall-line handle
        /// starts line drawing, a hit move arrow shifts the base, a grave collects all graves,
        /// remove mode deletes a movable building or pans, a touch on an already selected movable
        /// building starts moving, and anything else becomes a click-to-select or camera drag.
        /// </summary>
        protected override IInputState CreateInputState(IList<Touch> touches) {
            var t = touches[0];
            if (t.Phase != TouchPhase.Ended) {
                Share.Graphics.Camera3D.StopMove();
            }
            var modelPos = Share.Graphics.Camera3D.ScreenToModel(t.Position);
            BaseEditorObject clickTo = null;
            // Any wall line still in progress is ended before the new touch is handled.
            WallLineBuildingDone();
            // A mouse touch with Finger above 0 skips object picking, so clickTo stays null and
            // the touch only reaches the remove-mode, camera or select branches.
            if (!t.ItsMouse || t.Finger <= 0) {
                if (!_layer.RemoveMode 
                    && _selected.IsClickToWallLineBuilder(t.Position)
                    ) {
                    var firstBuilding = _selected.FirstBuilding;
                    _wallLineBuilder = new InputWallLineBuilder(t, _current.GetPosition(firstBuilding), firstBuilding, WallLineBuilderCreate, WallLineBuilderOnDone);
                    _selected.SelectNone();
                    _layer.WallLineBuildMode = true;
                    return _wallLineBuilder;
                }
                // Colliders of the selected building are tested first, so it wins over other
                // models under the same point.
                var collider = _selected.ScreenToSelectedBuildingCollider(t.Position);
                if (collider == null) collider = Share.Graphics.Camera3D.ScreenToCollider(t.Position);
                if (collider != null) {
                    if (_moveBaseArrows != null) {
                        var arrow = _moveBaseArrows.IsClickToArrow(collider);
                        if (arrow != MoveBaseArrows.Side.None) {
                            OnMove(arrow);
                            return null;
                        }
                    }
                    // The collider sits on a child of the model, so its parent object is the one
                    // matched against container models.
                    clickTo = FindObjectByModel(collider.transform.parent.gameObject);
                }
                // Without a collider hit, the point falls back to the selection near the point,
                // then to an obstacle rectangle, then to the draft building at that cell.
                if (clickTo == null) {
                    clickTo = _selected.GetSelectedObjectNearPosition(modelPos);
                    if (clickTo == null) {
                        var obstacle = ObstacleAt(modelPos);
                        clickTo = obstacle == null
                            ? FindObject(_current.At(Share.City, modelPos))
                            : FindObject(obstacle);
                    }
                }
                if (clickTo != null && clickTo.OriginalObject is Obstacle && ((Obstacle) clickTo.OriginalObject).IsGrave) {
                    CollectAllGraves(clickTo.OriginalObject);
                    return null;
                }
            }

            if (_layer.RemoveMode) {
                _selected.SelectNone();
                if (clickTo != null && clickTo.Building != null) {
                    if (_current.Moveable(clickTo.Building)) {
                        _current.Remove(clickTo.Building.Index);
                        SyncCity();
                    }
                    return null;
                }
                return Share.Graphics.MakeCameraMover();
            }

            if (clickTo != null && _selected.ObjectSelected(clickTo)
                && clickTo.Building != null && _current.Moveable(clickTo.Building)) {
                return _selected.CreateMoverInputState();
            }

            // clickTo is captured by the lambda, so a tap without a drag selects the object found
            // at touch start, while a drag pans the camera.
            Action<Vector2> onClick = p => _selected.SelectObject(clickTo);
            return new InputStateSwitcher(this, onClick, Share.Graphics.MakeCameraMover(onClick));
        }

        private Obstacle ObstacleAt(FVector position) {
            foreach (var obstacle in Share.City.Obstacles) {
                if (obstacle.Rect.Contains(position)) return obstacle;
            }
            return null;
        }

        /// <summary>
        /// Shows a reward pop-up for every grave, then collects them through the
        /// dry-run-then-commit pair of CollectGraves calls; the pop-ups are shown whatever the
        /// reply.
        /// </summary>
        private void CollectAllGraves(ICityObject clickTo = null) {
            foreach (var obstacle in Share.City.Obstacles) {
                if (!obstacle.IsGrave) continue;
                ShowResourceCollectEffect(obstacle.Description.RewardResource,
                        obstacle.Description.Rewards[0].Count, View.Model2View(obstacle.Position));
            }
            var r = Share.CityService.CollectGraves(false);
            if (r == ChangeCityReply.Success) {
                Share.CityService.CollectGraves(true);
            }
            // explicit sync city process on Removed obstacle callback
            SyncCity();
        }

        /// <summary>
        /// Zero or negative amounts show nothing; the particle effect is optional per resource, but
        /// the "+count" icon always appears, raised 1.5 units above the object.
        /// </summary>
        private void ShowResourceCollectEffect(ResourceId resourceId, int count, Vector3 unityPosition) {
            if (count <= 0) return;
            var effectPrefab = Share.PrefabLinks.GetResourceCollectEffect(resourceId);
            GameObject effect;
            if (effectPrefab != null) {
                effect = _effectsPool.GetFromPool(effectPrefab);
                effect.transform.position = unityPosition;
            }
            var icon = _iconPoolAddResource.GetPooledObject();
            var animator = icon.Model.GetComponent<AddResources>();
            unityPosition.y = unityPosition.y + 1.5f;
            animator.StartAnimation(resourceId, "+" + count, unityPosition, icon);
        }

        /// <summary>
        /// Creates the move-arrows object once on enable and destroys it on disable;
        /// CreateInputState tests arrows only while _moveBaseArrows is set.
        /// </summary>
        private void EnableMoveBaseArrows(bool enable) {
            if (enable) {
                if (_moveBaseArrows == null) {
                    var arrowsObj = UnityEngine.Object.Instantiate(Share.PrefabLinks.Buildings.EditorMoveBaseArrowPrefab);
                    arrowsObj.transform.SetParent(Root.transform, false);
                    _moveBaseArrows = arrowsObj.GetComponent<MoveBaseArrows>();
                }
            } else {
                if (_moveBaseArrows != null) {
                    UnityEngine.Object.Destroy(_moveBaseArrows.gameObject);
                    _moveBaseArrows = null;
                }
            }
        }

        #endregion

        #region Sync city

        /// <summary>
        /// Rebuilds the shown objects from the draft with a mark-and-sweep: flags are cleared,
        /// every obstacle and every placed building marks or creates its container, then unmarked
        /// containers are destroyed. Buildings not placed in the draft mark nothing, so their old
        /// models are removed here.
        /// </summary>
        private void SyncCity() {
            WallLineBuildingDone();
            FullUpdateInventory();
            // Clears every flag, not just the used ones, so marks left by event handlers since the
            // last sync cannot keep a stale container alive.
            for (var i = 0; i < _tmpSync.Length; i++) _tmpSync[i] = false;
            foreach (var o in Share.City.Obstacles) {
                AddStaticObstacle(o);
            }
            foreach (var b in Share.City.Buildings) {
                AddBuilding(b);
            }
            var count = _containers.Count;
            // Walks backwards so RemoveAt does not shift the positions of containers not yet
            // checked, which still line up with their _tmpSync flags.
            for (var i = count - 1; i >= 0; i--) {
                if (_tmpSync[i]) continue;
                _containers[i].DestroyAll();
                _containers.RemoveAt(i);
            }
            _buildingsGrid.Grid.Recreate(true);
            _selected.UpdateActions();
            // On the first sync after entering, the grid is updated at once and bundle loading is
            // checked, so models are ready before the first Update.
            if (_firstSync) {
                _firstSync = false;
                _buildingsGrid.Update();
                CheckBundlesLoaded();
            }
        }

        private void FullUpdateInventory() {
            // Refreshes the building panel with what the draft leaves unplaced.
            _layer.UpdateInventory(_current.Left(Share.City.Buildings));
        }

        private void OnAddBuilding(Building building) {
            AddBuilding(building);
            _buildingsGrid.Grid.Recreate(true);
        }

        /// <summary>
        /// Unplaced buildings get no container. A new container receives the model, then optional
        /// turret, mode and island components, each added only when its Create returns something,
        /// as CheckedAdd suggests; an existing one only refreshes its modes.
        /// </summary>
        private void AddBuilding(Building building) {
            if (!_current.Positioned(building.Index)) {
                return;
            }

            Container<IComponent> cc;
            if (!FindOrCreateContainer(building, out cc)) {
                var m3d = new BaseEditorObject(building, _current);
                
                var bmc = new BuildingModelComponent(building, false, _buildingsGrid.NeighborsController);
                cc.Add(bmc);
                bmc.Root.transform.SetParent(_buildingsLayer.transform, false);
                bmc.Building = m3d;
                var turret = cc.CheckedAdd(HomeTurretComponent.Create(building, bmc, this));
                // The mode component is built from the editor wrapper and the turret, so tower
                // modes come from the draft layout.
                cc.CheckedAdd(BuildingWithModeComponentBase.Create(m3d, bmc, turret));
                var island = cc.CheckedAdd(IslandModelComponent.Create(m3d, _buildingsGrid.NeighborsController));
                if (island != null) {
                    island.Root.transform.SetParent(_buildingsLayer.transform, false);
                }
            } else {
                UpdateModes(cc);
            }
        }

        /// <summary>
        /// Removes the container of one building without a full SyncCity; WallLineBuilderCreate
        /// uses it for line walls no longer placed.
        /// </summary>
        private void DeleteBuilding(Building building) {
            var containerIndex = GetContainerIndex(building);
            if (containerIndex >= 0) {
                _containers[containerIndex].DestroyAll();
                _containers.RemoveAt(containerIndex);
            }
            _buildingsGrid.Grid.Recreate(true);
        }

        /// <summary>
        /// Reacts to live city changes by making each city-object component of that building reload
        /// its model; buildings without a container are ignored.
        /// </summary>
        private void BuildingChanged(Building building, BuildingChangeReason reason) {
            var containerIndex = GetContainerIndex(building);
            if (containerIndex < 0) return;
            var container = _containers[containerIndex];
            container.GetAllOf(_tmpCityObject);
            for (var i = 0; i < _tmpCityObject.Count; i++) {
                _tmpCityObject[i].UpdateModel();
            }
        }

        /// <summary>
        /// Flying obstacles are never shown or tested for overlap here. A new obstacle container
        /// gets a model wrapped in a BaseEditorObject, and the progress bar is then brought in line
        /// with the obstacle's state.
        /// </summary>
        private void AddStaticObstacle(Obstacle obstacle) {
            if (obstacle.IsFlyingObstacle()) {
                return;
            }
            Container<IComponent> container;
            if (!FindOrCreateContainer(obstacle, out container)) {
                var m3d = new BaseEditorObject(obstacle, _current);
                var smc = container.Add(new ObstacleModelComponent(m3d, obstacle.Description, false, _buildingsGrid.NeighborsController));
                smc.Root.transform.SetParent(_buildingsLayer.transform, false);
            }
            SyncProgress(container, obstacle);
        }

        private void ObstacleChanged(Obstacle obstacle) {
            if (obstacle.IsFlyingObstacle()) {
                return;
            }
            Container<IComponent> container;
            if (FindOrCreateContainer(obstacle, out container)) {
                SyncProgress(container, obstacle);
            }
            // A change to the selected obstacle refreshes the action buttons, since available
            // actions can depend on its state.
            if (_selected.ObjectSelected(obstacle)) _selected.UpdateActions();
        }

        /// <summary>
        /// The selection is cleared first so the buttons no longer point at the removed obstacle,
        /// then its container is dropped and the grid rebuilt.
        /// </summary>
        private void ObstacleRemoved(Obstacle obstacle, DateTime when, Cost reward) {
            if (_selected.ObjectSelected(obstacle)) {
                _selected.SelectNone();
            }
            Container<IComponent> container;
            if (FindOrCreateContainer(obstacle, out container)) {
                // A reward pop-up appears only for a positive amount.
                if (reward.Value > 0) {
                    ShowResourceCollectEffect(reward.Resource, reward.Value, View.Model2View(obstacle.Position));
                }
                _containers.Remove(container);
                container.DestroyAll();
                _selected.UpdateActions();
                _buildingsGrid.Grid.Recreate(true);
            }
        }

        /// <summary>
        /// Adds or removes the progress bar only when its presence differs from InCollectProgress,
        /// so repeated calls make no change.
        /// </summary>
        private void SyncProgress(Container<IComponent> container, Obstacle obstacle) {
            var progressComponent = container.Get<ProgressComponent>();
            var needProgress = obstacle.InCollectProgress();
            if (needProgress != (progressComponent != null)) {
                if (needProgress) {
                    container.Add(new ProgressComponent(container.Get<I3DModelComponent>().Root, obstacle,
                        _iconPoolProgressbar.GetPooledObject()));
                } else {
                    container.Remove(progressComponent, true);
                }
            }
        }

        #endregion

        #region Editors

        /// <summary>
        /// Finds the container of an editor object by comparing model components against either the
        /// original city object or the wrapper itself; returns null when none matches.
        /// </summary>
        private Container<IComponent> GetObjectContainer(BaseEditorObject selectedObject) {
            var originalObject = selectedObject.OriginalObject;
            for (var i = 0; i < _containers.Count; i++) {
                var container = _containers[i];
                var cityObject = container.Get<IComponentForCityObject>();
                if (cityObject == null) continue;
                if ((cityObject is BuildingModelComponent && (((BuildingModelComponent) cityObject).Building == originalObject ||
                     ((BuildingModelComponent) cityObject).Building == selectedObject))
                    || (cityObject is ObstacleModelComponent 
                        && ((ObstacleModelComponent) cityObject).Obstacle == originalObject)) {
                    return container;
                }
            }
            return null;
        }

        #region Tower

        /// <summary>
        /// Returns false for anything that is not a tower. For a tower the mode is written to the
        /// draft only when it differs, and the mode components are always refreshed.
        /// </summary>
        private bool TowerModeChanger(BaseEditorObject obj, int mode) {
            var b = obj.Building as TowerBuilding;
            if (b == null) return false;
            if (_current.Modes.GetOrDefault(b.Index) != mode) _current.ChangeMode(b.Index, mode);
            UpdateModes(GetObjectContainer(obj));
            return true;
        }

        private void UpdateModes(Container<IComponent> container) {
            if (container == null) return;
            foreach (var mode in container.AllOf<BuildingWithModeComponentBase>()) {
                mode.UpdateMode();
            }
        }

        #endregion

        #region Mover

        /// <summary>
        /// Clamps the wanted centre inside the base and writes it into the draft even when it
        /// collides; the return value tells the mover whether the new rectangle is free. A real
        /// position change resets the overlap frame so IsOverlap rebuilds with the new position.
        /// </summary>
        private bool BuildingMover(BaseEditorObject obj, FVector newPosition) {
            var building = obj.Building;
            if (building == null) return false;
            newPosition = CorrectPositionInsideBase(newPosition, building.Size);
            if (_current.GetPosition(building) != newPosition) {
                _current.SetPosition(building, newPosition);
                _lastFindOverlapFrame = 0;
            }
            var canMove = !IsOverlap(FRect.FromCenterAndSize(newPosition, building.Size), building);
            return canMove;
        }

        /// <summary>
        /// The index holds every placed building at its draft position and every non-flying
        /// obstacle, and is rebuilt at most once per frame; in frame 100 the first call refills it
        /// and later calls reuse it. Building ids carry 0x10000000 and obstacle ids 0x20000000, so
        /// for indexes below 0x10000000 a building and an obstacle with the same Index stay apart.
        /// </summary>
        private bool IsOverlap(FRect rect, Building ignoreBuilding) {
            if (_lastFindOverlapFrame != Time.frameCount) {
                _lastFindOverlapFrame = Time.frameCount;
                _findOverlap.Clear();
                foreach (var b in Share.City.Buildings) {
                    if (!_current.Positioned(b.Index)) continue;
                    var r = FRect.FromCenterAndSize(_current.GetPosition(b), b.Size);
                    var id = 0x10000000 | b.Index;
                    _findOverlap.Add(id, r.X1.IntValue, r.Y1.IntValue, r.X2.IntValue, r.Y2.IntValue);
                }
                foreach (var o in Share.City.Obstacles) {
                    if (o.IsFlyingObstacle()) continue;
                    var r = o.Rect;
                    var id = 0x20000000 | o.Index;
                    _findOverlap.Add(id, r.X1.IntValue, r.Y1.IntValue, r.X2.IntValue, r.Y2.IntValue);
                }
            }
            // With a building given, its own stored entry is tested against the rest, so the rect
            // argument counts only for the edge test at the end; without one, any occupant inside
            // rect counts.
            if (ignoreBuilding != null) {
                var id = 0x10000000 | ignoreBuilding.Index;
                if (_findOverlap.IsOverlap(id)) {
                    return true;
                }
            } else if (_findOverlap.IsBusy(rect.X1.IntValue, rect.Y1.IntValue, rect.X2.IntValue, rect.Y2.IntValue) != 0) {
                return true;
            }

            // считаем строения за границей карты (в двух клетках, скрытых туманом) тоже наложением
            // граничат ли они с игровой клеткой или только стоят в неигровом тумане - неважно
            return rect.X1 < 2 || rect.Y1 < 2;
        }

        #endregion

        #region Find containers and building objects

        /// <summary>
        /// Matches on the original city building, not the editor wrapper; returns -1 when no
        /// container holds it.
        /// </summary>
        private int GetContainerIndex(Building building) {
            for (var i = 0; i < _containers.Count; i++) {
                var container = _containers[i];
                var bmc = container.Get<BuildingModelComponent>();
                if (bmc != null && bmc.OriginalBuilding == building) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Marks the found container for SyncCity, or appends a new empty container and marks its
        /// new position; returns true only when it already existed.
        /// </summary>
        private bool FindOrCreateContainer(Building building, out Container<IComponent> container) {
            var index = GetContainerIndex(building);
            if (index >= 0) {
                _tmpSync[index] = true;
                container = _containers[index];
                return true;
            }
            _tmpSync[_containers.Count] = true;
            container = new Container<IComponent>();
            _containers.Add(container);
            return false;
        }

        /// <summary>
        /// Same contract as the building version, but an obstacle matches either directly or
        /// through the BaseEditorObject wrapper held by its model component.
        /// </summary>
        private bool FindOrCreateContainer(Obstacle obstacle, out Container<IComponent> container) {
            for (var i = 0; i < _containers.Count; i++) {
                var cont = _containers[i];
                var ocmc = cont.Get<ObstacleModelComponent>();
                if (ocmc == null) continue;
                if (ocmc.Obstacle == obstacle ||
                    ocmc.CityObject is BaseEditorObject &&
                    ((BaseEditorObject) ocmc.CityObject).OriginalObject == obstacle) {
                    _tmpSync[i] = true;
                    container = cont;
                    return true;
                }
            }
            _tmpSync[_containers.Count] = true;
            container = new Container<IComponent>();
            _containers.Add(container);
            return false;
        }

        #endregion

        #region New building

        /// <summary>
        /// Walls and traps first try to continue the selected wall line. Otherwise the search
        /// starts from the point under the camera centre, rounded, or from the HQ when that gives
        /// zero. The nearest free spot to the starting point is then chosen.
        /// </summary>
        private FVector FindPlaceForNewBuilding(ICityObjectDescription description) {
            var pos = FVector.Zero;
            var angle = Rotation.R0;
            var buildingDesc = description as BuildingDescription;
            if (buildingDesc != null && (buildingDesc.IsWall || buildingDesc.IsTrap)) {
                var size = description.Size(angle);
                var goodPlace = FindGoodPlaceForNextWall(size);
                if (goodPlace != null && !IsOverlap(FRect.FromCenterAndSize(goodPlace.Value, size), null)) {
                    return goodPlace.Value;
                }
            }

            if (Share.Graphics.Camera3D != null) {
                var camPos = CameraUtils.ProjectCenterToPlane(Share.Graphics.Camera3D.CameraRaw);
                if (camPos != Vector3.zero) {
                    pos = View.View2Model(camPos).Round();
                    // An odd width moves the centre half a cell so the edges land on whole cells:
                    // width 3 with a rounded centre x = 10 gives 9.5, spanning 8 to 11.
                    if ((description.Width.ToInt() & 1) != 0)
                        pos -= FVector.Half;
                }
            }
            if (pos == FVector.Zero) {
                pos = Share.City.Buildings.Hq().Position;
            }
            return FindNearFreePlace(description, angle, pos);
        }

        /// <summary>
        /// When the previous selection is the same wall type and lies in line with the first, the
        /// search starts one wall size further along that line. Example: previous at (10,5), first
        /// at (11,5), size 1x1 gives delta (1,0) and start point (12,5). A diagonal delta leaves
        /// the start at the first wall.
        /// </summary>
        private FVector? FindGoodPlaceForNextWall(FSize size) {
            var firstSelected = _selected.First;
            if (firstSelected == null) return null;
            var pre = _selected.PredSelected;
            FVector? startPoint = null;
            if (pre != null && pre.DescriptionId == firstSelected.DescriptionId) {
                var delta = firstSelected.Position - pre.Position;
                if (delta.X * delta.Y == 0) {
                    if (delta.X != 0) {
                        delta.X = delta.X < 0 ? size.Width * -1 : size.Width;
                    }
                    if (delta.Y != 0) {
                        delta.Y = delta.Y < 0 ? size.Height * -1 : size.Height;
                    }
                    startPoint = firstSelected.Position + delta;
                }
            }
            var pos = WallUtils.FindGoodPlaceForNextWall(_buildingsGrid.Grid, (startPoint ?? firstSelected.Position).ToVector(), firstSelected.Position.ToVector());
            // The helper's result is turned into a centre by adding half the size.
            return pos == null ? null : (FVector?)new FVector(pos.Value.X + size.Width / 2, pos.Value.Y + size.Height / 2);
        }

        /// <summary>
        /// Scans every whole-cell centre that keeps the rectangle inside the city, collects the
        /// free ones and falls back to the city centre when none exists. Free spots are shuffled so
        /// equal distances come in random order, sorted by SDistanceTo256 to pos, and one of the
        /// six nearest is picked at random. With 3 free spots, the pick is among all 3.
        /// </summary>
        public FVector FindNearFreePlace(ICityObjectDescription description, Rotation rotation, FVector pos) {
            var size = description.Size(rotation);
            var halfSize = size / 2;
            var citySize = Share.ConfigCity.Building.CitySize;

            var freeAreas = new List<FVector>();
            var step = (FInt) 1;

            var p = new FVector {X = halfSize.Width};
            for (; p.X < citySize.Width - halfSize.Width; p.X += step) {
                p.Y = halfSize.Height;
                for (; p.Y < citySize.Height - halfSize.Height; p.Y += step) {
                    var r = FRect.FromCenterAndSize(p, size);
                    if (!IsOverlap(r, null)) {
                        freeAreas.Add(p);
                    }
                }
            }
            if (freeAreas.Count == 0) return new FVector(citySize.Width / 2, citySize.Height / 2);
            freeAreas.Shuffle();
            freeAreas.Sort((p1, p2) => p1.SDistanceTo256(pos) - p2.SDistanceTo256(pos));

            var count = Mathf.Min(6, freeAreas.Count);
            // Random.Range with integer bounds excludes the upper bound, so the index is between 0
            // and count - 1.
            var result = freeAreas[UnityEngine.Random.Range(0, count)];
            return result;
        }

        #endregion

        #region Action buttons

        private void ActionButtonsOnOnBuildingAction(BuildingActionType action) {
            switch (action) {
                case BuildingActionType.Info:
                    ActionInfo(_selected.FirstBuilding);
                    break;
                case BuildingActionType.SelectLine:
                    _selected.ActionSelectLine();
                    break;
                case BuildingActionType.XBowMode:
                    _selected.ActionXBowMode();
                    break;
                case BuildingActionType.Rotate:
                case BuildingActionType.RotateLine:
                    _selected.ActionRotate();
                    break;
                case BuildingActionType.EditorDelete:
                    ActionDelete();
                    break;
                case BuildingActionType.Immediate:
                    ActionImmediate();
                    break;
                case BuildingActionType.RemoveObstacle:
                    ActionRemoveObstacle();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("action", action, null);
            }
        }

        private void ActionInfo(Building building) {
            if (building == null) return;
            Share.PrimaryScenes.ShowBuildingInfo(building);
        }

        /// <summary>
        /// Every selected placed building is checked first; a non-removable one shows a warning
        /// each time it is found, and only removable ones are deleted after the selection is
        /// cleared.
        /// </summary>
        private void ActionDelete() {
            var toDelete = new List<int>();
            foreach (var building in Share.City.Buildings) {
                if (_current.Positioned(building) && _selected.ObjectSelected(building)) {
                    if (CanBuildingRemove(building)) {
                        toDelete.Add(building.Index);
                    } else {
                        MessageBoxLayer.Warning(LangUtils.Lang("EditMode.Warning.RemoveStatic"));
                    }
                }
            }
            if (toDelete.Count <= 0) return;
            _selected.SelectNone();
            foreach (var d in toDelete) {
                _current.Remove(d);
            }
            SyncCity();
        }

        /// <summary>
        /// Graves are collected all at once, quest obstacles are refused with a log entry, and
        /// other obstacles go through a removal call with false followed, only on Success, by one
        /// with true. On failure a dialog is shown that gets this method as its retry callback.
        /// </summary>
        private void ActionRemoveObstacle() {
            if (_selected.First == null || !(_selected.First.OriginalObject is Obstacle)) return;
            var obstacle = (Obstacle) _selected.First.OriginalObject;
            if (obstacle.IsGrave) {
                _selected.SelectNone();
                CollectAllGraves();
                return;
            }
            if (ObstacleQuestsController.IsObstacleQuest(obstacle.DescriptionId)) {
                Debug.LogError("Delete quest obstacle " + obstacle);
                return;
            }
            var c = Share.CityService.RemoveObstacle(obstacle.Index, false);
            if (c == ChangeCityReply.Success) {
                StatisticUtils.RemoveObstacle(obstacle);
                Share.CityService.RemoveObstacle(obstacle.Index, true);
                _selected.UpdateActions();
            } else {
                MessageBoxLayer.ShowCantRemoveObstacle(obstacle, ActionRemoveObstacle);
            }
        }

        /// <summary>
        /// Free completion runs at once; a cost first needs confirmation, and the dialog gets
        /// GetImmediateCost as a delegate so it can ask for the cost again, with the building's or
        /// the obstacle's description as the subject.
        /// </summary>
        private void ActionImmediate() {
            var worker = _selected.FirstWorker;
            if (worker == null || !worker.ImmediateCompleteAvailable || _selected.First == null) return;
            if (GetImmediateCost() == 0) {
                DoActionImmediate();
            } else if (_selected.FirstBuilding != null) {
                MessageBoxLayer.ShowConfirmImmediate(_selected.First.Description, GetImmediateCost, DoActionImmediate);
            } else if (_selected.First.OriginalObject is Obstacle) {
                MessageBoxLayer.ShowConfirmImmediate(
                    (_selected.First.OriginalObject as Obstacle).Description, GetImmediateCost, DoActionImmediate);
            }
        }

        private int GetImmediateCost() {
            var worker = _selected.FirstWorker;
            return worker == null ? 0 : worker.ImmediateCompleteCost().Value;
        }

        private bool CanBuildingRemove(Building building) {
            return _current.Moveable(building);
        }

        /// <summary>
        /// Completes the worker's job on the first selected building, or else on the first selected
        /// obstacle, using the worker owner's index for that object.
        /// </summary>
        private void DoActionImmediate() {
            var worker = _selected.FirstWorker;
            if (worker == null) return;
            var buildingForWorker = _selected.FirstBuilding;
            var obstacleForWorker = _selected.First.OriginalObject as Obstacle;
            if (buildingForWorker != null) {
                Share.CityService.ImmediateBuild(worker.Owner.FindIndex(buildingForWorker), true);
            } else if (obstacleForWorker != null) {
                Share.CityService.ImmediateBuild(worker.Owner.FindIndex(obstacleForWorker), true);
            }
        }

        /// <summary>
        /// Returns the first match in city order that the draft has not placed, or null.
        /// </summary>
        private Building FindFreeBuildingByDescriptionId(int descriptionId, int level) {
            foreach (var b in Share.City.Buildings) {
                if (b.DescriptionId == descriptionId && b.Level == level && !_current.Positioned(b)) {
                    return b;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Turns a city object or editor object into the editor wrapper shown in the scene; returns
        /// null when no container holds it.
        /// </summary>
        private BaseEditorObject FindObject(ICityObject obj) {
            if (obj is BaseEditorObject) return (BaseEditorObject) obj;
            if (obj != null) {
                for (var i = 0; i < _containers.Count; i++) {
                    var container = _containers[i];
                    var bmc = container.Get<BuildingModelComponent>();
                    if (bmc != null) {
                        if (bmc.Building == obj || bmc.OriginalBuilding == obj) return bmc.Building as BaseEditorObject;
                    } else {
                        var ocmc = container.Get<ObstacleModelComponent>();
                        if (ocmc != null) {
                            var cityObject = ocmc.CityObject as BaseEditorObject;
                            if (cityObject != null) {
                                if (cityObject == obj || cityObject.OriginalObject == obj) return cityObject;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the editor object whose model is the given GameObject; used to turn a raycast hit
        /// into a selectable object.
        /// </summary>
        private BaseEditorObject FindObjectByModel(GameObject obj) {
            if (obj != null) {
                for (var i = 0; i < _containers.Count; i++) {
                    var container = _containers[i];
                    var bmc = container.Get<BuildingModelComponent>();
                    if (bmc != null) {
                        if (bmc.Model == obj) return bmc.Building as BaseEditorObject;
                    } else {
                        var ocmc = container.Get<ObstacleModelComponent>();
                        if (ocmc != null && ocmc.Model == obj) {
                            return ocmc.CityObject as BaseEditorObject;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region SceneState

        public CityNavigationMap NavigationMap {
            get { return null; }
        }

        public FVector BuildingsMassCenter() {
            return Share.City.Buildings.MassCenter();
        }

        public bool TeslaVisibleOnStart() {
            return true;
        }

        #endregion

        #region Wall line features

        /// <summary>
        /// Ends wall-line drawing; the input state is cleared only while it is still the builder,
        /// so a newer input state is kept.
        /// </summary>
        private void WallLineBuildingDone() {
            if (_wallLineBuilder != null) {
                if (InputState == _wallLineBuilder) SetInputState(null);
                _wallLineBuilder = null;
                _layer.WallLineBuildMode = false;
            }
        }

        /// <summary>
        /// True when another building of the same type and level is still unplaced in the draft,
        /// meaning the line could grow.
        /// </summary>
        private bool HasFreeSameBuilding(Building b) {
            foreach (var anotherBuilding in Share.City.Buildings) {
                if (anotherBuilding != b
                    && anotherBuilding.DescriptionId == b.DescriptionId
                    && anotherBuilding.Level == b.Level
                    && !_current.Positioned(anotherBuilding)
                ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as HasFreeSameBuilding, but appends every match to collectTo.
        /// </summary>
        private void GetAllFreeSameBuilding(Building b, List<Building> collectTo) {
            foreach (var anotherBuilding in Share.City.Buildings) {
                if (anotherBuilding != b
                    && anotherBuilding.DescriptionId == b.DescriptionId
                    && anotherBuilding.Level == b.Level
                    && !_current.Positioned(anotherBuilding)
                ) {
                    collectTo.Add(anotherBuilding);
                }
            }
        }

        #region Editor

        /// <summary>
        /// Marks each side whose neighbouring one-cell area is free, but only while a spare wall of
        /// the same type exists; otherwise None is returned. Example: with a spare wall and only
        /// the left cell free, the result is Left.
        /// </summary>
        private SelectedWallEditorAnimator.WallSide WallLineCanCreate(Building wall, FVector pos) {
            var result = SelectedWallEditorAnimator.WallSide.None;
            if (HasFreeSameBuilding(wall)) {
                foreach (var side in WallSides) {
                    // The loop bound makes this check only the cell next to the wall.
                    for (var counter = 1; counter <= 1; counter++) {
                        var currentPos = pos + SelectedWallEditorAnimator.SideToDelta(side) * counter;
                        var currentRect = FRect.FromCenterAndSize(currentPos, FSizeOne);
                        var overlap = IsOverlap(currentRect, null);
                        if (!overlap) {
                            result |= side;
                        }
                    }
                }

            }
            return result;
        }

        #endregion

        private void WallLineBuilderOnDone(Building firstWall, Building[] lastWalls) {
            _wallLineBuilder = null;
            _layer.WallLineBuildMode = false;
            // Selects the last wall the line placed, or the first wall when none were placed.
            var selectedBuild = lastWalls != null && lastWalls.Length > 0 ? lastWalls[lastWalls.Length - 1] : firstWall;
            _selected.SelectObject(FindObject(selectedBuild));
            FullUpdateInventory();
        }

        /// <summary>
        /// Called again as the line is dragged. Walls placed by the previous call are removed from
        /// the draft and reused first, followed by free walls of the same type. Cells are walked
        /// one at a time from the first wall towards pos, and each empty cell gets the next wall.
        /// Returns the placed walls, or null when none fit.
        /// </summary>
        private Building[] WallLineBuilderCreate(Building firstWall, FVector pos, Building[] lastWalls) {
            _freeWalls.Clear();
            if (lastWalls != null) _freeWalls.AddRange(lastWalls);
            GetAllFreeSameBuilding(firstWall, _freeWalls);

            if (lastWalls != null) {
                foreach (var wall in lastWalls) {
                    // Removing earlier line walls before the walk lets their cells count as empty
                    // again, so a redrawn line can reuse the same cells.
                    _current.Remove(wall);
                }
            }

            var counter = 0;
            if (_freeWalls.Count != 0) {
                var firstWallPos = _current.GetPosition(firstWall);
                var delta = pos - firstWallPos;
                var lendth = delta.SMagnitude256;
                // The X sign wins over Y, so any horizontal offset gives a horizontal line: a
                // delta of (3,-5) walks along +X.
                if (delta.XInt > 0) {
                    delta = new FVector(1, 0);
                } else if (delta.XInt < 0) {
                    delta = new FVector(-1, 0);
                } else if (delta.YInt > 0) {
                    delta = new FVector(0, 1);
                } else {
                    delta = new FVector(0, -1);
                }
                var possiblePos = firstWallPos + delta;
                // The walk stops at the drag length, when the pool is empty, or at the map edge;
                // occupied cells are skipped without using a wall.
                while ((possiblePos - firstWallPos).SMagnitude256 <= lendth
                    && counter < _freeWalls.Count
                    && !Share.ConfigCity.Building.OutOfMap(FRect.FromCenterAndSize(possiblePos, FSizeOne))
                    ) {
                    if (_current.At(Share.City, possiblePos) == null
                        && ObstacleAt(possiblePos) == null) {
                        _current.SetPosition(_freeWalls[counter], possiblePos);
                        AddBuilding(_freeWalls[counter]);
                        counter++;
                    }
                    possiblePos += delta;
                }
            }

            if (lastWalls != null) {
                // Earlier line walls are first in the pool, so those at positions counter and
                // above were not reused and lose their models.
                for (var i = counter; i < lastWalls.Length; i++) {
                    DeleteBuilding(lastWalls[i]);
                }
            }

            // The panel count becomes the walls of this type still unplaced: the pool size minus
            // the walls just placed.
            _layer.UpdateInventoryItemCount(firstWall, _freeWalls.Count - counter);

            _buildingsGrid.Grid.Recreate(false);

            return counter > 0 ? _freeWalls.GetRange(0, counter).ToArray() : null;
        }

        #endregion
    }
}
