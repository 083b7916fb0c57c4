/*
 * Mirrors the current city's buildings and obstacles as component containers and keeps their
 * icons, progress bars and effects in step with the city model. It also turns touches into
 * selection, moving or camera input. SyncCity rebuilds everything from Share.City and wires the
 * city's Added/Changed/Removed events. Those handlers then patch single containers while the scene
 * is active, and drop all containers while it is not, so the next activation rebuilds. Update runs
 * simulation ticks, component updates, obstacle death cleanup, resource-change detection, queued
 * grave popups and a timer that places a video-ad icon on one building.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Islands;
using BelriNex.Unity.Game.ObstacleQuests;
using BelriNex.Unity.Game.UserScenes;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Lang = Unity.Localization.Lang;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Resources = BelriNex.Model.Types.Resources;
using Touch = Unity.GameEngine.Touch;
using Unity.Localization;
using Unity.Utils;
using UnityEngine.UI;
using BelriNex.Model.Battle;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class HomeScene : SceneWithBundles, IUserHomeScene
    {
        /// <summary>
        /// Passed to MoveToEx when the tutorial centers the camera on the HQ; the army hint uses
        /// the same helper with 0.65f instead.
        /// </summary>
        public const float TutorialMovedCenter = 0.55f;
        /// <summary>
        /// Seconds of real time between ad-icon attempts: Update first schedules an attempt this
        /// far after its first run, and AdsOnClick restarts the wait with it.
        /// </summary>
        public const float AdsPeriod = 90;

        /// <summary>
        /// Obstacle description ids that SyncProgress gives extra components: 27 gets the
        /// observatory click icon and 26 the ship wreckage component; SelectObservatory also looks
        /// up 27.
        /// </summary>
        const int ObservatoryObstacleId = 27;
        const int ShipWreckageObstacleId = 26;

        /// <summary>
        /// Camera pose forced once on activation after the intro scene has played during the
        /// tutorial, just before the camera eases to the HQ.
        /// </summary>
        public readonly Vector3 CameraPositionAfterIntro = new Vector3(-10.0f, 26.0f, 23.0f);
        public readonly Quaternion CameraRotationAfterIntro = Quaternion.Euler(47.7f, 70.0f, 0.415f);

        /// <summary>
        /// One container per building, kept in the same order as City.Buildings so that
        /// _buildingContainers[building.Index] finds a building's components; AddBuilding logs an
        /// error when the count stops matching the index.
        /// </summary>
        readonly IList<Container<IComponent>> _buildingContainers;
        /// <summary>
        /// Containers of obstacles that are not flying; lookups fall back to the units animation
        /// for anything not found here.
        /// </summary>
        readonly IList<Container<IComponent>> _obstacleContainers;
        readonly GameObject _buildingsLayer;
        readonly GameObject _obstaclesLayer;
        readonly GameObject _islesLayer;
        readonly SelectedBuilding _selected;
        readonly UnitsHomeAnimation _unitsAnimation;
        /// <summary>
        /// Every icon pool is created on the HomeIconsOverBuildings background layer, so pooled
        /// icons render over the 3D buildings.
        /// </summary>
        readonly PoolManager.PoolOne _iconPoolProgressbar;
        readonly PoolManager.PoolOne _iconPoolCollectGold;
        readonly PoolManager.PoolOne _iconPoolSteam;
        readonly PoolManager.PoolOne _iconPoolCrowded;
        readonly PoolManager.PoolOne _iconPoolObservatory;
        readonly PoolManager.PoolOne _iconPoolBarracks;
        readonly PoolManager.PoolOne _iconPoolSpell;
        readonly PoolManager.PoolOne _iconPoolLaboratory;
        readonly PoolManager.PoolOne _iconPveShip;
        readonly PoolManager.PoolOne _iconPoolAddResource;
        readonly PoolManager.PoolOne _iconPoolVideoAds;
        /// <summary>
        /// Index of the building currently carrying the video-ad icon, or -1 when none does.
        /// </summary>
        int _adsBuildingIndex = -1;
        /// <summary>
        /// Values cached by UpdateAllBuildingStorages; Update compares the live city against them
        /// each frame to decide when ResourcesChanges must run.
        /// </summary>
        int _lastResourceGold;
        int _lastResourceSteam;
        int _lastSpellCapacity;
        int _lastUnitCapacity;
        /// <summary>
        /// Whether gold or steam capacity was full at the last check; StorageBuildingCrowded reads
        /// these to show or hide the crowded icon on storages.
        /// </summary>
        bool _lastGoldCrowded;
        bool _lastSteamCrowded;
        /// <summary>
        /// Reusable buffers filled by Container.GetAllOf to avoid per-frame allocation; each is
        /// overwritten by the next GetAllOf call that targets it.
        /// </summary>
        readonly List<IShowDeath> _tmpDeath = new List<IShowDeath>(4);
        readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>(4);
        readonly List<IUpdatableIcon> _tmpUpdatableIcon = new List<IUpdatableIcon>(4);
        readonly List<IComponentForCityObject> _tmpCityObject = new List<IComponentForCityObject>(4);
        readonly BuildingsGridContainer _buildingsGrid;
        readonly HomeSceneLayer _homeSceneLayer;
        readonly CongratulationsLayer _congratulationsLayer;
        readonly PoolManager _effectsPool;
        readonly UiJointComponentResorter _iconsResorter;
        readonly ObstacleQuestsController _obstacleQuests;
        /// <summary>
        /// Playback of destroyed buildings being restored after an attack; Update drives it until
        /// its Update returns true and then drops it.
        /// </summary>
        ShowDestroyedBuildingsAtBase _restoreBase;
        City _lastCity;
        BelriNex.Model.User.User _lastUser;
        Quests _lastQuests;
        /// <summary>
        /// City object currently showing the tutorial arrow, and whether the next selection or
        /// SelectNone should remove that arrow.
        /// </summary>
        ICityObject _tutorialArrow;
        bool _tutorialArrowDisableAfterClick;
        /// <summary>
        /// Whether buildings were last built for the PVE editor; OnActivated forces a full resync
        /// when Share.IsPveEditor no longer matches.
        /// </summary>
        bool _lastPveBase;
        /// <summary>
        /// Counts at the last full sync. ClearContainers and GetAllObstacleModels set them to -1,
        /// so the next OnActivated always calls SyncCity.
        /// </summary>
        int _lastBuildingsCount;
        int _lastObastaclesCount;
        /// <summary>
        /// Time the last army-ready message was scheduled, used to allow at most one per second.
        /// </summary>
        DateTime _lastProduced = DateTime.MinValue;
        /// <summary>
        /// Building or obstacle the hint system points at; ClearHint resets it, and the selection
        /// methods keep it when the hinted object itself is clicked.
        /// </summary>
        ICityObject _hintTarget;

        /// <summary>
        /// Real time at deactivation; OnActivated passes the elapsed seconds to the units
        /// animation.
        /// </summary>
        float _lastDeactivateTime;
        /// <summary>
        /// Real-time deadline for the next ad-icon attempt; zero means the timer has not been
        /// scheduled yet.
        /// </summary>
        float _adsNextTime;
        Vector3 _adsPosition;
        /// <summary>
        /// Frame countdown started at 15 after a completed ad. Update decrements it only while no
        /// ad is showing and calls RemoveSpells when it reaches zero.
        /// </summary>
        int _removeSpells;
        /// <summary>
        /// Pending resource popups from collecting graves, drained at most three per frame in
        /// Update.
        /// </summary>
        readonly Queue<ResCollectData> _resCollectQueue = new Queue<ResCollectData>(500);

        /// <summary>
        /// Set when another generating scene takes the screen; the next SyncCity then clears cached
        /// building and unit prefabs on low-memory platforms.
        /// </summary>
        bool _needClearBundles;
        PvpOrPveLayer _pvpOrPveLayer;

        /// <summary>
        /// Builds the UI layers, scene-graph roots, icon pools and helpers, then subscribes to
        /// client, shop and scene events. _buildingsGrid receives AllComponentForCityObject before
        /// _selected is assigned. This works only because the enumerable is lazy and reads
        /// _selected when iterated. No buildings are created here: Init calls SyncCity for that.
        /// </summary>
        public HomeScene() : base("Home", BackingSceneMode.Generate)
        {
            HdManager.HdChanged += OnHdChanged;

            _homeSceneLayer = InstantiateLayer<HomeSceneLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
            _homeSceneLayer.Init(OnBaseEditor, OnBattle);
			
			_congratulationsLayer = InstantiateLayer<CongratulationsLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
			_congratulationsLayer.Init();
            
            _buildingsLayer = CreateSubGameObject("Buildings", null);
            // Obstacle and island roots hang under the buildings root, so moving or hiding that
            // root affects all three.
            _obstaclesLayer = CreateSubGameObject("Obstacles", _buildingsLayer);
            _islesLayer = CreateSubGameObject("Isles", _buildingsLayer);

            GameObject effects = CreateSubGameObject("Effects", null);
            _effectsPool = new PoolManager(effects.transform);
            // Other code reaches the home effects pool through Share.Pools.HomePool.
            Share.Pools.HomePool = _effectsPool;

            GameObject overBuildings = Share.UiLayerManager.CreateEmptyLayer("HomeIconsOverBuildings", LayerUiMode.Background);
            RegisterLayer(overBuildings);

            _iconsResorter = new UiJointComponentResorter();

            PoolManager poolIcons = new PoolManager(overBuildings.transform);

            _iconPoolProgressbar = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.BuildProgressbar), 5);
            _iconPoolCollectGold = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.CollectGold), 4);
            _iconPoolSteam = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.CollectSteam), 4);
            _iconPoolCrowded = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Crowded), 8);
            _iconPoolSpell = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Spell), 1);
            _iconPoolBarracks = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Barracks), 2);
            _iconPoolLaboratory = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Laboratory), 1);
            _iconPveShip = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.PveShip), 1);
            _iconPoolAddResource = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.AddResource), 8);

            _iconPoolObservatory = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Observatory), 1);
            _iconPoolVideoAds = poolIcons.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.VideoAds), 0);
        
            _buildingContainers = new List<Container<IComponent>>();
            _obstacleContainers = new List<Container<IComponent>>();
            _obstacleQuests = new ObstacleQuestsController(this);
            NavigationMap = new CityNavigationMap(this);
            _unitsAnimation = new UnitsHomeAnimation(CreateSubGameObject("Units", null).transform, this);
            PeopleAnimation = new PeopleAnimation(CreateSubGameObject("People", null).transform, this);
            
            _buildingsGrid = new BuildingsGridContainer(new GridForBuildings(Share.ConfigCity.Building.CitySize, 2), AllComponentForCityObject);
            _buildingsGrid.NeighborsController.ConnectWallsToMoving = true;

            SelectionLayer uiSelectLayer = InstantiateLayer<SelectionLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
            _selected = new SelectedBuilding(this, overBuildings.transform, uiSelectLayer, _obstacleQuests, _buildingsGrid);
            // Action buttons on the selection UI are routed to SelectedBuilding.PerformAction.
            uiSelectLayer.OnBuildingAction += _selected.PerformAction;

            _buildingsGrid.CreateBorderHome(Root.transform, _selected.AllSelectedObjects);

            SetArmyOverviewButton();
            // Every user update re-runs SyncCity, which rebuilds all containers from the new city
            // data.
            Share.Client.UserUpdated += SyncCity;
			Share.PrimaryScenes.ForShopScene(ShopSubscriptions);
            Share.Client.Clan.HelpReceived += HelpReceived;
            Share.City.Resources.ClanWarRewardChanged += ClanWarReward;
            
            // OnTopSceneChanged frees the containers when another generated scene covers this one
            // while it is inactive.
            Share.Scenes.TopChanged += OnTopSceneChanged;
            GC.Collect();
        }

        private void ShopSubscriptions(ShopScene scene)
        {
            scene.Build += OnBeginBuild;
        }

        /// <summary>
        /// The reward dialog is checked only while the home scene is active; later activations
        /// check it again.
        /// </summary>
        private void ClanWarReward(ClanWarReward reward)
        {
            if (Active)
                ClanWarsRewardLayer.CheckShowClanWarsReward();
        }

        public HomeSceneLayer Layer
        {
            get { return _homeSceneLayer; }
        }

		public CongratulationsLayer CongratulationsLayer
		{
			get { return _congratulationsLayer; }
		}

        /// <summary>
        /// Camera pose saved on deactivation and restored on activation, unless a tutorial step
        /// overrides it.
        /// </summary>
        public CameraSaveState HomeCameraState { get; set; }
        
        /// <summary>
        /// Start height given to CameraMover while this scene is active, computed from the building
        /// count in InitCameraHeightAndMovingParams.
        /// </summary>
        private float _homeCameraDefaultHeight;

        public bool BorderGridVisible
        {
            get { return _selected.BorderGridVisible; }
            set { _selected.BorderGridVisible = value; }
        }

        public FVector? SelectedObjectPosition
        {
            get { return _selected.FirstSelectedObjectPosition; }
        }

        public ICityObject SelectedCityObject
        {
            get { return _selected.FirstSelected; }
        }

        public CityNavigationMap NavigationMap { get; private set; }
        public PeopleAnimation PeopleAnimation { get; private set; }

        public bool InPvpOrPveLayer
        {
            get { return _pvpOrPveLayer != null && _pvpOrPveLayer.Active; }
        }

        public bool StartCameraFlyAround { get; set; }

        /// <summary>
        /// True while DoEnterActions runs its chain of entry dialogs.
        /// </summary>
        internal bool InEnterActions { get; private set; }

        /// <summary>
        /// Shows the clan-help notice only once the sender's info has been fetched; the message is
        /// built inside the callback.
        /// </summary>
        public static void HelpReceived(
            ObjectId from,
            UnitDescription unit,
            int level)
        {
            Share.Client.Info.User.Fetch(from,
                info =>
                {
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.Received",
                        info.Name,
                        unit.DisplayName(),
                        level), false);
                });
        }

        public void SelectHq()
        {
            SelectBuilding(Share.User.City.Buildings.Hq(), true);
        }

        /// <summary>
        /// Does nothing when the city has no obstacle with the observatory id.
        /// </summary>
        public void SelectObservatory()
        {
            Obstacle observatory = Share.User.City.Obstacles.GetFirst(ObservatoryObstacleId);
            if (observatory != null)
                SelectObstacle(observatory);
        }

        public void UpdateSelected()
        {
            _selected.UpdateActions();
        }

        public bool SelectedNewBuilding()
        {
            return _selected.SelectedNewBuilding;
        }

        /// <summary>
        /// Removes the tutorial arrow only when it was set to vanish after a click. It then clears
        /// the selection, rebuilds the navigation map, resets the animations' focus and clears any
        /// hint.
        /// </summary>
        public void SelectNone()
        {
            if (_tutorialArrow != null && _tutorialArrowDisableAfterClick)
                DisableTutorialArrow();

            _selected.SelectNone();
            NavigationMap.Init(Share.City);
            PeopleAnimation.SelectBuilding(null);
            _unitsAnimation.SelectCityObject(null);
            ClearHint();
        }

        public int SelectedCount()
        {
            return _selected.SelectedCount;
        }

        /// <summary>
        /// Returns 0 when no building description is selected.
        /// </summary>
        public int SelectedBuildingId()
        {
            return _selected.BuildingDescription == null ? 0 : _selected.BuildingDescription.Id;
        }

        /// <summary>
        /// Lazily yields the city-object components of every building container, then of every
        /// static obstacle container, then of the building being placed, if any. All three loops
        /// share _tmpCityObject, so a second enumeration started before the first finishes
        /// overwrites the first one's buffer.
        /// </summary>
        public IEnumerable<IComponentForCityObject> AllComponentForCityObject
        {
            get
            {
                for (int j = 0; j < _buildingContainers.Count; j++)
                {
                    Container<IComponent> container = _buildingContainers[j];
                    container.GetAllOf(_tmpCityObject);
                    for (int i = 0; i < _tmpCityObject.Count; i++)
                    {
                        yield return _tmpCityObject[i];
                    }
                }

                for (int j = 0; j < _obstacleContainers.Count; j++)
                {
                    Container<IComponent> container = _obstacleContainers[j];
                    container.GetAllOf(_tmpCityObject);
                    for (int i = 0; i < _tmpCityObject.Count; i++)
                    {
                        yield return _tmpCityObject[i];
                    }
                }

                if (_selected.NewBuildingContainer != null)
                {
                    _selected.NewBuildingContainer.GetAllOf(_tmpCityObject);
                    for (int i = 0; i < _tmpCityObject.Count; i++)
                    {
                        yield return _tmpCityObject[i];
                    }
                }
            }
        }

        /// <summary>
        /// Any ICityObject that is not a Building is cast to Obstacle, so any other type throws
        /// InvalidCastException.
        /// </summary>
        public Container<IComponent> GetContainer(ICityObject obj)
        {
            return obj is Building
                ? GetBuildingContainer((Building)obj)
                : GetObstacleContainer((Obstacle)obj);
        }

        /// <summary>
        /// Linear search that also matches OriginalBuilding, so a building is found through either
        /// model reference; returns null when no container matches.
        /// </summary>
        public Container<IComponent> GetBuildingContainer(IBuilding building)
        {
            for (int i = 0; i < _buildingContainers.Count; i++)
            {
                Container<IComponent> container = _buildingContainers[i];
                var model = container.Get<BuildingModelComponent>();
                if (model != null)
                {
                    if (model.Building == building || model.OriginalBuilding == building)
                        return container;
                }
            }
            return null;
        }

        public Container<IComponent> GetObstacleContainer(Obstacle obstacle)
        {
            for (int i = 0; i < _obstacleContainers.Count; i++)
            {
                Container<IComponent> container = _obstacleContainers[i];
                var model = container.Get<ObstacleModelComponent>();
                if (model != null && model.Obstacle == obstacle)
                    return container;
            }
            // Obstacles not held here, such as flying ones that AddStaticObstacle skips, are
            // searched in the units animation.
            return _unitsAnimation.GetObstacleContainer(obstacle);
        }

        /// <summary>
        /// Returns the first container whose obstacle has the given description id, falling back to
        /// the units animation in the same way.
        /// </summary>
        public Container<IComponent> GetObstacleContainer(int obstacleDescriptionId)
        {
            for (int i = 0; i < _obstacleContainers.Count; i++)
            {
                Container<IComponent> container = _obstacleContainers[i];
                var model = container.Get<ObstacleModelComponent>();
                if (model != null && model.Obstacle.DescriptionId == obstacleDescriptionId)
                    return container;
            }
            return _unitsAnimation.GetObstacleContainer(obstacleDescriptionId);
        }

        /// <summary>
        /// The model-space overloads convert the position with View.Model2View and forward to the
        /// Vector3 version.
        /// </summary>
        public void ShowResourceCollectEffect(ResourceId resourceId, int count, FVector pos, bool itsGrave = false)
        {
            ShowResourceCollectEffect(resourceId, count, View.Model2View(pos), itsGrave);
        }

        public void ShowResourceCollectEffect(Cost value, FVector pos, bool itsGrave = false)
        {
            ShowResourceCollectEffect(value.Resource, value.Value, View.Model2View(pos), itsGrave);
        }

        public void ShowResourceCollectEffect(Cost value, Vector3 unityPosition, bool itsGrave = false)
        {
            ShowResourceCollectEffect(value.Resource, value.Value, unityPosition, itsGrave);
        }

        /// <summary>
        /// Shows the resource's pooled 3D effect if it has one, a floating "+count" popup and a 2D
        /// counter effect; zero or negative counts show nothing at all.
        /// </summary>
        public void ShowResourceCollectEffect(ResourceId resourceId, int count, Vector3 unityPosition, bool itsGrave = false, bool useTextOffset = false)
        {
            if (count <= 0)
                return;

            GameObject effect = Share.PrefabLinks.GetResourceCollectEffect(resourceId);
            if (effect != null)
            {
                _effectsPool.GetFromPool(effect).transform.position = unityPosition;
            }

            PoolManager.PooledObject pool = _iconPoolAddResource.GetPooledObject(8);
            AddResources popup = pool.Model.GetComponent<AddResources>();
            
            // Raises the popup by 1.5 units. With useTextOffset each resource gets an extra offset
            // of twice its enum value, so the gold and steam popups from one ship unload sit at
            // different heights.
            unityPosition.y += 1.5f + (useTextOffset ? ((int) resourceId)*2 : 0);
            popup.StartAnimation(resourceId, "+" + count, unityPosition, pool);
            _homeSceneLayer.ShowResourceCollectEffect2D(resourceId, count, unityPosition, itsGrave);
        }

        public void MyClanRequestTroops()
        {
            _selected.ActionRequestTroops();
        }

        public void OnBaseChanged()
        {
            SyncCity();
        }

        /// <summary>
        /// Indexes by building.Index directly, so the building must already have a container.
        /// </summary>
        public void UpdateBuildingIcons(Building building)
        {
            Container<IComponent> container = _buildingContainers[building.Index];
            if (container != null)
            {
                SyncProgress(container, building);
            }
        }

        public void DisableTutorialArrow()
        {
            if (_tutorialArrow != null)
                TutorialArrow(_tutorialArrow, false);
        }

        /// <summary>
        /// Shows or hides the arrow above one city object and returns true only when an arrow
        /// component was created or removed. Showing first hides any arrow already shown. If a
        /// ModelAboveComponent already exists, it is re-pointed at the model root and the method
        /// returns false. Hiding clears _tutorialArrow only when obj is the tracked object.
        /// </summary>
        public bool TutorialArrow(ICityObject obj, bool show = true, bool disableAfterClick = false)
        {
            // Nothing to hide.
            if (!show && _tutorialArrow == null)
                return false;

            if (show && _tutorialArrow != null)
                TutorialArrow(_tutorialArrow, false);

            if (!show && _tutorialArrow == obj)
                _tutorialArrow = null;
            
            bool result = false;
            
            Container<IComponent> container = GetContainer(obj);

            if (container != null)
            {
                var aboveComponent = container.Get<ModelAboveComponent>();
                if (show)
                {
                    var model = container.Get<I3DModelComponent>();
                    _tutorialArrow = obj;
                    _tutorialArrowDisableAfterClick = disableAfterClick;
                    if (aboveComponent == null)
                    {
                        GameObject arrow = Object.Instantiate(Share.PrefabLinks.TutorialArrowPrefab);
                        arrow.transform.SetParent(Root.transform);
                        // The arrow follows the model root with an upward offset of 0.4.
                        aboveComponent = new ModelAboveComponent(arrow, model.Root.transform, new Vector3(0, 0.4f));
                        container.Add(aboveComponent);
                        result = true;
                    }
                    else
                    {
                        aboveComponent.Owner = model.Root.transform;
                    }
                }
                else
                {
                    if (aboveComponent != null)
                    {
                        result = true;
                        container.Remove(aboveComponent, true);
                    }
                }
            }
            else if(show)
            {
                // Only showing reports an unknown object; hiding one silently returns false.
                Debug.LogError("TutorialArrow for unknown object=" + obj);
            }
            
            return result;
        }

        /// <summary>
        /// Per-frame work runs only once the scene's bundles are ready. Simulation ticks come
        /// first, then selection and grid, building and obstacle components, resource-driven icon
        /// refresh, restoration playback, icon sorting, queued popups and the ad timers.
        /// </summary>
        public override void Update()
        {
            base.Update();

            Share.Graphics.Fps.Frame(0);

            if(!CheckBundlesReady())
                return;

            CheckForCameraEnterMove();

            bool tick = false;
            // Consumes every pending tick; the units animation ticks once per frame even when
            // several ticks were due.
            while (Share.Tick.UpdateCurentTick())
            {
                tick = true;
            }
            if (tick)
            {
                _unitsAnimation.Tick();
            }


            _selected.Update();
            _buildingsGrid.Update();

            for (int i = 0; i < _buildingContainers.Count; i++)
            {
                _buildingContainers[i].GetAllOf(_tmpUpdatable);
                for (int j = 0; j < _tmpUpdatable.Count; j++)
                {
                    _tmpUpdatable[j].Update();
                }
            }
            
            _unitsAnimation.Update();
            PeopleAnimation.Update();
            
            // Iterates obstacle containers backwards, so RemoveAt(i) does not shift containers not
            // yet visited.
            for (int i = _obstacleContainers.Count; i-- > 0; )
            {
                Container<IComponent> container = _obstacleContainers[i];
                container.GetAllOf(_tmpUpdatable);
                for (int j = 0; j < _tmpUpdatable.Count; j++)
                {
                    _tmpUpdatable[j].Update();
                }

                container.GetAllOf(_tmpDeath);
                for (int j = 0; j < _tmpDeath.Count; j++)
                {
                    // One component asking for removal is enough to destroy the whole container;
                    // break leaves the loop over a container that no longer exists.
                    if (_tmpDeath[j].NeedDestroyContainer)
                    {
                        container.DestroyAll();
                        _obstacleContainers.RemoveAt(i);
                        break;
                    }
                }
            }

            // Skipped while no building containers exist, for example between ClearContainers and
            // the next SyncCity.
            if (_buildingContainers.Count > 0)
            {
                if (Share.City.Resources.Value.Gold != _lastResourceGold ||
                    Share.City.Resources.Value.Steam != _lastResourceSteam ||
                    Share.City.Weapons.CapacityAvailable(WeaponType.Spell) != _lastSpellCapacity ||
                    Share.City.Weapons.CapacityAvailable(WeaponType.Unit) != _lastUnitCapacity)
                {
                    ResourcesChanges();
                }
            }

            if (_restoreBase != null && _restoreBase.Update())
                _restoreBase = null;

            _iconsResorter.CheckCameraForNeedRsort(Share.Graphics.Camera3D.CameraRaw, _buildingContainers);

            int bufferedResCollect = _resCollectQueue.Count;
            if (bufferedResCollect > 0)
            {
                // Caps grave popups at three per frame; for example, 40 queued graves take 14
                // frames to show.
                int argNumGrave = Mathf.Min(3, bufferedResCollect);
                for (int i = 0; i < argNumGrave; i++)
                {
                    ResCollectData arg = _resCollectQueue.Dequeue();
                    ShowResourceCollectEffect(arg.ResourceId, arg.Count, arg.Position, arg.itsGrave);
                }
            }

            // The first run only schedules the ad timer AdsPeriod seconds ahead. After that, an
            // elapsed deadline triggers AdsAddIcon, which always sets a new deadline.
            if (_adsNextTime <= 0)
            {
                _adsNextTime = Time.realtimeSinceStartup + AdsPeriod;
            } else if (_adsNextTime < Time.realtimeSinceStartup)
            {
                AdsAddIcon();
            }

            if (_removeSpells > 0)
            {
                if (!AdsHelper.IsShow)
                {
                    // Counts down frames while no ad is on screen. After 15 such frames
                    // RemoveSpells runs once, and a gem popup appears at the clicked ad icon's
                    // position when one was recorded.
                    if ((_removeSpells -= 1) <= 0)
                    {
                        Debug.LogWarning("HomeScene.RemoveSpells");
                        Share.CityService.RemoveSpells();
                        if (_adsPosition != Vector3.zero)
                            ShowResourceCollectEffect(ResourceId.Gems, Share.ConfigCity.Misc.AdGems, _adsPosition);
                    }
                }
            }
        }

        public void OnAchievementCollected()
        {
            _homeSceneLayer.AchievementsBlock.UpdateUnseen();
        }

        public void HideSpecialOffer()
        {
            _homeSceneLayer.HideSpecialOffer();
        }

        /// <summary>
        /// Hands the obstacle root to a caller and forgets the obstacle containers without
        /// destroying them; the -1 count forces SyncCity on the next activation.
        /// </summary>
        public Transform GetAllObstacleModels()
        {
            _lastObastaclesCount = -1;
            _obstacleContainers.Clear();
            return _obstaclesLayer.transform;
        }

        /// <summary>
        /// Resyncs the whole city when the editor's PVE mode changed or when the building or
        /// obstacle count no longer matches the last sync. Otherwise it only refreshes resources
        /// and models. It then restores the backdrop, camera, ad timer and sounds.
        /// </summary>
        protected override void OnActivated()
        {
            Share.SoundManager.OnChangeSoundSet(SoundSet.HomeScene);

            base.OnActivated();
            CameraMover.CameraHeightStart = _homeCameraDefaultHeight;
            Share.PrimaryScenes.Chat.Attach(this);

            bool sync = false;

            if (Share.IsEditor)
            {
                if (_lastPveBase != Share.IsPveEditor)
                {
                    _lastPveBase = Share.IsPveEditor;
                    sync = true;
                }
            }
            if (_lastBuildingsCount != Share.City.Buildings.Count || _lastObastaclesCount != Share.City.Obstacles.Count) sync = true;
            if (sync)
            {
                SyncCity();
            }
            else
            {
                ResourcesChanges();
                UpdateBuildingsModel();
                ClanWarsRewardLayer.CheckShowClanWarsReward();
            }
            
            BackgroundEnvironment.BackgroundType bgType = Share.IsPveEditor
                ? BackgroundEnvironment.BackgroundType.PveMap
                : BackgroundEnvironment.BackgroundType.Base;

            Share.Graphics.SwitchBackgroundTo(bgType);
            
            // With no saved state the camera is left as it is. After the robots-attack tutorial
            // step it goes to the HQ. Right after the intro it jumps to a fixed pose and eases to
            // the HQ. Otherwise the saved pose returns.
            if (HomeCameraState != null)
            {
                if (QuestsUtils.TutorialAfterRobotsAttackedUs())
                {
                    var hqPosition = Share.User.City.Buildings.Hq().Position;
                    CameraUtilsEx.ToDefault(hqPosition);
                }
                else
                {
                    int tutorialState = QuestsUtils.TutorialStage();
                    if (tutorialState > 0 && Share.PrimaryScenes.IntroSceneMade() && Share.PrimaryScenes.IntroScene.Played)
                    {
                        // Cleared so the intro pose is applied only once.
                        Share.PrimaryScenes.IntroScene.Played = false;
                        Transform camTransform = Share.Graphics.Camera3D.CameraTransform;
                        camTransform.position = CameraPositionAfterIntro;
                        camTransform.rotation = CameraRotationAfterIntro;

                        var hqPosition = Share.User.City.Buildings.Hq().Position;
                        CameraUtilsEx.ToDefault(hqPosition, 0.1f);                        
                    }
                    else
                    {
                        Share.Graphics.Camera3D.SetCameraState(HomeCameraState);
                    }
                }
            }
            
            // An ad deadline that passed while the scene was away is pushed 12 seconds ahead
            // instead of firing at once.
            if (_adsNextTime > 0 && _adsNextTime < Time.realtimeSinceStartup)
            {
                _adsNextTime = Time.realtimeSinceStartup + 12.0f;
            }

            _unitsAnimation.SceneActivated(Time.realtimeSinceStartup - _lastDeactivateTime);
            _selected.UpdateActions();

            Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.HomeScenePreset);

            Share.SoundManager.PauseAllSounds(Name, false);

            PlatformLoginUtils.SetScores(Share.User.Rating); 
        }
        

        /// <summary>
        /// Restores the global camera height default, stops camera motion and saves its pose, hides
        /// ads and pauses sounds. Queued grave popups are discarded, and the tutorial arrow
        /// survives only while a tutorial runs.
        /// </summary>
        protected override void OnDeactivated()
        {
            CameraMover.CameraHeightStart = 22.0f;

            Share.Graphics.Fps.Pause(0);
            AdsHelper.Hide();
            ClearHint();
            CameraController cameraController = Share.Graphics.Camera3D;
            cameraController.StopMove();
            // An interrupted animator flight leaves the camera mid-path, so it is reset to the
            // buildings' mass center before the pose is saved.
            if (cameraController.AnimatorMoving)
            {
                cameraController.StopAnimatorMove();
                Share.Graphics.ResetCamera(BuildingsMassCenter(), Share.City.Config.Building.CitySize);
            }

            HomeCameraState = Share.Graphics.Camera3D.GetCameraState();

            if (!QuestsUtils.InTutorial())
                DisableTutorialArrow();

            Share.SoundManager.PauseAllSounds(Name);
            
            _selected.OnSceneDeactivated();
            _lastDeactivateTime = Time.realtimeSinceStartup;
            if (_resCollectQueue.Count > 0)
                _resCollectQueue.Clear();
			
			_congratulationsLayer.Active = false;
			
            base.OnDeactivated();
        }

        /// <summary>
        /// Builds the city before setting up the camera, because the camera height depends on the
        /// building count.
        /// </summary>
        protected override void Init()
        {
            SyncCity();
            InitCameraHeightAndMovingParams();
            HotkeysUtils.AddArrowsCameraMove(this);
            _lastDeactivateTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Picks the default camera height and start pose. During the fly-around the height is
        /// fixed at 22. Otherwise it scales with buildings that are neither walls nor traps, and
        /// Mathf.Lerp clamps t. So 5 or fewer give 15, 30 or more give 22, and 20 give t = 0.6, a
        /// height of 19.2.
        /// </summary>
        private void InitCameraHeightAndMovingParams()
        {
            CheckForCameraEnterMove();
            
            if (Share.Graphics.Camera3D.AnimatorMoving)
            {
                _homeCameraDefaultHeight = 22;
                CameraMover.CameraHeightStart = _homeCameraDefaultHeight;
                
                Share.Graphics.ResetCamera();
            }
            else
            {
                Buildings buildings = Share.City.Buildings;
                int buildingsCount = buildings.Count;
                int wallsCount = buildings.CountType(SpecialBuilding.Wall);
                int trapsCount = buildings.CountType(SpecialBuilding.Trap);
                
                _homeCameraDefaultHeight = Mathf.Lerp(15, 22.0f, (buildingsCount - wallsCount - trapsCount - 5) / 25.0f);
                CameraMover.CameraHeightStart = _homeCameraDefaultHeight; 
                
                Share.Graphics.ResetCamera();

                // The tutorial either starts its scripted move on the first quest or centers on
                // the HQ; outside the tutorial the camera frames the buildings' mass center.
                if (QuestsUtils.InTutorial())
                {
                    if (QuestsUtils.TutorialFirstQuest())
                        Share.Graphics.Camera3D.StartTutorialMove();
                    else
                    {
                        var hqPosition = Share.User.City.Buildings.Hq().Position;
                        Share.Graphics.Camera3D.MoveToEx(hqPosition, TutorialMovedCenter, 1.0f);
                    }
                }
                else
                {
                    Share.Graphics.ResetCamera(Share.User.City.Buildings.MassCenter(), Share.ConfigCity.Building.CitySize);
                }
            }
        }

        /// <summary>
        /// One-shot: the flag is cleared whether or not the fly-around starts. The fly-around plays
        /// only below HQ level 3, outside the listed tutorial steps and when no animator move is
        /// running. On the web-with-editor platform only the sound plays.
        /// </summary>
        private void CheckForCameraEnterMove()
        {
            if (StartCameraFlyAround)
            {
                if (Share.User.HqLevel < 3 &&
                    !QuestsUtils.IsTutorialRobotsAttackUs() &&
                    !QuestsUtils.TutorialFirstQuest() &&
                    !QuestsUtils.TutorialNeedProduce() &&
                    !Share.Graphics.Camera3D.AnimatorMoving)
                {
                    AudioSounds.Intro.Play();

                    if (!global::Unity.Utils.Platform.WebWithEditor)
                        Share.Graphics.Camera3D.StartOnEnterMove();
                }

                StartCameraFlyAround = false;
            }
        }

        void SetArmyOverviewButton()
        {
            // The army overview button is visible only when the city has a producer building;
            // BuildingChanged also turns it on when a producer finishes.
            _homeSceneLayer.ArmyOverviewButton.SetActive(Share.City.Buildings.GetProducers().Any());
        }

        /// <summary>
        /// Moves event subscriptions from the previous city, user and quests to the new ones
        /// whenever a reference changes. Old handlers are removed first so no handler is attached
        /// twice, and the chat is re-entered for each new city.
        /// </summary>
        void UpdateCityEvents(City newCity, BelriNex.Model.User.User newUser, Quests newQuests)
        {
            if (newCity != _lastCity)
            {
                if (_lastCity != null)
                {
                    _lastCity.Buildings.Added -= BuildingAdded;
                    _lastCity.Buildings.Changed -= BuildingChanged;
                    _lastCity.Buildings.Removed -= BuildingRemoved;

                    _lastCity.Obstacles.Added -= AddStaticObstacle;
                    _lastCity.Obstacles.Changed -= ObstacleChanged;
                    _lastCity.Obstacles.Removed -= ObstacleRemoved;
                    _lastCity.Weapons.WeaponChanged -= OnProducedRemoved;

                    StatisticUtils.Unsubscribe(_lastCity);
                }

                _lastCity = newCity;

                newCity.Buildings.Added += BuildingAdded;
                newCity.Buildings.Changed += BuildingChanged;
                newCity.Buildings.Removed += BuildingRemoved;

                newCity.Obstacles.Added += AddStaticObstacle;
                newCity.Obstacles.Changed += ObstacleChanged;
                newCity.Obstacles.Removed += ObstacleRemoved;
                newCity.Weapons.WeaponChanged += OnProducedRemoved;

                StatisticUtils.Subscribe(newCity);

                SubscribeChat();
            }

            if (newUser != _lastUser)
            {
                if (_lastUser != null)
                {
                    _lastUser.Achievements.Complete -= OnAchievementComplete;
                    _lastUser.Payments.OnAdd -= Payments_OnAdd;
                    _homeSceneLayer.RemoveUserEvents(_lastUser);
                    // OnReconnect runs only when an earlier user is being replaced, not on the
                    // first sync.
                    _homeSceneLayer.OnReconnect();
                }
                
                _lastUser = newUser;
                
                _lastUser.Achievements.Complete += OnAchievementComplete;
                _lastUser.Payments.OnAdd += Payments_OnAdd;
                _homeSceneLayer.AddUserEvents(_lastUser);
            }

            if (newQuests != _lastQuests)
            {
                if (_lastQuests != null)
                {
                    _lastQuests.QuestComplete -= OnQuestComplete;
                }

                _lastQuests = newQuests;

                _lastQuests.QuestComplete += OnQuestComplete;
            }
        }

        private void SubscribeChat()
        {
            Share.Client.Chat.Enter(
                LangGroup.GetLanguageGroupId(),
                LangGroup.GetLanguageId());
            Share.PrimaryScenes.Chat.Subscribe();
        }
        
        /// <summary>
        /// When units are produced and every unit producer has stopped, schedules ArmyReady one
        /// second later; at most one is scheduled per second.
        /// </summary>
        void OnProducedRemoved(WeaponType type, int descId, int count, ProducerBuilding producer)
        {
            if (type == WeaponType.Unit && count > 0 && producer != null)
            {
                if (ProducerViewScript.AllStopped(WeaponType.Unit))
                {
                    if (DateTime.UtcNow - _lastProduced > TimeSpan.FromSeconds(1))
                    {
                        _lastProduced = DateTime.UtcNow;
                        Share.ClientContext.Enqueue(ArmyReady, TimeSpan.FromMilliseconds(1000));
                    }
                }   
            }
        }

        /// <summary>
        /// Builds a purchase summary: the extra building's localized name if there is one, then
        /// each resource as an inline sprite tag followed by its amount, such as a gem sprite then
        /// 500, joined by commas.
        /// </summary>
        void Payments_OnAdd(Cost[] resources, int extraBuildingDescriptionId)
        {
            var textList = new List<string>();
            if (extraBuildingDescriptionId != 0)
            {
                textList.Add(Lang.Instance[Share.ConfigCity.Building[extraBuildingDescriptionId].DisplayNameLang()]);
            }

            if (resources != null)
                foreach (var cost in resources)
                {
                    textList.Add(ResourceToTextSprite(cost.Resource) + cost.Value);
                }
            MessageBoxLayer.ShowOkDialog(LangUtils.Lang("BuyGems.Title"), LangUtils.Lang("BuyGems.Successfully") + " " + string.Join(", ", textList.ToArray()));
        }

        /// <summary>
        /// Unlisted resources produce an empty sprite name inside the tag.
        /// </summary>
        static string ResourceToTextSprite(ResourceId resource)
        {
            string name;
            switch (resource)
            {
                case ResourceId.Gems:
                    name = "gem";
                    break;
                case ResourceId.Gold:
                    name = "gold";
                    break;
                case ResourceId.Steam:
                    name = "steam";
                    break;
                case ResourceId.Spice:
                    name = "spice";
                    break;
                default:
                    name = string.Empty;
                    break;
            }
            return "<sprite=\"TextImages\" name=\"" + name + "\">";
        }


        /// <summary>
        /// Rechecks when it fires, since production may have resumed during the delay.
        /// </summary>
        void ArmyReady()
        {
            if (ProducerViewScript.AllStopped(WeaponType.Unit))
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ArmyReady"), false);
        }

        /// <summary>
        /// Full rebuild from Share.City: rewires events, drops selection and containers, resets the
        /// grid, then creates containers for every building in index order and every static
        /// obstacle. Storage caches are refreshed before AddBuilding so SyncProgress reads current
        /// crowded flags. Entry dialogs, navigation, animations and obstacle batching follow.
        /// </summary>
        void SyncCity()
        {
            _homeSceneLayer.UpdateIdleLimit();

            UpdateCityEvents(Share.City, Share.User, Share.Quests);
            
            SelectNone();

            if (_needClearBundles)
            {
                _needClearBundles = false;
                if (global::Unity.Utils.Platform.HasLowMemory)
                {
                    Share.PrefabLinks.Buildings.Clear();
                    Share.PrefabLinks.UnitLinks.Clear();
                }
            }
            
            ClearContainers();
            ((GridForBuildings)_buildingsGrid.Grid).Set(Share.City);
            UpdateAllBuildingStorages();

            _lastBuildingsCount = Share.City.Buildings.Count;
            // Buildings are added in index order, which the count check in AddBuilding expects.
            for (int i = 0; i < _lastBuildingsCount; i++)
            {
                Building building = Share.City.Buildings[i];
                AddBuilding(building);
            }
            _lastObastaclesCount = Share.City.Obstacles.Count;
            for (int i = 0; i < _lastObastaclesCount; i++)
            {
                Obstacle obstacle = Share.City.Obstacles[i];
                AddStaticObstacle(obstacle);
            }

            DoEnterActions();
            
            NavigationMap.Init(Share.City);
            _unitsAnimation.City = Share.City;
            PeopleAnimation.Init(Share.City);
            _buildingsGrid.Update();
            ObstaclesBatcher.BatchObstacles();

            CheckBundlesLoaded();
            PatchTargetFps();
        }
        
        private bool _fpsPatched;

        /// <summary>
        /// Applies a platform-specific target-fps setting once, on Android, standalone or iPhone,
        /// and may lift the frame cap (Unity treats -1 as the platform default). Other platforms
        /// return before _fpsPatched is set, so they are checked again on every sync.
        /// </summary>
        void PatchTargetFps()
        {
            if (_fpsPatched)
                return;
			
			string platform;
			
			if (global::Unity.Utils.Platform.Android)
				platform = "fpsA";
			else if (global::Unity.Utils.Platform.Standalone)
				platform = "fpsS";
			else if (global::Unity.Utils.Platform.IPhone)
				platform = "fpsI";
			else
				return;
            
            bool unlimit = SplitUtils.SplitTargetFps(platform);
            _fpsPatched = true;
            if (unlimit)
                Application.targetFrameRate = -1;
        }

        /// <summary>
        /// Destroys every building and obstacle container and drops the restoration playback.
        /// Selection is cleared first so it does not point at destroyed models. The -1 count forces
        /// a full SyncCity on the next activation.
        /// </summary>
        void ClearContainers()
        {
            if (_selected.SelectedCount > 0)
            {
                _selected.SelectNone();
                _selected.UpdateActions();
            }

            _buildingContainers.DestroyAll();
            _buildingContainers.Clear();
            _obstacleContainers.DestroyAll();
            _obstacleContainers.Clear();

            _restoreBase = null;
            _lastBuildingsCount = -1;
        }

        /// <summary>
        /// Only a different scene using BackingSceneMode.Generate, while this one is inactive,
        /// frees the containers and animations; the next activation rebuilds them.
        /// </summary>
        private void OnTopSceneChanged(SceneBase scene)
        {
            if (scene != this &&
                scene.BackingStyle == BackingSceneMode.Generate &&
                !Active)
            {
                _needClearBundles = true;
                ClearContainers();
                _unitsAnimation.Clear();
                PeopleAnimation.Clear();
            }
        }

        /// <summary>
        /// Runs the entry dialog chain once a session is active. Offline attack events outside the
        /// tutorial show the destroyed buildings paused plus the greetings layer, whose close
        /// re-enters this method. Otherwise each check that shows a dialog gets this method as its
        /// close callback and returns, so the chain resumes when that dialog closes. An early
        /// return leaves InEnterActions true and skips the offline construction check until a later
        /// run completes. Exceptions are logged and end the chain.
        /// </summary>
        private void DoEnterActions()
        {
            if (!Share.Client.SessionActive)
                return;

            InEnterActions = true;

            try
            {
                OfflineEvents events = Share.User.OfflineEvents;
                if (events.Count > 0)
                {
                    if (!QuestsUtils.InTutorial())
                    {
                        ShowDestroyedBuildings(events.Damages, true);

                        AttackedGreetingsLayer.Show(events, OnAttackedGreetingsClose);
                        return;
                    }
                }
                AttackedGreetingsLayer.ClearOfflineActions();

                // No entry dialogs appear while a new building is being placed.
                if (!SelectedNewBuilding())
                {
                    if (GetResourcesLayer.CheckShowSamsungWelcomeReward(DoEnterActions))
                        return;

                    if (ClanWarsRewardLayer.CheckShowClanWarsReward(DoEnterActions))
                        return;

                    if (CheckShowInviteToMobile(DoEnterActions))
                        return;

                    if (CheckShowPleaseLink(DoEnterActions))
                        return;

                    Layer.DoEnterActions();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            InEnterActions = false;

            CheckForOfflineConstructedBuildings();
        }

        /// <summary>
        /// Congratulates buildings registered as under construction that finished while the player
        /// was away, then unregisters them.
        /// </summary>
        private void CheckForOfflineConstructedBuildings()
        {
            foreach (var building in Share.City.Buildings)
            {
                if (!building.UnderConstruction && UserLocalData.HasRegisteredConstruction(building.Index))
                {
                    Congratulate(building, BuildingChangeReason.Constructed);
                    UserLocalData.UnregisterConstruction(building.Index);
                }
            }
        }

        private bool CheckShowPleaseLink(Action onClose)
        {
            return PleaseLinkLayer.CheckShow(onClose);
        }

        /// <summary>
        /// Shown only when the config allows it, on the listed web platforms or in the editor,
        /// outside the tutorial, and when InviteToMobileLayer.CheckTime allows.
        /// </summary>
        private bool CheckShowInviteToMobile(Action onClose)
        {
            if (Share.ConfigCity.Misc.ShowInviteMobile)
                if (GamePlatform.Vk || GamePlatform.Ok || GamePlatform.Gameroom || global::Unity.Utils.Platform.Editor)
                    if (!QuestsUtils.InTutorial() && InviteToMobileLayer.CheckTime())
                    {
                        InviteToMobileLayer.Show(onClose);
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Resumes the paused restoration playback and continues the entry chain.
        /// </summary>
        void OnAttackedGreetingsClose()
        {
            if(_restoreBase != null)
                _restoreBase.Pause = false;
            HideSpecialOffer();
            DoEnterActions();            
        }

        /// <summary>
        /// Refreshes cached resources and storage fills, rebuilds models only when a fill or
        /// crowded flag changed, then forces every building icon to update.
        /// </summary>
        void ResourcesChanges()
        {
            if (UpdateAllBuildingStorages())
                UpdateBuildingsModel();

            for (int i = 0; i < _buildingContainers.Count; i++)
            {
                _buildingContainers[i].GetAllOf(_tmpUpdatableIcon);
                for (int j = 0; j < _tmpUpdatableIcon.Count; j++)
                {
                    _tmpUpdatableIcon[j].UpdateNow();
                }
            }
        }

        /// <summary>
        /// Caches gold and steam (truncated to int) plus spell and unit capacity, and recomputes
        /// the crowded flags. A resource counts as crowded when its capacity fill ratio is at least
        /// 1.0. Returns true when any storage fill, weapon fill or crowded flag changed.
        /// </summary>
        bool UpdateAllBuildingStorages()
        {
            _lastResourceGold = (int)Share.City.Resources.Value.Gold;
            _lastResourceSteam = (int)Share.City.Resources.Value.Steam;

            _lastSpellCapacity = Share.City.Weapons.CapacityAvailable(WeaponType.Spell);
            _lastUnitCapacity = Share.City.Weapons.CapacityAvailable(WeaponType.Unit);

            var crowdedGoldNew = Share.City.ResourceCapacityFilled(ResourceId.Gold) >= 1.0f;
            var crowdedSteamNew = Share.City.ResourceCapacityFilled(ResourceId.Steam) >= 1.0f;

            bool updateCrowded = crowdedGoldNew != _lastGoldCrowded || (crowdedSteamNew != _lastSteamCrowded);
            _lastGoldCrowded = crowdedGoldNew;
            _lastSteamCrowded = crowdedSteamNew;

            bool fillGoldChanged = UpdateBuildingFill(ResourceId.Gold);
            bool fillSteamChanged = UpdateBuildingFill(ResourceId.Steam);
            bool fillWeaponChanged = UpdateWeaponsFill();

            return fillGoldChanged || fillSteamChanged || fillWeaponChanged || updateCrowded;
        }

        /// <summary>
        /// Applies each result from BuildingUtils.FillStorages, a building index with a count, to
        /// that storage building; returns true if any storage reported a change. A key that is not
        /// a StorageBuilding throws on the cast.
        /// </summary>
        bool UpdateBuildingFill(ResourceId resource)
        {
            bool result = false;
            IEnumerable<KeyValuePair<int, int>> fills = BuildingUtils.FillStorages(Share.City, resource);
            foreach (KeyValuePair<int, int> fill in fills)
            {
                var building = (StorageBuilding)Share.City.Buildings[fill.Key];
                if (building.UpdateStorageCount(resource, fill.Value))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Filled when the produced weight exactly equals a positive capacity, Full otherwise,
        /// including when capacity is zero.
        /// </summary>
        BuildingFill WeaponTypeFill(WeaponType type)
        {
            int capacity = Share.City.Buildings.WeaponCapacity(type);
            int weight = Share.City.Weapons.ProducedWeight(type);
            return capacity > 0 && weight == capacity
                ? BuildingFill.Filled
                : BuildingFill.Full;
        }

        /// <summary>
        /// Camps take the unit fill and spell producers take the spell fill; other buildings keep
        /// theirs. The value 666 only marks that neither case applied. Returns true if any
        /// building's fill changed.
        /// </summary>
        bool UpdateWeaponsFill()
        {
            bool result = false;
            BuildingFill unitFill = WeaponTypeFill(WeaponType.Unit);
            BuildingFill spellFill = WeaponTypeFill(WeaponType.Spell);
            foreach (Building building in Share.City.Buildings)
            {
                BuildingFill newFill = (BuildingFill) 666;
                if (building is CampBuilding)
                    newFill = unitFill;
                var producer = building as ProducerBuilding;
                if (producer != null)
                {
                    if (producer.ProduceType == WeaponType.Spell)
                        newFill = spellFill;
                }

                if (newFill != (BuildingFill) 666)
                {
                    if (building.Fill != newFill)
                    {
                        result = true;
                        building.Fill = newFill;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unloads the ship's hold and shows gold and steam popups at the ship; when both amounts
        /// are positive they are offset to different heights.
        /// </summary>
        void DoUnloadPveShip(Vector3 pos)
        {
            Resources? resource = PveUtils.DoUnloadHold();
            if(resource.HasValue)
            {
                int gold = (int) resource.Value.Gold; 
                int steam = (int)resource.Value.Steam;

                bool showBoth = gold > 0 && steam > 0;

                ShowResourceCollectEffect(ResourceId.Gold, gold, pos, false, showBoth);
                ShowResourceCollectEffect(ResourceId.Steam, steam, pos, false, showBoth);
            }
        }

#region public interface
        public bool TeslaVisibleOnStart()
        {
            return true;
        }
#endregion

        /// <summary>
        /// Construction registration happens even when inactive, but an inactive scene drops all
        /// containers instead of patching them. An active scene appends a container, refreshes
        /// resources, grid, animation and navigation, and invalidates the mass-center cache.
        /// </summary>
        void BuildingAdded(Building building)
        {
            RegisterConstruction(building);
            
            if (!Active)
            {
                ClearContainers();
                return;
            }
            
            AddBuilding(building);
            ResourcesChanges();
            _buildingsGrid.Grid.Recreate(true);
            _unitsAnimation.OnBuildingAdded(building);
            NavigationMap.Init(Share.City);
            
            _buildingsMassCenterCalculated = false;
            // Keeps the count equal to the city's, so OnActivated does not resync needlessly.
            _lastBuildingsCount++;
        }

        void OnQuestComplete(Int32 quest)
        {
            // Congratulates only quests that are collectable and pass BaseQuestPanel.IsOk.
            if (Share.Quests.Collectable.Contains(quest))
            {
                if (BaseQuestPanel.IsOk(quest))
                {
                    Congratulate(quest);
                }
            }
        }
        
        void OnAchievementComplete(AchievementId achievement, int level)
        {
            Congratulate(achievement, level);
        }
        
        /// <summary>
        /// Only finished constructions of buildings other than walls and traps are congratulated.
        /// </summary>
        void Congratulate(Building building, BuildingChangeReason reason)
        {
            if (!CongratulationsLayer.CongratulationsEnabled())
                return;
            
            if (building != null && reason == BuildingChangeReason.Constructed &&
                !building.Description.IsWall &&
                !building.Description.IsTrap)
            {
                _congratulationsLayer.Add(building);
            }
        }

        void Congratulate(int completedQuestId)
        {
            if (!CongratulationsLayer.CongratulationsEnabled())
                return;
            
            _congratulationsLayer.Add(completedQuestId);
        }

        void Congratulate(AchievementId completedAchievementId, int level)
        {
            if (!CongratulationsLayer.CongratulationsEnabled())
                return;
            
            _congratulationsLayer.Add(completedAchievementId, level);
        }

        /// <summary>
        /// Remembers an unfinished construction by building index in local data, so
        /// CheckForOfflineConstructedBuildings can congratulate it later. Skipped in the tutorial,
        /// for walls, traps and builders, and when congratulations are off; UnregisterConstruction
        /// applies the same filter.
        /// </summary>
        public void RegisterConstruction(Building building)
        {
            SpecialBuilding specialType = building.Description.SpecialType;
            if (QuestsUtils.InTutorial() ||
                specialType == SpecialBuilding.Wall ||
                specialType == SpecialBuilding.Trap ||
                specialType == SpecialBuilding.Builder ||
                !CongratulationsLayer.CongratulationsEnabled())
                return;
            UserLocalData.RegisterConstruction(building.Index);
        }

        public void UnregisterConstruction(Building building)
        {
            SpecialBuilding specialType = building.Description.SpecialType;
            if (QuestsUtils.InTutorial() ||
                specialType == SpecialBuilding.Wall ||
                specialType == SpecialBuilding.Trap ||
                specialType == SpecialBuilding.Builder ||
                !CongratulationsLayer.CongratulationsEnabled())
                return;
            UserLocalData.UnregisterConstruction(building.Index);
        }

        /// <summary>
        /// Congratulation and construction bookkeeping run even when inactive; everything after the
        /// Active check updates visuals for an active scene.
        /// </summary>
        void BuildingChanged(Building building, BuildingChangeReason reason)
        {
            Congratulate(building, reason);
            
            if (reason == BuildingChangeReason.ConstructionStarted)
            {
                RegisterConstruction(building);
            }
            else if (reason == BuildingChangeReason.ConstructionCancelled ||
                reason == BuildingChangeReason.Constructed)
            {
                UnregisterConstruction(building);
            }

            if (!Active)
                return;

            if (reason == BuildingChangeReason.HqLevelUp)
            {
                Layer.UpdateSpecialOfferButtonState();
            }

            if (reason == BuildingChangeReason.Constructed)
            {
                // Mine capacity is refreshed when a mine finishes.
                var mineBuilding = building as MineBuilding;
                if (mineBuilding != null)
                    (building as MineBuilding).UpdateMaxMinesCapacity();

                if (QuestsUtils.InTutorial())
                {
                    // Tutorial builds report whether the player used immediate completion.
                    Share.Statistic.SendEvent(
                        string.Format("tutorial_build_{0}_finish", building.Description.Name),
                        "accelerate",
                        _selected.UsedImmediate ? "1" : "0",
                        true);
                }
                ShowConstructionDone(building.Position, building.Description.Width.ToInt());
            }

            // A reloaded trap shows the same done effect as a finished construction.
            if (building is TrapBuilding && reason == BuildingChangeReason.Reloaded)
            {
                ShowConstructionDone(building.Position, building.Description.Width.ToInt());
            }

            if (reason == BuildingChangeReason.ConstructionStarted ||
                reason == BuildingChangeReason.ConstructionCancelled ||
                reason == BuildingChangeReason.Constructed)
            {
                _homeSceneLayer.UpdateShopButtonNotifier();
            }

            if (_selected.BuildingSelected(building))
            {
                _selected.SelectedBuildingChanged();
            }

            // Buildings without a container slot stop here.
            if (building.Index < 0 || building.Index >= _buildingContainers.Count)
                return;

            Container<IComponent> container = _buildingContainers[building.Index];
            container.GetAllOf(_tmpCityObject);
            for (int i = 0; i < _tmpCityObject.Count; i++)
            {
                _tmpCityObject[i].UpdateModel();
            }
            SyncProgress(container, building);
            ResourcesChanges();
            // Turns on the army button as soon as a producer finishes, matching the rule in
            // SetArmyOverviewButton.
            if (reason == BuildingChangeReason.Constructed && building is ProducerBuilding &&
                _homeSceneLayer.ArmyOverviewButton.activeSelf == false)
            {
                _homeSceneLayer.ArmyOverviewButton.SetActive(true);
            }
            
            NavigationMap.Init(Share.City);
        }

        /// <summary>
        /// Destroys the removed building's container, moves the container from the replacement
        /// index into its slot, then deletes the replacement slot, so positions keep matching
        /// Building.Index. For example, removing index 2 with replacement 5 puts container 5 into
        /// slot 2 and removes slot 5.
        /// </summary>
        void BuildingRemoved(Building building, int replacement)
        {
            UnregisterConstruction(building);
            
            if (!Active)
            {
                ClearContainers();
                return;
            }
            
            int index = building.Index;
            _buildingContainers[index].DestroyAll();
            _buildingContainers[index] = _buildingContainers[replacement];
            _buildingContainers.RemoveAt(replacement);

            if (_selected.BuildingSelected(building))
            {
                SelectNone();
            }
            _buildingsGrid.Grid.Recreate(true);
            _unitsAnimation.OnBuildingRemoved(building);
            NavigationMap.Init(Share.City);
            ResourcesChanges();

            _buildingsMassCenterCalculated = false;
        }

        /// <summary>
        /// An inactive scene drops its containers; an active one resyncs the obstacle's progress
        /// and icons and refreshes its selection.
        /// </summary>
        void ObstacleChanged(Obstacle obstacle)
        {
            if (!Active)
            {
                ClearContainers();
                return;
            }
            
            Container<IComponent> container = GetObstacleContainer(obstacle);
            if (container == null)
            {
                Debug.LogError("ObstacleChanged but container not found. obstacle=" + obstacle);
            }
            else
            {
                SyncProgress(container, obstacle);
            }
            if (_selected.ObstacleSelected(obstacle))
            {
                _selected.SelectObstacle(obstacle, false);
            }
        }

        /// <summary>
        /// Deselects first, even when inactive. With a container, any reward is shown at the model
        /// or obstacle position. A static obstacle with a model is marked Death and left for Update
        /// to destroy once a death component reports NeedDestroyContainer; one without a model is
        /// removed at once. Flying obstacles' containers are left untouched. Quests, grid and
        /// navigation are updated afterwards.
        /// </summary>
        void ObstacleRemoved(Obstacle obstacle, DateTime when, Cost reward)
        {
            if (_selected.ObstacleSelected(obstacle))
            {
                SelectNone();
            }
            
            if (!Active)
            {
                ClearContainers();
                return;
            }

            ObstacleModelComponent obstacleModel = null;
            Container<IComponent> container = GetObstacleContainer(obstacle);
            if (container != null)
            {
                obstacleModel = container.Get<ObstacleModelComponent>();
                
                if (reward.Value > 0 && Active)
                {
                    if (obstacleModel != null)
                    {
                        ShowResourceCollectEffect(reward, obstacleModel.Model.transform.position);
                    }
                    else
                    {
                        ShowResourceCollectEffect(reward, obstacle.Position);
                    }
                }

                if (!obstacle.IsFlyingObstacle())
                {
                    if (obstacleModel != null && Active)
                    {
                        obstacleModel.Death = true;
                    }
                    else
                    {
                        _obstacleContainers.Remove(container);
                        container.DestroyAll();
                    }
                }
            }
            _obstacleQuests.ObstacleRemoved(obstacle, reward, obstacleModel);
            
            _buildingsGrid.Grid.Recreate(true);
            NavigationMap.Init(Share.City);
        }

        /// <summary>
        /// Maps a clicked model back to its building through OriginalBuilding; returns null when no
        /// container matches or the original is not a Building.
        /// </summary>
        Building FindBuildingByModel(GameObject obj)
        {
            foreach (Container<IComponent> container in _buildingContainers)
            {
                var model = container.Get<BuildingModelComponent>();
                if (model != null && model.Model == obj)
                    return model.OriginalBuilding as Building;
            }
            return null;
        }

        /// <summary>
        /// withFlying also searches the units animation, as GetObstacleContainer does.
        /// </summary>
        Obstacle FindObstacleByModel(GameObject obj, bool withFlying)
        {
            foreach (Container<IComponent> container in _obstacleContainers)
            {
                var model = container.Get<ObstacleModelComponent>();
                if (model != null && model.Model == obj)
                    return model.Obstacle;
            }
            return withFlying ? _unitsAnimation.FindObstacleByModel(obj) : null;
        }

        /// <summary>
        /// Plays fireworks on the HQ container when it has the fireworks component.
        /// </summary>
        public void ShowHqFireworks()
        {
            Container<IComponent> container = GetContainer(_lastCity.Buildings.Hq());
            if (container != null)
            {
                var fireworks = container.Get<HomeHqFireworksComponent>();
                if (fireworks != null)
                {
                    fireworks.Show();
                }
            }
        }

        /// <summary>
        /// Builds one building's container: the model under the buildings root, HQ fireworks, and
        /// optional turret, mode and island components, then syncs icons and appends it. The island
        /// factory can return nothing, so its parenting is guarded. The append position must equal
        /// building.Index, since lookups use the index; otherwise an error is logged.
        /// </summary>
        void AddBuilding(Building building)
        {
            var mineBuilding = building as MineBuilding;
            if (mineBuilding != null)
                (building as MineBuilding).UpdateMaxMinesCapacity();

            var container = new Container<IComponent>(2);
            BuildingModelComponent buildingModel = container.Add(new BuildingModelComponent(building, false, _buildingsGrid.NeighborsController, _lastPveBase ? -1 : 0));
            buildingModel.Root.transform.SetParent(_buildingsLayer.transform, false);

            if (building.Description.SpecialType == SpecialBuilding.Hq)
                container.Add(new HomeHqFireworksComponent(buildingModel));

            // The turret component, if any, is passed on to the mode component.
            var turretModel = container.CheckedAdd(HomeTurretComponent.Create(building, buildingModel, this));

            container.CheckedAdd(BuildingWithModeComponentBase.Create(building, buildingModel, turretModel));

            var islandModel = container.CheckedAdd(IslandModelComponent.Create(building, _buildingsGrid.NeighborsController));
            if (islandModel != null)
                islandModel.Root.transform.SetParent(_islesLayer.transform, false);

            SyncProgress(container, building);
            _buildingContainers.Add(container);

            if (_buildingContainers.Count != building.Index + 1)
            {
                Debug.LogErrorFormat("Count buildingContainers({0}) != new building.Index({1})",
                    _buildingContainers.Count, building.Index);
            }
        }

        /// <summary>
        /// Flying obstacles get no static container.
        /// </summary>
        void AddStaticObstacle(Obstacle obstacle)
        {
            if (obstacle.IsFlyingObstacle())
                return;

            var container = new Container<IComponent>(2);
            ObstacleModelComponent obstacleModel = container.Add(new ObstacleModelComponent(obstacle, false, _buildingsGrid.NeighborsController));
            obstacleModel.Root.transform.SetParent(_obstaclesLayer.transform, false);
            
            _obstacleContainers.Add(container);
            SyncProgress(container, obstacle);
        }

        /// <summary>
        /// Refreshes every building container's models and icons; a building whose index has no
        /// container is logged and skipped.
        /// </summary>
        void UpdateBuildingsModel()
        {
            int count = _buildingContainers.Count;
            foreach (var building in Share.City.Buildings)
            {
                if (building.Index < 0 || building.Index >= count)
                {
                    Debug.LogError("Wrong building.Index=" + building.Index + " at " + building);
                    continue;
                }

                Container<IComponent> container = _buildingContainers[building.Index];
                container.GetAllOf(_tmpCityObject);
                for (int i = 0; i < _tmpCityObject.Count; i++)
                {
                    _tmpCityObject[i].UpdateModel();
                }
                SyncProgress(container, building);
            }
        }

        /// <summary>
        /// Adds or removes the progress bar to match InCollectProgress, then adds extras by
        /// description id: the observatory click icon once, and the ship wreckage component, whose
        /// model is updated on later calls.
        /// </summary>
        public void SyncProgress(Container<IComponent> container, Obstacle obstacle)
        {
            ProgressComponent progress = container.Get<ProgressComponent>();
            bool needProgress = obstacle.InCollectProgress();
            // Acts only when the wanted state and the present state differ.
            if (needProgress != (progress != null))
            {
                if (needProgress)
                {
                    container.Add(new ProgressComponent(
                        container.Get<I3DModelComponent>().Root,
                        obstacle, 
                        _iconPoolProgressbar.GetPooledObject()));
                }
                else
                {
                    container.Remove(progress, true);
                }
            }
            switch (obstacle.DescriptionId)
            {
                case ObservatoryObstacleId:
                    if (container.Get<ObservatoryClickmeComponent>() == null)
                    {
                        container.Add(new ObservatoryClickmeComponent(container.Get<I3DModelComponent>().Root,
                            _iconPoolObservatory.GetPooledObject(1)));
                    }
                    break;
                case ShipWreckageObstacleId:
                    var shipWreckage = container.Get<ObstacleShipWreckageComponent>();
                    if (shipWreckage == null)
                    {   container.Add(new ObstacleShipWreckageComponent(
                            Share.City,
                            container.Get<ObjectComponent>()));
                    }
                    else
                    {
                        shipWreckage.UpdateModel();
                    }
                    break;
            }
        }

        ICityObject IUserHomeScene.SelectedCityObject()
        {
            return _selected.FirstSelected;
        }

        public void ShowPooledEffect(GameObject effectPrefab, Vector3 position)
        {
            _effectsPool.GetFromPool(effectPrefab).transform.position = position;
        }

        FVector _buildingsMassCenter;
        bool _buildingsMassCenterCalculated;

        /// <summary>
        /// Cached until a building is added, removed or moved.
        /// </summary>
        public FVector BuildingsMassCenter()
        {
            if (!_buildingsMassCenterCalculated)
            {
                _buildingsMassCenter = Share.City.Buildings.MassCenter();
                _buildingsMassCenterCalculated = true;
            }
            return _buildingsMassCenter;
        }

        /// <summary>
        /// Keeps a building container's icons in step with its state. While under construction it
        /// has only the progress bar, and while restoration playback covers it no icons are added.
        /// Otherwise each icon type is added at most once. The storage crowded icon is also removed
        /// when no longer crowded, and the ad icon leaves a building that starts construction.
        /// </summary>
        private void SyncProgress(Container<IComponent> container, Building building)
        {
            ProgressComponent progress = container.Get<ProgressComponent>();
            bool needProgress = building.UnderConstruction;
            if (needProgress != (progress != null))
            {
                if (needProgress)
                {
                    container.Add(new ProgressComponent(
                        container.Get<I3DModelComponent>().Root,
                        building,
                        _iconPoolProgressbar.GetPooledObject()));
                }
                else
                {
                    container.Remove(progress, true);
                }
            }

            if (needProgress)
                return;

            if(_restoreBase != null && _restoreBase.IsBuildingRestoring(building))
                return;

            var mineBuilding = building as MineBuilding;
            if (mineBuilding != null && container.Get<MineBuildingCollectIconComponent>() == null)
            {
                container.Add(new MineBuildingCollectIconComponent(
                    mineBuilding, 
                    _selected.ActionCollect, 
                    container.Get<I3DModelComponent>().Root,
                    CreateUiCollectIcon(((MineBuilding) building).MineLevel.ProductionResource)));
            }

            StorageBuilding storage = building as StorageBuilding;
            if (storage != null)
            {
                // Uses the crowded flags cached by UpdateAllBuildingStorages, so those must be
                // fresh before this runs.
                bool crowded = StorageBuildingCrowded(((StorageBuilding)building));
                CrowdedComponent crowdedIcon = container.Get<CrowdedComponent>();
                if (crowded != (crowdedIcon != null))
                {
                    if (crowded)
                        container.Add(new CrowdedComponent(
                            container.Get<I3DModelComponent>().Root,
                            building,
                            _iconPoolCrowded.GetPooledObject(1)));
                    else
                        container.Remove(crowdedIcon, true);
                }
            } 
            
            var camp = building as CampBuilding;
            if (camp != null &&
                camp.Fill == BuildingFill.Filled && 
                container.Get<CrowdedComponent>() == null)
            {
                container.Add(new CrowdedComponent(
                    container.Get<I3DModelComponent>().Root,
                    camp,
                    _iconPoolCrowded.GetPooledObject(1)));
            }

            var laboratory = building as LaboratoryBuilding;
            if (laboratory != null && container.Get<LaboratoryComponent>() == null)
            {
                container.Add(new LaboratoryComponent(
                    container.Get<I3DModelComponent>().Root,
                    (LaboratoryBuilding) building,
                    _iconPoolLaboratory.GetPooledObject(1)));
            }

            var producer = building as ProducerBuilding;
            if (producer != null && container.Get<ProducerComponent>() == null)
            {
                container.Add(new ProducerComponent(
                    container.Get<I3DModelComponent>().Root, 
                    producer,
                    producer.ProduceType == WeaponType.Spell ? _iconPoolSpell.GetPooledObject(1) :  _iconPoolBarracks.GetPooledObject(1)));
            }

            // The upgrade icon is skipped in the editor and for walls, and appears only when
            // BuildingCanBeUpgrade allows it.
            if (!Share.IsEditor &&
                building.Description.SpecialType != SpecialBuilding.Wall && 
                container.Get<BuildingUpgradeIconComponent>() == null && 
                BuildingCanBeUpgrade(building))
            {
                container.Add(new BuildingUpgradeIconComponent(
                    Share.CityService,
                    container.Get<BuildingModelComponent>(),
                    building.Index));
            }

            var ship = building as ShipBuilding;
            if (ship != null && container.Get<ExpeditionProgressComponent>() == null)
            {
                container.Add(new ExpeditionProgressComponent(DoUnloadPveShip, container.Get<I3DModelComponent>().Root, ship, _iconPveShip.GetPooledObject()));
            }

            var boostable = building as IBoostable;
            if (boostable != null)
            {
                // The boost effect appears only while the boost end time is later than the
                // building's current time.
                if (boostable.BoostStop > building.Now && container.Get<BuildingBoostEffectComponent>() == null)
                {
                    container.Add(new BuildingBoostEffectComponent(building, 
                        container.Get<I3DModelComponent>().Root, 
                        _buildingsLayer.transform, 
                        Share.PrefabLinks.Buildings.BoostEffect));
                }
            }

            // When this building carries the ad icon, the icon is removed and the index reset to
            // -1 if construction started; otherwise the icon is ensured.
            if (_adsBuildingIndex >= 0 && _adsBuildingIndex == building.Index)
            {
                if (building.UnderConstruction)
                {
                    container.RemoveAllOf<VideoAdsComponent>(true);
                    _adsBuildingIndex = -1;
                }
                else
                {
                    AddVideoAdsIcon(container);
                }
            }
        }

        /// <summary>
        /// Only storages with exactly one capacity entry, of gold or steam, can be crowded; any
        /// other storage never is.
        /// </summary>
        bool StorageBuildingCrowded(StorageBuilding building)
        {
            ResourceCapacity[] capacities = building.StorageLevelDescription.Capacities;
            if (capacities.Length == 1)
            {
                switch (capacities[0].Resource)
                {
                    case ResourceId.Gold: return _lastGoldCrowded;
                    case ResourceId.Steam: return _lastSteamCrowded;
                }
            }
            return false;
        }

        /// <summary>
        /// A mine of anything but gold or steam throws.
        /// </summary>
        PoolManager.PooledObject CreateUiCollectIcon(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Gold: return _iconPoolCollectGold.GetPooledObject(4);
                case ResourceId.Steam: return _iconPoolSteam.GetPooledObject(4);
                default: throw new Exception("Undefined mine resource=" + resource);
            }
        }
        
        /// <summary>
        /// Runs Upgrade with false and ignores the NoResources and SpaceShortage bits. Any other
        /// reply bit means no upgrade icon, so a building held back only by missing resources or
        /// space still shows one.
        /// </summary>
        bool BuildingCanBeUpgrade(Building building)
        {
            if (building.UpgradeAvailable)
            {
                ChangeCityReply result = Share.CityService.Upgrade(building.Index, false);
                return (result & ~(ChangeCityReply.NoResources | ChangeCityReply.SpaceShortage)) == 0;
            }
            return false;
        }

        public void OnBeginBuild(ICityObjectDescription description)
        {
            _selected.SelectNewBuilding(description, 1.0f);
        }
        
        /// <summary>
        /// A quality change drops the containers while inactive, so models are rebuilt on return.
        /// </summary>
        private void OnHdChanged(bool hd, bool manual)
        {
            if (!Active)
                ClearContainers();
        }

        public override void Scroll(float scroll)
        {
            Share.Graphics.Scroll(scroll);
        }

        /// <summary>
        /// Turns the first touch into an input state. It stops camera inertia, advances
        /// congratulations and finds the touched object: the units animation first, then colliders
        /// (the selected building's first), then a selected object near the point, then the
        /// navigation-map object whose rect contains it. Touching a selected object starts moving
        /// it, and a pending new building gets its placement state. Anything else gets a switcher
        /// that selects on press and otherwise moves the camera.
        /// </summary>
        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            Touch touch = touches[0];
            if (touch.Phase != TouchPhase.Canceled)
                Share.Graphics.Camera3D.StopMove();

            if(touch.Phase == TouchPhase.Began)
            {
                if(CongratulationsLayer.Active && CongratulationsLayer.CanSwitchOrClose())
                    CongratulationsLayer.SwitchToNext();
            }

            FVector mousePosModel = Share.Graphics.Camera3D.ScreenToModel(touch.Position);
            Building clickToBuilding = null;
            Obstacle clickToObstacle = null;
            
            // Hit testing runs for touches, and for mouse input only when Finger is at or below
            // zero.
            if (!touch.ItsMouse || touch.Finger <= 0)
            {
                IInputState animCreated = _unitsAnimation.CreateInputState(touch);
                if (animCreated != null)
                    return animCreated;

                Collider collider = _selected.ScreenToSelectedBuildingCollider(touch.Position)
                    ?? ScreenToCollider(touch.Position);

                // Colliders sit on a child of the model, so the parent object is the model to look
                // up.
                if (collider != null && collider.transform.parent != null)
                {
                    GameObject obj = collider.transform.parent.gameObject;
                    clickToBuilding = FindBuildingByModel(obj);

                    if (clickToBuilding == null)
                    {
                        clickToObstacle = FindObstacleByModel(obj, true);
                        if (clickToObstacle == null && !_selected.SelectedNewBuilding)
                            Debug.LogWarning("Collider=" + collider.gameObject.FullName() + " without building", obj);
                    }
                }
                else
                {
                    // Не попали по коллайдеру. Проверим через выделенные здания. Если не попали, то ищем на карте.
                    ICityObject selected = _selected.GetSelectedObjectNearPosition(mousePosModel);
                    if (selected != null)
                    {
                        clickToObstacle = selected as Obstacle;
                        clickToBuilding = selected as Building;
                    }
                    else
                    {
                        selected = NavigationMap.GetCityObj(mousePosModel.XInt, mousePosModel.YInt, false, true);
                        if (selected != null)
                        {
                            FRect rect = selected.Rect();
                            if (rect.Contains(mousePosModel))
                            {
                                clickToObstacle = selected as Obstacle;
                                clickToBuilding = selected as Building;
                                // An object found this way that is already selected is dropped, so
                                // only a collider hit or the near-selection check starts moving
                                // it.
                                if ((clickToBuilding != null && _selected.BuildingSelected(clickToBuilding)) ||
                                    (clickToObstacle != null && _selected.ObstacleSelected(clickToObstacle)))
                                {
                                    clickToBuilding = null;
                                    clickToObstacle = null;
                                }
                            }
                        }
                    }
                }
            }
            
            // Buildings still in restoration playback cannot be clicked.
            if (_restoreBase != null && clickToBuilding != null)
            {
                if (_restoreBase.IsBuildingRestoring(clickToBuilding))
                {
                    clickToBuilding = null;                    
                }
            }

            if ((clickToBuilding != null && _selected.BuildingSelected(clickToBuilding)) ||
                (clickToObstacle != null && _selected.ObstacleSelected(clickToObstacle)))
            {
                IInputState result = _selected.CreateMovingInputState();
                if (result != null)
                {
                    // Moving a selection invalidates the mass-center cache.
                    _buildingsMassCenterCalculated = false;
                    return result;
                }
            }
            else if (_selected.SelectedNewBuilding)
            {
                return _selected.CreateMovingNewBuildingInputState(mousePosModel);
            }

            if (clickToObstacle != null)
            {
                Action<Vector2> pressAction = x => SelectObstacle(clickToObstacle);
                // Obstacles get a switcher that selects them on press or otherwise moves the
                // camera.
                return new InputStateSwitcher(this, pressAction, Share.Graphics.MakeCameraMover(pressAction, QuestsUtils.InTutorial()));
            }
            
            Action<Vector2> action = x => SelectBuilding(clickToBuilding, false);

            // During the intro tutorial the animated flight is stopped so the click takes effect.
            if (QuestsUtils.IsTutorialIntro())
            {
                Share.Graphics.Camera3D.StopAnimatorMove();
                return new InputStateSwitcher(this, action, 
                    Share.Graphics.MakeCameraMover(action, false, false, false));
            }

            // While an animator flight runs, only the selection action is offered, with no camera
            // mover.
            if (Share.Graphics.Camera3D.AnimatorMoving)
                return new InputStateSwitcher(this, action);
            
            return new InputStateSwitcher(this, action, Share.Graphics.MakeCameraMover(action, QuestsUtils.InTutorial()));
        }

        /// <summary>
        /// Picks the collider to click. A direct hit on a priority object wins outright. Otherwise
        /// colliders in the click area compete by squared distance to their bounds center, plus 10
        /// for non-priority ones, against a starting score of 10 when there was a direct hit. So a
        /// direct non-priority hit is replaced only by a priority collider closer than about 3.16
        /// units. Without a direct hit, the lowest score wins.
        /// </summary>
        Collider ScreenToCollider(Vector2 screenPos)
        {
            Collider collider = Share.Graphics.Camera3D.ScreenToCollider(screenPos);
            if (IsPriorityBuilding(collider))
                return collider;

            float dist = collider != null ? 10 : float.MaxValue;
            Vector3 pos;
            float radius;

            if (Share.Graphics.Camera3D.GetClickArea(screenPos, out pos, out radius))
            {
                Collider[] colliders = Physics.OverlapSphere(pos, radius);
                foreach (Collider col in colliders)
                {
                    float colDist = (col.bounds.center - pos).sqrMagnitude;
                    if (!IsPriorityBuilding(col))
                        colDist += 10;
                    if (colDist < dist)
                    {
                        dist = colDist;
                        collider = col;
                    }
                }
            }

            return collider;
        }

        /// <summary>
        /// Disarmed traps and grave obstacles get priority; flying obstacles are not searched here.
        /// </summary>
        bool IsPriorityBuilding(Collider collider)
        {
            if (collider == null || collider.transform.parent == null)
                return false;
            GameObject obj = collider.transform.parent.gameObject;
            ICityObject cityObject = (ICityObject)FindBuildingByModel(obj) ?? FindObstacleByModel(obj, false);
            var trap = cityObject as TrapBuilding;
            if (trap != null)
                return trap.Disarmed;
            var obstacle = cityObject as Obstacle;
            if (obstacle != null)
                return obstacle.IsGrave;
            return false;
        }

        /// <summary>
        /// Does nothing during the tutorial.
        /// </summary>
        public void CollectAndSelectBuilding(Building building, bool focusOnBuild)
        {
            if (QuestsUtils.InTutorial() ) return;

            _selected.CollectIfCan(building);

            SelectBuilding(building, focusOnBuild);
        }

        /// <summary>
        /// Selects a building after tutorial-arrow and hint housekeeping. In tutorial steps that
        /// need no selection, only buildings under construction can be selected. In the editor a
        /// Ctrl-click starts placing a copy at the same level. A click that collects resources
        /// deselects instead, unless it hits the hinted building.
        /// </summary>
        public void SelectBuilding(Building building, bool focusOnBuild)
        {
            if (_tutorialArrow != null)
            {
                // The arrow goes when it was set to vanish on click or when it marks the current
                // hint building.
                if (_tutorialArrowDisableAfterClick || _tutorialArrow == HintBuilding)
                    DisableTutorialArrow();
            }

            bool hinted = _hintTarget != null && _hintTarget == building;
            if (!hinted)
                ClearHint();

            if (QuestsUtils.InTutorial() && !QuestsUtils.IsTutorialIntro() && !QuestsUtils.TutoriaNeedSelection())
            {
                if (building == null || !building.UnderConstruction)
                {
                    SelectNone();
                    return;
                }
            }

            if (Share.IsEditor)
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    OnBeginBuild(building.Description);
                    _selected.BldLevel = building.Level;
                    return;
                }
            }

            if (_selected.CollectIfCan(building) && !hinted)
            {
                SelectNone();
                return;
            }

            _selected.SelectBuilding(building);

            if (focusOnBuild)
            {
                _selected.CenterCameraToSelected(1.0f);
            }

            NavigationMap.Init(Share.City);
            PeopleAnimation.SelectBuilding(building);
            _unitsAnimation.SelectCityObject(building);
        }

        /// <summary>
        /// Graves are all collected at once instead of being selected; other obstacles are selected
        /// normally.
        /// </summary>
        void SelectObstacle(Obstacle obstacle)
        {
            if (_tutorialArrow != null)
            {
                if (_tutorialArrowDisableAfterClick || _tutorialArrow == HintObstacle)
                    DisableTutorialArrow();
            }
            if (_hintTarget != null && _hintTarget != obstacle)
                ClearHint();

            if (Share.IsEditor)
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    OnBeginBuild(obstacle.Description);
                    return;
                }
            }

            if (obstacle.IsGrave)
            {
                CollectAllGraves(obstacle);
            }
            else
            {
                _selected.SelectObstacle(obstacle, true);
            }

            NavigationMap.Init(Share.City);
            PeopleAnimation.SelectBuilding(null);
            _unitsAnimation.SelectCityObject(obstacle);
        }

        /// <summary>
        /// Collects every grave. The first CollectGraves call must reply Success before any model
        /// is touched. Each grave model is then marked Death, and a popup is queued for the first
        /// 29 graves. After that, popups are queued only for graves in a map bucket not yet used,
        /// which limits popups on large fields. The second CollectGraves call, with true, follows
        /// the loop.
        /// </summary>
        void CollectAllGraves(Obstacle obstacle)
        {
            ChangeCityReply rez = Share.CityService.CollectGraves(false);
            if (rez != ChangeCityReply.Success)
                return;

            int obstaclesCount = _obstacleContainers.Count;
            int collectedCount = 0;
            HashSet<int> map = new HashSet<int>();
            // The bucket key is x divided by 5 plus y times width/5. With a width of 40, mapDel is
            // 8, and a grave at (12,3) gets key 2 + 3×8 = 26.
            int mapDel = Share.City.Buildings.Config.Building.CitySize.WidthInt/5;
            
            while (obstaclesCount-- > 0)
            {
                Container<IComponent> container = _obstacleContainers[obstaclesCount];
                var model = container.Get<ObstacleModelComponent>();
                if (model != null && model.IsGrave)
                {
                    model.Death = true;
                    ++collectedCount;

                    var e = model.Obstacle.Position;
                    int mapKey = e.XInt / 5 + e.YInt * mapDel;
                    bool mapExistsPlace = false;
                    if (!map.Contains(mapKey))
                    {
                        map.Add(mapKey);
                        mapExistsPlace = true;
                    }
                    
                    // collectedCount is incremented before this check, so the 30th grave and later
                    // need a new bucket to get a popup.
                    if (collectedCount < 30 || mapExistsPlace)
                    {
                        Obstacle obs = model.Obstacle;
                        // Rewards[0].Count is the amount shown; Update plays the queued popups.
                        _resCollectQueue.Enqueue(new ResCollectData()
                        {
                            Position = obs.Position,
                            ResourceId = obs.Description.RewardResource,
                            Count = obs.Description.Rewards[0].Count,
                            itsGrave = true
                        });                        
                    }
                }
            }
            Share.CityService.CollectGraves(true);
        }

        /// <summary>
        /// One queued grave popup.
        /// </summary>
        struct ResCollectData
        {
            public FVector Position;
            public ResourceId ResourceId;
            public int Count;
            public bool itsGrave;
        }

        /// <summary>
        /// Back closes the attacked-greetings layer first, then the selection, and asks to quit
        /// only when nothing is selected.
        /// </summary>
        protected override void BackButtonPressed()
        {
            if (AttackedGreetingsLayer.ForceClose())
                return;

            if (_selected.SelectedCount > 0)
            {
                _selected.SelectNone();
            }
            else
            {
                MessageBoxLayer.TryQuit();
            }
        }

        void OnBaseEditor()
        {
            _selected.SelectNone();
            Share.PrimaryScenes.ShowBaseEditorScene();
        }

        /// <summary>
        /// Applies when the tutorial needs the first army, units still fit, the player can afford a
        /// unit and a barracks has a queue. It hints the barracks, shows the helper dialog and sets
        /// a one-shot ArmyScene close action that leads back to the battle arrow or tip. Returns
        /// true when it did so, and OnBattle then starts no battle.
        /// </summary>
        public bool CheckNoobForForcingProduceArmy()
        {
            if (QuestsUtils.NeedToLearnHowToProduceArmyForTheFirstFight())
            {
                int producedWeight = Share.City.Weapons.ProducedWeight(WeaponType.Unit);
                int unitCapacity = Share.City.Buildings.WeaponCapacity(WeaponType.Unit);
                if (producedWeight < unitCapacity)
                {
                    Cost unitCost = Share.User.Config.Unit[1].Level(1).Cost;
                    // The check is strict: the stock must be greater than the unit cost.
                    if (Share.City.Resources.Value[unitCost.Resource] > unitCost.Value &&
                        Share.City.Buildings.FindBarracksWithQueue() != null)
                    {
                        if (Layer.IsPvpPveArrowActive)
                        {
                            Layer.SetOnTipAction(
                                () =>
                                {
                                    Share.PrimaryScenes.ArmyScene.SetOneTimeOnClose(null);
                                    Layer.SetOnTipAction(null);
                                });
                            Share.PrimaryScenes.ArmyScene.SetOneTimeOnClose(
                                () => { Layer.AchievementsBlock.OnTipClick(); });
                        }
                        else
                        {
                            Share.PrimaryScenes.ArmyScene.SetOneTimeOnClose(
                                () =>
                                {
                                    Share.PrimaryScenes.ArmyScene.SetOneTimeOnClose(null);
                                    Layer.ShowBattleNoobArrow();
                                });
                        }
                        _homeSceneLayer.HideNoobsArrow();
                        Share.PrimaryScenes.QuestDialog.ShowCustom(
                            "helpersmall",
                            LangUtils.Lang("Production.HelperText2"),
                            false,
                            false);

                        ForceToMakeArmy();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Routes the battle button. Demo goes to PVE. In the tutorial it reports an event, then
        /// goes to PVE when away from home, or else to the PvP/PvE choice or PVE depending on
        /// SplitUtils.NewPvpOrPve. Outside the tutorial the forced-army check may take over.
        /// Otherwise the editor runs a test battle on the serialized city, and the game uses the
        /// same split.
        /// </summary>
        void OnBattle(bool pvpArrow, bool pveArrow)
        {
            if (Share.IsDemo)
            {
                Share.PrimaryScenes.ShowPveScene(true, false, false);
                return;
            }
            bool newBattle = SplitUtils.NewPvpOrPve();
            
            if (QuestsUtils.InTutorial())
            {
                Share.Statistic.SendEvent("invite_battle_" + QuestsUtils.TutorialBattleLevel(), true);

                if (!Share.User.Pve.Map.Path.AtHome)
                {
                    Share.PrimaryScenes.ShowPveScene(true, false, false);
                }
                else
                {
                    if (newBattle)
                    {
                        ShowPvpOrPve(pvpArrow, pveArrow);
                    }
                    else
                    {
                        Share.PrimaryScenes.ShowPveScene(false, false, false);
                    }
                }
            }
            else
            {
                bool noobAction = !CheckNoobForForcingProduceArmy();
                if (noobAction)
                {
                    if (Share.IsEditor && !Share.IsDemo)
                    {
                        Share.PrimaryScenes.BattleScene.PrepareForPve(null, false);
                        // The city is serialized to JSON and parsed back into a dictionary for the
                        // test call.
                        Share.Client.Editor.Test(
                            (Dictionary<string, object>) global::Common.Nexus.MiniJSON.Json.Deserialize(
                                global::Common.Nexus.MiniJSON.Json.Serialize(Share.User.City.ToJson())),
                            Share.IsPveEditor, true);
                    }
                    else
                    {
                        if (newBattle)
                        {
                            ShowPvpOrPve(pvpArrow, pveArrow);
                        }
                        else
                        {
                            Share.PrimaryScenes.ShowPveScene(false, pvpArrow, pveArrow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the choice layer on first use; its callbacks start PvP, open PVE with the
        /// arrows, or hide the layer.
        /// </summary>
        void ShowPvpOrPve(bool pvpArrow, bool pveArrow)
        {
            if (_pvpOrPveLayer == null)
            {
                _pvpOrPveLayer = InstantiateLayer<PvpOrPveLayer>(Share.UiLayerManager, LayerUiMode.Base, false);
                _pvpOrPveLayer.Init(StartPvp.StartPvpBattle, (pvp,pve) =>
                    Share.PrimaryScenes.ShowPveScene(true, pvp, pve),
                    () => _pvpOrPveLayer.Active = false);
            }
            
            _pvpOrPveLayer.SetAndActivate(pvpArrow, pveArrow);
        }

        /// <summary>
        /// Description id set by ForceToBuild while the matching new building is being placed;
        /// cleared by ClearHint and DoHintCityObject.
        /// </summary>
        public int BuildDescriptionId { get; private set; }

        public Building HintBuilding
        {
            get { return _hintTarget as Building; }
        }

        public int HintBuildingId
        {
            get
            {
                Building building = HintBuilding;
                return building == null ? 0 : building.DescriptionId;
            }
        }

        public Obstacle HintObstacle
        {
            get { return _hintTarget as Obstacle; }
        }

        public int HintObstacleId
        {
            get
            {
                Obstacle obstacle = HintObstacle;
                return obstacle == null ? 0 : obstacle.DescriptionId;
            }
        }

        /// <summary>
        /// True while the army-production hint is active; ClearHint closes its quest dialog.
        /// </summary>
        public bool IsHintProduceArmy { get; private set; }

        /// <summary>
        /// Resets the build and army hints, then drops the hint target, removing its arrow and
        /// refreshing actions if the target is selected.
        /// </summary>
        public void ClearHint()
        {
            BuildDescriptionId = 0;
            if (IsHintProduceArmy)
            {
                Share.PrimaryScenes.QuestDialog.Active = false;
                IsHintProduceArmy = false;
            }
            
            if (_hintTarget == null)
                return;

            if (_tutorialArrow != null && _tutorialArrow == _hintTarget)
                DisableTutorialArrow();

            Building building = HintBuilding;
            if (building != null)
            {
                _hintTarget = null;
                if (_selected.BuildingSelected(building))
                {
                    _selected.UpdateActions();
                }
            }
            else
            {
                Obstacle obstacle = HintObstacle;
                if (obstacle != null)
                {
                    _hintTarget = null;
                    if (_selected.ObstacleSelected(obstacle))
                    {
                        _selected.UpdateActions();
                    }
                }
            }
        }

        public void ForceToMakeArmy()
        {
            IsHintProduceArmy = true;
            ProducerBuilding barrack = Share.City.Buildings.FindBarracksWithQueue();
            DoHintCityObject(barrack);
        }

        public void ForceToRemoveFlyer()
        {
            foreach (var obstacle in Share.City.Obstacles)
            {
                if (obstacle.IsFlyingObstacle())
                {
                    DoHintCityObject(obstacle);
                    break;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the new building being placed already has this id.
        /// </summary>
        public bool ForceToBuild(int id)
        {
            if (SelectedNewBuilding() && SelectedBuildingId() == id)
            {
                BuildDescriptionId = id;
                _selected.UpdateActions();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hints the first finished building with this id below the given level. When none exists,
        /// hinting null clears the target and false is returned.
        /// </summary>
        public bool ForceToUpgradeBuilding(int id, int level)
        {
            Building building = null;
            foreach (var b in Share.City.Buildings)
            {
                if (!b.UnderConstruction && b.DescriptionId == id && b.Level < level)
                {
                    building = b;
                    break;
                }
            }

            DoHintCityObject(building);
            return building != null;
        }

        /// <summary>
        /// Points the hint at an object. If it is already selected, only its actions are refreshed.
        /// Otherwise it gets the tutorial arrow and, unless an animator flight runs, the camera
        /// moves: to a flying obstacle's model, off-center when the army dialog is open, or
        /// straight to the object.
        /// </summary>
        public void DoHintCityObject(ICityObject obj)
        {
            BuildDescriptionId = 0;
            _hintTarget = obj;

            Obstacle obstacle = null;
            Building building = null;
            building = HintBuilding;
            if (building != null)
            {
                if (_selected.BuildingSelected(building))
                {
                    _selected.UpdateActions();
                    return;
                }
            }
            else
            {
                obstacle = HintObstacle;
                if (_selected.ObstacleSelected(obstacle))
                {
                    _selected.UpdateActions();
                    return;
                }
            }

            if (_hintTarget != null)
            {
                TutorialArrow(_hintTarget, true);

                if (!Share.Graphics.Camera3D.AnimatorMoving)
                {
                    if (obstacle != null && obstacle.IsFlyingObstacle())
                    {
                        Container<IComponent> obstacleContainer = _unitsAnimation.GetObstacleContainer(obstacle);
                        if (obstacleContainer != null)
                        {
                            var model = obstacleContainer.Get<I3DModelComponent>();
                            if (model != null && model.Model != null)
                            {
                                Share.Graphics.Camera3D.MoveTo(View.View2Model(model.Model.transform.position));
                            }
                        }
                    }
                    else if (IsHintProduceArmy && Share.PrimaryScenes.QuestDialog.Active)
                    {
                        Share.Graphics.Camera3D.MoveToEx(_hintTarget.Position, 0.65f, 0.6f);
                    }
                    else
                        Share.Graphics.Camera3D.MoveTo(_hintTarget.Position);
                }
            }
        }

        /// <summary>
        /// Selects and jumps to the barracks when active. An unfinished barracks offers immediate
        /// completion and then re-enters; a finished one opens the army scene.
        /// </summary>
        public void EnterBarracks()
        {
            ProducerBuilding barrack = Share.City.Buildings.FindBarracks();
            if (barrack != null)
            {
                if (Active)
                {
                    SelectBuilding(barrack, false);
                    Share.Graphics.Camera3D.MoveFast(barrack.Position);
                }

                if (barrack.UnderConstruction)
                {
                    MessageBoxLayer.ShowZeroUnits(barrack,
                        () =>
                        {
                            Share.CityService.ImmediateBuild(barrack.Worker().Owner.FindIndex(barrack), true);
                            EnterBarracks();
                        });
                }
                else
                {
                    Share.PrimaryScenes.ShowArmy(barrack);
                }
            }
        }

        /// <summary>
        /// Turns battle damage into damage per current building index: entry i is taken only when
        /// building i exists with the same description id. Mismatches are logged once. Without
        /// pause, playback advances one step right away.
        /// </summary>
        public void ShowDestroyedBuildings(BattleDamage damage, bool pause = false)
        {
            if (Share.Client == null)
                return;

            bool valid = false;
            // Sized to the current building count, so damage for indexes past the end is dropped.
            int[] damages = new int[Share.City.Buildings.Count];
            for (int i = 0; i < damage.BuildingId.Length; i++)
            {
                int destroyed = damage.BuildingDamage[i];
                if (destroyed == 0)
                    continue;
                int descriptionId = damage.BuildingId[i];
                if (i < Share.City.Buildings.Count && Share.City.Buildings[i].DescriptionId == descriptionId)
                {
                    damages[i] = destroyed;
                }
                else
                {
                    valid = true;
                }
            }

            if (valid)
            {
                Debug.LogError("Invalid description id in BattleDamage.");
            }

            ShowDestroyedBuildings(damages, pause);

            if (!pause)
            {
                _restoreBase.Update();
            }
        }

        /// <summary>
        /// Reuses existing playback with the new damages, or creates it.
        /// </summary>
        private void ShowDestroyedBuildings(int[] damages, bool pause)
        {
            if (_restoreBase == null)
                _restoreBase = new ShowDestroyedBuildingsAtBase(
                    true, Share.City.Buildings, damages, _iconPoolProgressbar, GetBuildingContainer, UpdateBuildingIcons);
            else
                _restoreBase.SetDamages(true, Share.City.Buildings, damages);

            if(pause)
                _restoreBase.Pause = true;
        }

        /// <summary>
        /// Picks the done effect by footprint size: size 1 uses element 0, and width 3 uses element
        /// 2. Sizes outside 1..Length are logged and skipped.
        /// </summary>
        void ShowConstructionDone(FVector position, int size)
        {
            if (size < 1 || size > Share.PrefabLinks.Buildings.ConstructDoneEffects.Length)
            {
                Debug.LogError("Undefined building size=" + size);
                return;
            }
            
            GameObject prefab = Share.PrefabLinks.Buildings.ConstructDoneEffects[size - 1];
            GameObject instance;
            if (prefab != null)
            {
                instance = _effectsPool.GetFromPool(prefab);
                instance.transform.position = View.Model2View(position);
            }
            AudioSounds.BldDone.Play();
        }

        #region AdsSection
        /// <summary>
        /// Moves the ad icon to a new building. Disabled ads, or a user who cannot watch, retry in
        /// 200 s. An ad service that is not ready is initialized and retried in 10 s. Otherwise the
        /// next attempt comes in 270 s, and a random building from the candidate list gets the
        /// icon.
        /// </summary>
        void AdsAddIcon()
        {
            int oldBuilding = _adsBuildingIndex;
            if (_adsBuildingIndex >= 0)
                AdsDelIcon();

            if (!AdsHelper.Enabled ||
                !Share.User.CanWatchGemsAd)
            {
                _adsNextTime = Time.realtimeSinceStartup + 200.0f;
                return;                
            }

            if (!AdsHelper.IsReady)
            {
                if (!AdsHelper.Inited)
                    AdsHelper.Init();
                _adsNextTime = Time.realtimeSinceStartup + 10.0f;
                return;
            }

            _adsNextTime = Time.realtimeSinceStartup + 270.0f;

            List<int> list = new List<int>();

            foreach (var building in Share.City.Buildings)
            {
                var special = building.Description.SpecialType;

                if (special != SpecialBuilding.Hq &&
                    building.Index != oldBuilding)
                {
                    if (building is ProducerBuilding ||
                        building is MineBuilding ||
                        building is StorageBuilding ||
                        building is CampBuilding ||
                        building is LaboratoryBuilding ||
                        building is ShipBuilding ||
                        building is IBoostable ||
                        building.UnderConstruction ||
                        building.Index == 0 ||
                        special == SpecialBuilding.Trap ||
                        special == SpecialBuilding.Wall)
                    {
                        continue;
                    }
                }

                list.Add(building.Index);

            }

            // With no candidates the index stays -1 and no icon appears.
            if (list.Count > 0)
                _adsBuildingIndex = list[Random.Range(0, list.Count)];
            
            if (_adsBuildingIndex >= 0 && _adsBuildingIndex < _buildingContainers.Count)
            {
                AddVideoAdsIcon(_buildingContainers[_adsBuildingIndex]);
                StatisticUtils.ShowAdIcon(1);
            }

        }

        /// <summary>
        /// Clears the ad index and removes the icon component only when the index points at an
        /// existing container.
        /// </summary>
        void AdsDelIcon()
        {
            if (_adsBuildingIndex >= 0 && _adsBuildingIndex < _buildingContainers.Count)
            {
                Container<IComponent> container = _buildingContainers[_adsBuildingIndex];
                _adsBuildingIndex = -1;
                if (container != null)
                    container.RemoveAllOf<VideoAdsComponent>(true);
            }
        }

        void AddVideoAdsIcon(Container<IComponent> container)
        {
            if (container != null && container.Get<VideoAdsComponent>() == null)
            {
                container.Add(new VideoAdsComponent(AdsOnClick,
                    container.Get<I3DModelComponent>().Root,
                    _iconPoolVideoAds.GetPooledObject(1)));
            }
        }

        /// <summary>
        /// Clicking the ad icon removes it, restarts the ad timer and remembers the position for
        /// the later gem popup; the confirmation appears only when the configured gem reward is
        /// positive.
        /// </summary>
        void AdsOnClick(Vector3 modelPosition)
        {
            AdsDelIcon();
            AdsHelper.Init();
            _adsNextTime = Time.realtimeSinceStartup + AdsPeriod;
            _adsPosition = modelPosition;

            int gemsForAds = Share.ConfigCity.Misc.AdGems;
            if (gemsForAds > 0)
            {
                MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("VideoAds.Header"),
                    Lang.Instance.Format("VideoAds.Message", gemsForAds),
                    LangUtils.Lang("VideoAds.Yes"), AdsShow, LangUtils.Lang("Cancel"), null);
            }

        }

        void AdsShow()
        {
            AdsHelper.Show(AdsShowDone, 1);
        }

        /// <summary>
        /// A finished ad starts the 15-frame countdown handled in Update.
        /// </summary>
        private void AdsShowDone(bool successfully)
        {
               
            if (successfully)
            {
                _removeSpells = 15;
            }
        }
        #endregion AdsSection
    }
}
