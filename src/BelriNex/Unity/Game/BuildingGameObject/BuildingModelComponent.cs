/*
 * Drives one building's visual model. It chooses a prefab id from the battle, ruined and
 * under-construction flags and loads the prefab asynchronously only when the id changes. Once
 * loaded, it positions the root and pushes fill, environment and ruined state into components
 * found on the model. Components on the model are found with GetComponent calls and cached, and
 * the caches are cleared whenever SetModel runs. Death acts once: it triggers death effects, plays
 * a sound and tells neighbouring buildings to drop toward the destroyed one.
 */
using Common.Geometry;
using Unity.Bundles;
using UnityEngine;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using Unity.Utils;
using Common.Nexus;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingModelComponent : ShoterComponent, 
        IComponentForBuilding, IShowDestroyed, IHomeRestore
    {
        /// <summary>
        /// The building given at construction, kept even if Building is later reassigned.
        /// </summary>
        public readonly IBuilding OriginalBuilding;

        private bool _death;
        private readonly bool _forBattle;

        private readonly int _pveHqId;

        private readonly NeighborsController2 _neighborsController;
        
        /// <summary>
        /// A false value forces the next UpdateFill to look up the fill components again.
        /// </summary>
        private bool _fillInited;
        private IBuildingChangeFill[] _fillSwitch;

        private bool _environmentInited;
        private IBuildingEnvironment _buildingEnvironment;

        /// <summary>
        /// Set by SetRuined so that the next finished position update passes the ruined flag to the
        /// model's IHomeRestore components once.
        /// </summary>
        private bool _doUpdateRuined;
        /// <summary>
        /// Null when no load has been started or the last load failed, so the next UpdateModel
        /// always loads.
        /// </summary>
        private string _lastPrefabId;

        public BuildingModelComponent(IBuilding building, bool forBattle, NeighborsController2 neighborsController = null, int pveHqId = 0)
            : base(building.ToString())
        {
            _forBattle = forBattle;
            _neighborsController = neighborsController;
            _pveHqId = pveHqId;
            Building = OriginalBuilding = building;
        }

        public IBuilding Building { get; set; }

        public bool Death
        {
            get { return _death; }
            set
            {
                // Death cannot be undone: false is ignored, and true has an effect only the first
                // time.
                if (value && ! _death)
                {
                    _death = true;
                    DoDeath();
                }
            }
        }

        public FRect Rect
        {
            get { return Building.Rect(); }
        }

        public bool NeedDestroyContainer { get; protected set; }

        public bool RuinedAtHomeBase { get; private set; }

        public void UpdateModel()
        {
            if (Building == null || Building.Description == null || Root == null)
                return;

            // War prefabs are used in battle and for ruined home buildings. For example, a home
            // building that is not ruined but is under construction gets Construction, while a
            // ruined one that is not under construction gets War.
            var prefabType = _forBattle || RuinedAtHomeBase
                ? (Building.UnderConstruction ? BuildingDestination.WarConstruction : BuildingDestination.War)
                : (Building.UnderConstruction ? BuildingDestination.Construction : BuildingDestination.Home);

            var prefabId = Share.PrefabLinks.Buildings.GetBuildingPrefabId(Building.Description, Building.Level, prefabType, _pveHqId);

            // A new id starts a load whose callback finishes the update; an unchanged id only
            // refreshes position, fill and environment.
            if (_lastPrefabId == null || _lastPrefabId != prefabId)
            {
                _lastPrefabId = prefabId;
                Share.PrefabLinks.Buildings.LoadBuildingPrefab(Building.Description, Building.Level, prefabType, OnBuildingPrefabLoaded, _pveHqId);

            }
            else
            {
                UpdatePositionAndEnvironment();
            }

        }

        public void PrepareForBattle()
        {
            if (Model == null)
                return;

            var obj = Model.GetComponent<IShowDestroyed>();

            if (obj != null)
                obj.PrepareForBattle();
        }

        public void SetDestroyedPercent(int percent)
        {
            if (Model == null)
                return;

            var obj = Model.GetComponent<IShowDestroyed>();

            if (obj != null)
                obj.SetDestroyedPercent(percent);

            // The fill is reapplied after the destroyed state changes.
            UpdateFill();
        }

        public void ShakeBounce(float pause = 0)
        {
            if (Model == null)
                return;

            var obj = Model.GetComponent<IShakeBounce>();

            if (obj != null)
                obj.ShakeBounce(pause);
        }

        public void NeighborDropDown(BitGrid.Side side, bool skipAnimation)
        {
            if (Model == null)
                return;

            var obj = Model.GetComponent<IShowDestroyed>();

            if (obj != null)
                obj.NeighborDropDown(side, skipAnimation);
        }

        public void SetRuined(bool ruined)
        {
            if (ruined == RuinedAtHomeBase)
                return;

            // UpdateModel then picks a war or home prefab from the new flag, and the ruined state
            // is pushed to the model once it is positioned.
            _doUpdateRuined = true;
            RuinedAtHomeBase = ruined;
            UpdateModel();
        }

        private void OnBuildingPrefabLoaded(string prefabName, Object prefab)
        {
            if (prefab == null || Building == null || Root == null)
            {
                // Resetting the id lets the next UpdateModel retry the same prefab.
                _lastPrefabId = null;
                return;
            }

            // A loaded object that is not a GameObject becomes null here.
            Source = prefab as GameObject;

            UpdatePositionAndEnvironment();
        }

        private void UpdatePositionAndEnvironment()
        {
            UpdatePosition();

            if (Model != null)
            {
                UpdateFill();
                UpdateEnvironment();

                if (_doUpdateRuined)
                {
                    _doUpdateRuined = false;

                    // GetComponents searches only the model's own object, not its children.
                    foreach (var restore in Model.GetComponents<IHomeRestore>())
                        restore.SetRuined(RuinedAtHomeBase);
                }
            }
        }

        protected override void SetModel(GameObject model)
        {
            // A new model invalidates the cached fill and environment components.
            _fillInited = false;
            _environmentInited = false;
            base.SetModel(model);
        }

        protected virtual void DoDeath()
        {
            if (Model != null)
            {
                foreach (var death in Model.GetComponents<IShowDeath>())
                    death.Death = true;

                // Walls play their own sound without shaking the camera; other buildings shake the
                // camera and play the building sound.
                if (Building.Description.IsWall)
                {
                    AudioSoundExt.PlayEffect(AudioSounds.WallDestroyed);
                }
                else
                {
                    Share.Graphics.Camera3D.Shake();
                    AudioSoundExt.PlayEffect(AudioSounds.BldDestroyed, true);
                }
            }

            // Runs even when there is no model, so neighbours still react.
            DropDownNeighborIslands();
        }

        protected virtual void DropDownNeighborIslands()
        {
            if (_neighborsController != null)
            {
                // Each pair holds a neighbour and the side to drop toward; neighbours that do not
                // implement IShowDestroyed are skipped.
                foreach (var obj in _neighborsController.GetNeighborBuildings(Building.Rect()))
                {
                    var showDestroyed = obj.Key as IShowDestroyed;

                    if (showDestroyed != null)
                        showDestroyed.NeighborDropDown(obj.Value, false);
                }
            }
        }

        private void UpdatePosition()
        {
            var tr = Root.transform;
            tr.localPosition = View.Model2View(Building.Position);
        }

        private void UpdateEnvironment()
        {
            if (! _environmentInited && Model != null)
            {
                _environmentInited = true;
                _buildingEnvironment = Model.GetComponent<IBuildingEnvironment>();
            }

            // Buildings whose model has no IBuildingEnvironment skip this step.
            if (_buildingEnvironment != null)
                _buildingEnvironment.UpdateEnvironment(Building, _neighborsController);
        }

        private void UpdateFill()
        {
            if (! _fillInited && Model != null)
            {
                _fillInited = true;
                _fillSwitch = Model.GetComponentsInChildren<IBuildingChangeFill>();

                // An empty result is stored as null so later calls return early.
                if (_fillSwitch.Length == 0)
                    _fillSwitch = null;
            }

            if (_fillSwitch == null)
                return;

            // A ruined home building always shows an empty fill, whatever the building reports.
            var fill = RuinedAtHomeBase ? BuildingFill.Empty : Building.Fill;

            foreach (var fillSwitcher in _fillSwitch)
            {
                // A destroyed entry makes the next call look up the components again, while the
                // remaining entries are still updated now.
                if (fillSwitcher != null)
                    fillSwitcher.SetFill(fill);
                else
                    _fillInited = false;
            }
        }
    }
}
