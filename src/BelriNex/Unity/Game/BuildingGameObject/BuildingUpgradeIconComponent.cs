/*
 * Polls whether a building can be upgraded and refreshes its upgrade icon when the answer changes.
 * Update runs every frame but does real work only after a randomised delay. It then asks the city
 * service whether Upgrade with false as its second argument returns Success. It compares that
 * answer with the cached one, the ruined flag and a flag set by the model's ModelUpdated event.
 * UpdateNow zeroes the delay so the next Update checks at once. Destroy unhooks the event handler
 * that the constructor subscribed.
 */
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    interface IUpdatableIcon : IUpdatableComponent {
        void UpdateNow();
    }

    class BuildingUpgradeIconComponent : IUpdatableIcon, IDestroyableComponent {
        private const float CheckPeriod = 2.0f;


        private readonly CityService _cityService;
        private readonly BuildingModelComponent _object;
        private readonly int _buildingIndex;
        private bool _lastCanUpgrade;
        private float _nextTimeCheck;
        private bool _lastRuined;
        private bool _modelUpdated;


        public BuildingUpgradeIconComponent(CityService cityService, BuildingModelComponent model, int buildingIndex) {
            _cityService = cityService;

            _object = model;
            _object.ModelUpdated += OnModelUpdated;

            _buildingIndex = buildingIndex;
            _lastRuined = _object.RuinedAtHomeBase;
        }

        public void UpdateNow() {
            _nextTimeCheck = 0f;
        }

        public void Update() {
            if (_object.Model == null || Time.realtimeSinceStartup < _nextTimeCheck) {
                return;
            }

            // The next check is 1 to 3 seconds away: CheckPeriod times a factor in [0.5, 1.5]. For
            // example, Random.value 0.25 gives 2 × 0.75 = 1.5 s, which spreads the checks of many
            // buildings over different frames.
            _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod * (UnityEngine.Random.value + 0.5f);

            var canUpgrade = !_object.Building.UnderConstruction && _cityService.Upgrade(_buildingIndex, false) == Model.User.ChangeCityReply.Success;

            // The flag is toggled rather than copied; for a bool that differs from the model,
            // toggling yields the model's new value.
            var changeRuined = _lastRuined != _object.RuinedAtHomeBase;
            if (changeRuined) {
                _lastRuined = !_lastRuined;
            }

            // The icon is pushed only when something changed. _modelUpdated forces a push after
            // ModelUpdated even when canUpgrade is the same, and the flag is cleared afterwards
            // whether or not a push happened.
            if (canUpgrade != _lastCanUpgrade || changeRuined || _modelUpdated) {
                UpdateIcon(canUpgrade);
            }

            _modelUpdated = false;
        }

        public void Destroy() {
            _object.ModelUpdated -= OnModelUpdated;
        }

        private void UpdateIcon(bool canUpgrade) {
            if (_object.Model == null) {
                return;
            }

            // The answer is cached before the lookup, so if no icon component is found, nothing
            // retries until the answer changes or the model updates.
            _lastCanUpgrade = canUpgrade;

            // For traps the search includes inactive children; for other buildings only active
            // ones are found. If none is found, nothing happens.
            var graphics = _object.Model.GetComponentInChildren<BuildingUpgradeIcon2>(_object.Building.Description.SpecialType == SpecialBuilding.Trap);
            if (graphics != null) {
                graphics.Init(canUpgrade);
            }
        }

        private void OnModelUpdated() {
            _modelUpdated = true;
            UpdateNow();
        }
    }
}
