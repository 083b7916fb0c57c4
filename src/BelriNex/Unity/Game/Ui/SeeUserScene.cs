/*
 * Shows another player's city for viewing. SeeUserScene loads a profile by id, or takes one
 * directly, and rebuilds a component container for each building and obstacle. Every frame it
 * updates those containers along with the unit and people animation, the grid and the selection
 * icon. SeeUserLayer is its UI, holding the user label, a preloader shown while the profile
 * request is pending, and a camera reset button with P and R hotkeys. Leaving the scene stack
 * clears all views and resets the id, so the next entry requests the profile again.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.UserScenes;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using Building = BelriNex.Model.User.Building;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui {
    /// <summary>
    /// UI layer for the scene. It has no close animation, and its buttons forward to the scene, the
    /// camera utilities and the profile label.
    /// </summary>
    public class SeeUserLayer : UiLayerBase {
        public UserLabelScript User;
        public GameObject Preloader;
        public GameObject ResetCamera;

        protected override bool HaveCloseAnimation {
            get { return false; }
        }

        /// <summary>
        /// Only the id is passed to the label; the other two arguments are null.
        /// </summary>
        public void SetUserId(ObjectId id) {
            User.SetUser(id, null, null);
        }

        /// <summary>
        /// This runs every frame, so the reset button follows the camera state without needing any
        /// event.
        /// </summary>
        public void Update() {
            ResetCamera.SetActive(CameraUtilsEx.RotatedAndNotTutorial);
        }

        public void OnBackButtonClick() {
            Scene.Close();
        }

        public void OnRatings() {
            Share.PrimaryScenes.ShowRatings();
        }

        public void OnProfile() {
            User.OnUserLabelClick();
        }

        public void OnResetCamera() {
            CameraUtilsEx.ToDefault();
        }

        /// <summary>
        /// P and R are registered against this layer's gameObject, which lets RemoveAllForLayer
        /// drop both when the layer goes inactive.
        /// </summary>
        protected override void ActiveChanged(bool value) {
            base.ActiveChanged(value);
            if (value) {
                Share.Hotkeys.AddListenerKeyDown(KeyCode.P, OnProfile, gameObject);
                Share.Hotkeys.AddListenerKeyDown(KeyCode.R, OnResetCamera, gameObject);
            } else {
                Share.Hotkeys.RemoveAllForLayer(gameObject);
            }
        }
    }

    public class SeeUserScene : SceneWithBundles, IUserHomeScene, IUserScene {
        /// <summary>
        /// Every view the scene uses is built once here. The container lists are created before the
        /// grid container, because the grid is handed the lazy AllComponentForCityObject sequence
        /// that reads them.
        /// </summary>
        public SeeUserScene()
                : base("SeeUser", BackingSceneMode.Generate) {
            _buildingContainers = new List<Container<IComponent>>();
            _obstacleContainers = new List<Container<IComponent>>();

            _buildingsLayer = CreateSubGameObject("Buildings");
            _obstaclesLayer = CreateSubGameObject("Obstacles");

            NavigationMap = new CityNavigationMap(this);
            _unitsAnimation = new UnitsHomeAnimation(CreateSubGameObject("Units").transform, this);
            PeopleAnimation = new PeopleAnimation(CreateSubGameObject("People").transform, this);
            // The grid is sized from the shared city config, not from the viewed user's config.
            _buildingsGrid = new BuildingsGridContainer(new GridForBuildings(Share.ConfigCity.Building.CitySize),
                AllComponentForCityObject);
            _buildingsGrid.CreateBorder(Root.transform, Share.PrefabLinks.GridEnemyEmpty,
                Share.PrefabLinks.GridEnemyBorder);

            // The icons layer uses Background mode and is passed to RegisterLayer; the selected
            // building's name icon is drawn on it.
            GameObject iconsLayer = Share.UiLayerManager.CreateEmptyLayer("SeeUserIconsOverBuildings",
                LayerUiMode.Background);
            RegisterLayer(iconsLayer);
            _selectedBuildingNameIcon = new SelectedBuildingNameIcon(iconsLayer.transform);

            var selectionLayer = this.InstantiateLayer<SelectionLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _selectedBuilding = new SelectedBuildingSimple(_selectedBuildingNameIcon, selectionLayer,
                GetBuildingContainer, Root.transform);
            selectionLayer.OnBuildingAction += OnBuildingAction;

            _layer = this.InstantiateLayer<SeeUserLayer>(Share.UiLayerManager, LayerUiMode.Base);
        }

        public User UserProfile { get; private set; }

        public City UserCity {
            get { return UserProfile == null ? null : UserProfile.City; }
        }

        public bool WithDamages { get; set; }

        /// <summary>
        /// Only a changed id does anything, so assigning the current id again sends no request. A
        /// valid id shows the preloader and requests the profile, with SetUser as the callback that
        /// later hides the preloader again.
        /// </summary>
        public ObjectId UserId {
            get { return _userId; }
            set {
                if (_userId != value) {
                    _userId = value;
                    Debug.Log("New user id=" + value);
                    if (_userId != ObjectId.Bad) {
                        _layer.Preloader.SetActive(true);
                        Share.Client.Info.RequestUserProfile(_userId, SetUser);
                    } else {
                        SetUser(null);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the border built from the enemy grid prefabs in the constructor.
        /// </summary>
        public bool BorderGridVisible {
            get { return _buildingsGrid.Border.Visible; }
            set { _buildingsGrid.Border.Visible = value; }
        }

        /// <summary>
        /// Holds one container per city building, including empty containers for hidden traps and
        /// Tesla turrets (see AddBuilding).
        /// </summary>
        private readonly IList<Container<IComponent>> _buildingContainers;
        /// <summary>
        /// Holds containers for non-flying obstacles only; flying ones are skipped in AddObstacle.
        /// </summary>
        private readonly IList<Container<IComponent>> _obstacleContainers;
        /// <summary>
        /// Scratch lists that GetAllOf fills, one container at a time, in Update and
        /// AllComponentForCityObject.
        /// </summary>
        private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();
        private readonly List<IComponentForCityObject> _tmpCityObject = new List<IComponentForCityObject>(4);

        private readonly GameObject _buildingsLayer;
        private readonly GameObject _obstaclesLayer;

        public CityNavigationMap NavigationMap { get; private set; }

        private PoolManager _effectsPool;

        private readonly UnitsHomeAnimation _unitsAnimation;
        public PeopleAnimation PeopleAnimation { get; private set; }
        private readonly BuildingsGridContainer _buildingsGrid;
        private readonly SelectedBuildingSimple _selectedBuilding;
        private readonly SelectedBuildingNameIcon _selectedBuildingNameIcon;
        /// <summary>
        /// Set only when the viewed base has damage to show. Update drops it once its own Update
        /// returns true.
        /// </summary>
        private ShowDestroyedBuildingsAtBase _restoreBase;

        private ObjectId _userId;

        private readonly SeeUserLayer _layer;

        /// <summary>
        /// The chat's IsOn value, saved on entering the scene stack and restored on leaving it.
        /// </summary>
        private bool _chatOpenerPreviousValue;

        /// <summary>
        /// Cached result of BuildingsMassCenter. The flag is cleared in OnActivated, so the next
        /// call recomputes it.
        /// </summary>
        private FVector _buildingsMassCenter;
        private bool _buildingsMassCenterCalculated;

        /// <summary>
        /// Takes a profile that is already loaded instead of requesting it. If the id is unchanged,
        /// the call is ignored, even when it carries a different profile.
        /// </summary>
        public void SetUserProfile(ObjectId userId, User userProfile) {
            if (_userId != userId) {
                _userId = userId;
                SetUser(_userId != ObjectId.Bad ? userProfile : null);
            }
        }

        /// <summary>
        /// Linear search that matches either the building or the original building a model was made
        /// from. Containers without a BuildingModelComponent are skipped, and null is returned when
        /// nothing matches.
        /// </summary>
        public Container<IComponent> GetBuildingContainer(IBuilding building) {
            int n = _buildingContainers.Count;
            for (int i = 0; i < n; ++i) {
                Container<IComponent> container = _buildingContainers[i];
                BuildingModelComponent model = container.Get<BuildingModelComponent>();
                if (model != null) {
                    if (model.Building == building || model.OriginalBuilding == building) {
                        return container;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Obstacles not found among the scene's own containers are looked up in the unit
        /// animation's containers.
        /// </summary>
        public Container<IComponent> GetObstacleContainer(Obstacle obstacle) {
            int n = _obstacleContainers.Count;
            for (int i = 0; i < n; ++i) {
                Container<IComponent> container = _obstacleContainers[i];
                ObstacleModelComponent modelComponent = container.Get<ObstacleModelComponent>();
                if (modelComponent != null && modelComponent.Obstacle == obstacle) {
                    return container;
                }
            }
            return _unitsAnimation.GetObstacleContainer(obstacle);
        }

        /// <summary>
        /// Nothing runs until the bundles are ready and a profile has been set.
        /// </summary>
        public override void Update() {
            base.Update();

            if (!CheckBundlesReady())
                return;

            if (UserProfile == null)
                return;

            bool haveTicks = false;
            // This drains every pending tick, but the units are ticked only once per frame,
            // however many ticks passed.
            while (Share.Tick.UpdateCurentTick())
                haveTicks = true;
            if (haveTicks) {
                _unitsAnimation.Tick();
            }

            // Each container's IUpdatableComponent entries are gathered into the shared scratch
            // list and updated, buildings first and then obstacles.
            int n = _buildingContainers.Count;
            for (int i = 0; i < n; ++i) {
                _buildingContainers[i].GetAllOf(_tmpUpdatable);
                for (int j = 0; j < _tmpUpdatable.Count; ++j) {
                    _tmpUpdatable[j].Update();
                }
            }
            n = _obstacleContainers.Count;
            for (int i = 0; i < n; ++i) {
                _obstacleContainers[i].GetAllOf(_tmpUpdatable);
                for (int j = 0; j < _tmpUpdatable.Count; ++j) {
                    _tmpUpdatable[j].Update();
                }
            }

            _unitsAnimation.Update();
            PeopleAnimation.Update();
            _buildingsGrid.Update();
            _selectedBuildingNameIcon.Update();

            if (_restoreBase != null && _restoreBase.Update())
                _restoreBase = null;
        }


        /// <summary>
        /// Ignored once the id is ObjectId.Bad, so a reply that arrives after the scene was left
        /// does not rebuild it. Selection is cleared before the profile is replaced, and SyncCity
        /// then rebuilds all views from the new city.
        /// </summary>
        private void SetUser(User userProfile) {
            if (_userId == ObjectId.Bad)
                return;

            _selectedBuilding.SelectNone();
            UserProfile = userProfile;
            if (userProfile != null) {
                _layer.SetUserId(UserId);
            }
            SyncCity();
            _layer.Preloader.SetActive(false);

            // A null profile with a valid id leaves no city, so the camera is not moved.
            if (UserCity == null)
                return;
            // The camera centres on the headquarters when there is one, and otherwise on the mass
            // centre of all buildings, using the viewed city's size and 0.8.
            Building hq = BuildingsUtils.Hq(UserCity.Buildings);
            FVector center = hq == null ? BuildingsUtils.MassCenter(UserCity.Buildings) : hq.Position;
            Share.Graphics.ResetCamera(center, UserCity.Config.Building.CitySize, 0.8f);
        }

        /// <summary>
        /// Clearing the flag here means the mass centre is recomputed for whatever city is shown
        /// after activation.
        /// </summary>
        protected override void OnActivated() {
            base.OnActivated();

            Share.PrimaryScenes.Chat.Attach(this);
            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.Base);
            Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.HomeScenePreset);
            Share.SoundManager.PauseAllSounds(Name, false);
            _buildingsMassCenterCalculated = false;
        }

        protected override void OnDeactivated() {
            Share.SoundManager.PauseAllSounds(Name, true);
            base.OnDeactivated();
        }


        /// <summary>
        /// The chat is moved to the last sibling and switched off, and its earlier state is kept
        /// for OnExitSceneStack.
        /// </summary>
        protected override void OnEnterSceneStack() {
            base.OnEnterSceneStack();

            var chat = Share.PrimaryScenes.Chat;
            _chatOpenerPreviousValue = chat.IsOn;
            chat.transform.SetAsLastSibling();
            chat.IsOn = false;
        }

        /// <summary>
        /// Resetting UserId to Bad after Clear matters because the setter ignores unchanged ids.
        /// Without it, re-entering for the same user would send no new request.
        /// </summary>
        protected override void OnExitSceneStack() {
            base.OnExitSceneStack();

            Clear();
            UserId = ObjectId.Bad;

            Share.PrimaryScenes.Chat.IsOn = _chatOpenerPreviousValue;
            Share.SoundManager.StopAllSounds();
        }

        protected override void Init() {
            HotkeysUtils.AddArrowsCameraMove(this);
        }

        /// <summary>
        /// Without a profile there is nothing to click, so no input state is created. Any touch
        /// that is not stationary stops camera movement.
        /// </summary>
        protected override IInputState CreateInputState(IList<Touch> touches) {
            if (UserProfile == null)
                return null;

            Touch touch = touches[0];
            if (touch.Phase != TouchPhase.Stationary) {
                Share.Graphics.Camera3D.StopMove();
            }

            // Touch input always counts as a single touch; mouse input counts only for finger 0,
            // and any other finger just moves the camera.
            bool singleTouch = !touch.ItsMouse || touch.Finger == 0;

            Building clickToBuilding = null;
            IInputState unitsInput;
            if (singleTouch) {
                unitsInput = _unitsAnimation.CreateInputState(touch);
                if (unitsInput != null)
                    return unitsInput;

                // The first choice is a collider hit, mapped through its parent object to a
                // building model.
                Collider unit2DCollider = Share.Graphics.Camera3D.ScreenToCollider(touch.Position);
                if (unit2DCollider != null) {
                    clickToBuilding = FindBuildingByModel(unit2DCollider.transform.parent.gameObject);
                }
                // Otherwise the grid cell under the touch is used, and it is discarded when its
                // container is missing or empty. Example: a cell holding a trap hidden from
                // non-clan viewers has an empty container, so nothing is picked.
                if (clickToBuilding == null) {
                    var modelPoint = Share.Graphics.Camera3D.ScreenToModel(touch.Position);
                    clickToBuilding = UserCity.Buildings.At(modelPoint);
                    var container = clickToBuilding == null ? null : GetBuildingContainer(clickToBuilding);
                    if (container == null || container.IsEmpty) {
                        clickToBuilding = null;
                    }
                }
            }

            // The position argument is ignored, and the captured building is selected. With a
            // multi-touch there is no select action, so only the camera mover acts.
            var select = !singleTouch ? null : (Action<Vector2>)((p) => {
                SelectBuilding(clickToBuilding, false);
            });

            return new InputStateSwitcher(this, select, Share.Graphics.MakeCameraMover(select));
        }

        public override void Scroll(float scroll) {
            Share.Graphics.Scroll(scroll);
        }


        /// <summary>
        /// Compares the view object itself and returns the original building, which is null when
        /// that is not a Building.
        /// </summary>
        private Building FindBuildingByModel(GameObject obj) {
            foreach (var container in _buildingContainers) {
                var model = container.Get<BuildingModelComponent>();
                if (model != null && model.Model == obj)
                    return model.OriginalBuilding as Building;
            }
            return null;
        }

        /// <summary>
        /// True only when both clans are valid and equal and the viewer joined their clan more than
        /// 3 days ago. Example: having joined 2 days ago gives false, so traps and Tesla turrets
        /// stay hidden.
        /// </summary>
        private bool IsFromMyClan {
            get {
                ObjectId clan = UserProfile.Clan;
                return clan.Valid && Share.User.Clan.Valid && UserProfile.Clan == Share.User.Clan &&
                       DateTime.UtcNow - Share.User.ClanJoinTime > TimeSpan.FromDays(3); // clan leave timout
            }
        }

        #region Sync model with view

        /// <summary>
        /// Deselects first, so the selection never points at destroyed containers. Then all views,
        /// the unit city, the restore view and the grid are emptied.
        /// </summary>
        private void Clear() {
            _selectedBuilding.SelectNone();

            _buildingContainers.DestroyAll();
            _buildingContainers.Clear();

            _obstacleContainers.DestroyAll();
            _obstacleContainers.Clear();

            PeopleAnimation.Clear();

            _unitsAnimation.City = null;
            _restoreBase = null;

            _buildingsGrid.Grid.Clear();
        }


        /// <summary>
        /// The scene is cleared even when the new profile is null, leaving an empty scene.
        /// </summary>
        private void SyncCity() {
            Clear();

            if (UserProfile == null)
                return;

            // The profile is brought to the viewer's current time, and gold and steam storage
            // fills are computed before any building view is created.
            UserProfile.ResetNow(Share.User.Now);
            UpdateBuildingFill(ResourceId.Gold);
            UpdateBuildingFill(ResourceId.Steam);

            foreach (Building building in UserCity.Buildings) {
                AddBuilding(building);
            }
            foreach (Obstacle obstacle in UserCity.Obstacles) {
                AddObstacle(obstacle);
            }

            // This must come before GetSkipObjects below, which reads _restoreBase to find walls
            // that are being restored.
            ShowDestroyedBuildings(WithDamages ? UserProfile.OfflineEvents.Damages : null);

            {
                // The grid skips objects from GetSkipObjects, and navigation, units, people,
                // obstacle batching and the grid refresh all follow the same city.
                var grid = (GridForBuildings)_buildingsGrid.Grid;
                grid.SkipObjects = GetSkipObjects(UserCity);
                grid.Set(UserCity);
                NavigationMap.Init(UserCity);
                _unitsAnimation.City = UserCity;
                PeopleAnimation.Init(UserCity);
                ObstaclesBatcher.BatchObstacles();
                _buildingsGrid.Update();
            }
            CheckBundlesLoaded();
        }

        /// <summary>
        /// The skip list holds walls shown as restoring, plus traps and Tesla turrets when the
        /// viewer is not from the same clan. An empty result becomes null.
        /// </summary>
        private IList<ICityObject> GetSkipObjects(City userCity) {
            var list = new List<ICityObject>();
            foreach (Building building in userCity.Buildings) {
                SpecialBuilding purpose = building.Description.SpecialType;
                if ((purpose == SpecialBuilding.Wall && _restoreBase != null &&
                     _restoreBase.IsBuildingRestoring(building))
                    ||
                    ((purpose == SpecialBuilding.Trap || purpose == SpecialBuilding.TurretTesla) && !IsFromMyClan)
                    ) {
                    list.Add(building);
                }
            }
            return list.Count <= 0 ? null : list;
        }

        /// <summary>
        /// Each pair maps a building key to its fill amount. The cast assumes every key returned
        /// belongs to a StorageBuilding.
        /// </summary>
        private void UpdateBuildingFill(ResourceId resource) {
            City city = UserCity;
            var storagesFill = BuildingUtils.FillStorages(city, resource);
            foreach (var pair in storagesFill) {
                var storage = (StorageBuilding)city.Buildings[pair.Key];
                storage.UpdateStorageCount(resource, pair.Value);
            }
        }

        /// <summary>
        /// The container is added to the list before the visibility check, so a hidden trap or
        /// Tesla turret keeps an empty container. GetBuildingContainer and input picking rely on
        /// that empty container to treat it as absent.
        /// </summary>
        void AddBuilding(Building building) {
            var container = new Container<IComponent>(2);
            _buildingContainers.Add(container);

            SpecialBuilding purpose = building.Description.SpecialType;
            if (purpose == SpecialBuilding.Trap || purpose == SpecialBuilding.TurretTesla) {
                if (!IsFromMyClan)
                    return;
            }

            ObjectComponent view = container.Add(new BuildingModelComponent(building, false, _buildingsGrid.NeighborsController));
            view.Root.transform.SetParent(_buildingsLayer.transform, false);

            var turret = container.CheckedAdd(HomeTurretComponent.Create(building, view, this));
            container.CheckedAdd(BuildingWithModeComponentBase.Create(building, view, turret));

            // The island view is reparented only when Create returned a component.
            var island = container.CheckedAdd(IslandModelComponent.Create(building, _buildingsGrid.NeighborsController));
            if (island != null)
                island.Root.transform.SetParent(_buildingsLayer.transform, false);
        }

        /// <summary>
        /// Flying obstacles get no container here.
        /// </summary>
        void AddObstacle(Obstacle obstacle) {
            if (ObstacleUtils.IsFlyingObstacle(obstacle)) {
                return;
            }

            var container = new Container<IComponent>(2);
            ObjectComponent view = container.Add(new ObstacleModelComponent(obstacle, false, _buildingsGrid.NeighborsController));
            view.Root.transform.SetParent(_obstaclesLayer.transform, false);
            _obstacleContainers.Add(container);
            SyncProgress(container, obstacle);
        }

        /// <summary>
        /// Only description id 26 has handling. The first call adds a ship wreckage component,
        /// later calls refresh its model, and other ids do nothing.
        /// </summary>
        public void SyncProgress(Container<IComponent> container, Obstacle obstacle) {
            switch (obstacle.DescriptionId) {
                case 26:
                    ObstacleShipWreckageComponent shipWreckageComponent = container.Get<ObstacleShipWreckageComponent>();
                    if (shipWreckageComponent == null) {
                        container.Add(new ObstacleShipWreckageComponent(UserCity, container.Get<ObjectComponent>()));
                    } else {
                        shipWreckageComponent.UpdateModel();
                    }
                    break;
            }
        }

        public ICityObject SelectedCityObject() {
            return _selectedBuilding.SelectedBuilding;
        }

        /// <summary>
        /// The effects pool and its "Effects" object are created on first use.
        /// </summary>
        public void ShowPooledEffect(GameObject effectPrefab, Vector3 position) {
            if (_effectsPool == null) {
                _effectsPool = new PoolManager(CreateSubGameObject("Effects").transform);
            }
            var effect = _effectsPool.GetFromPool(effectPrefab);
            effect.transform.position = position;
        }

        public FVector BuildingsMassCenter() {
            if (!_buildingsMassCenterCalculated) {
                _buildingsMassCenter = BuildingsUtils.MassCenter(UserCity.Buildings);
                _buildingsMassCenterCalculated = true;
            }
            return _buildingsMassCenter;
        }

        /// <summary>
        /// Unlike IsFromMyClan, this compares against ObjectId.None and has no 3-day join check.
        /// </summary>
        public bool TeslaVisibleOnStart() {
            return Share.User.Clan != ObjectId.None && Share.User.Clan == UserProfile.Clan;
        }

        #endregion

        #region OnBackButtonPressed

        /// <summary>
        /// If a building is selected, the first press deselects it, and only a press with nothing
        /// selected closes the scene.
        /// </summary>
        protected override void BackButtonPressed() {
            if (_selectedBuilding.SelectedBuilding != null) {
                _selectedBuilding.SelectNone();
            } else {
                Close();
            }
        }

        #endregion

        #region Show destroyed building in restored state

        /// <summary>
        /// The restore view is created only if some damage entry is above zero. Example: [0, 0, 3]
        /// creates it, while null or all zeros leaves _restoreBase null.
        /// </summary>
        private void ShowDestroyedBuildings(int[] damages) {
            bool show = false;
            if (damages != null) {
                for (int i = 0; i < damages.Length; ++i) {
                    if (damages[i] > 0) {
                        show = true;
                        break;
                    }
                }
            }
            _restoreBase = show ? new ShowDestroyedBuildingsAtBase(false, UserCity.Buildings, damages, null, GetBuildingContainer) : null;
        }

        #endregion

        #region Building action

        /// <summary>
        /// Only Info is handled: it opens building info for the selection with the viewed profile.
        /// Any other action is logged as an error.
        /// </summary>
        private void OnBuildingAction(BuildingActionType action) {
            switch (action) {
                case BuildingActionType.Info:
                    Share.PrimaryScenes.ShowBuildingInfo(_selectedBuilding.SelectedBuilding, UserProfile);
                    break;
                default:
                    Debug.LogError("Wrong building action=" + action + " at see user=" + UserId);
                    break;
            }
        }

        /// <summary>
        /// Selection and the unit animation are updated together, and the camera centres only when
        /// asked; the input path passes false.
        /// </summary>
        private void SelectBuilding(Building building, bool focusOnBuild) {
            _selectedBuilding.SelectBuilding(building);
            _unitsAnimation.SelectCityObject(building);
            if (focusOnBuild) {
                _selectedBuilding.CenterCameraToSelected();
            }
        }

        #endregion
        #region All objects with components

        /// <summary>
        /// A lazy sequence that is re-evaluated on each enumeration. A building container can yield
        /// several components through the scratch list, while an obstacle container yields at most
        /// one.
        /// </summary>
        private IEnumerable<IComponentForCityObject> AllComponentForCityObject {
            get {
                int count = _buildingContainers.Count;
                for (int i = 0; i < count; ++i) {
                    Container<IComponent> container = _buildingContainers[i];
                    container.GetAllOf(_tmpCityObject);
                    for (int j = 0; j < _tmpCityObject.Count; ++j) {
                        yield return _tmpCityObject[j];
                    }
                }
                count = _obstacleContainers.Count;
                for (int i = 0; i < count; ++i) {
                    Container<IComponent> container = _obstacleContainers[i];
                    IComponentForCityObject cityObject = container.Get<IComponentForCityObject>();
                    if (cityObject != null) {
                        yield return cityObject;
                    }
                }
            }
        }

        #endregion

    }
}
