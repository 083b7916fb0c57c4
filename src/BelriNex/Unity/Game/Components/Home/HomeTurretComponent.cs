/*
 * Gives an idle turret in the home scene a random aiming motion. Create returns null for tesla and
 * air-sweeper turrets. The component finds the turret controller in the building's model, and
 * finds it again whenever ModelUpdated fires. It passes TargetPos to the controller as its target
 * source, scales the controller's speed by 0.1 and seeds a first target. TargetPos waits 1–4 s
 * after each turn ends before choosing a new point. That point usually lies 2–20 units from the
 * building, facing away from the buildings' mass centre within ±60 degrees, at a height of 0–4.
 * Destroy unsubscribes from ModelUpdated.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.UserScenes;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class HomeTurretComponent : IDestroyableComponent, ITurretComponent
    {
        private const float MaxRotate = 60;
        private const float MaxY = 4;
        
        private readonly IBuilding _building;
        private ITurretController _turretController;
        private float _waitTime;
        private Vector3 _lastTargetPos;
        private ObjectComponent _modelComponent;
        private readonly IUserScene _scene;

        public HomeTurretComponent(IBuilding building, ObjectComponent modelComponent, IUserScene scene)
        {
            _building = building;
            _modelComponent = modelComponent;

            _modelComponent.ModelUpdated += OnModelUpdated;
            _scene = scene;
            // Called once directly, so a model that already exists gets its controller without
            // waiting for the event.
            OnModelUpdated();
        }

        public static HomeTurretComponent Create(IBuilding building, ObjectComponent modelComponent, IUserScene scene)
        {
            if (building.Description.SpecialType == SpecialBuilding.TurretTesla ||
                building.Description.SpecialType == SpecialBuilding.TurretAirSweeper)
                return null;

            return new HomeTurretComponent(building, modelComponent, scene);
        }

        private void OnModelUpdated()
        {
            if (_modelComponent.Model != null)
            {
                ITurretController turretController = _modelComponent.Model.GetComponentInChildren<ITurretController>();
                // Only a newly found controller is set up. The order matters: SetRandomTarget
                // fills _lastTargetPos before InitTarget reads it.
                if (_turretController != turretController)
                {
                    _turretController = turretController;
                    if (_turretController != null)
                    {
                        _turretController.SetTarget(TargetPos);
                        _turretController.ScaleSpeed(0.1f);
                        SetRandomTarget(true);
                        _turretController.InitTarget(_lastTargetPos);
                    }
                }
            }
        }

        private void SetRandomTarget(bool fullPos)
        {
            _waitTime = 0;
            // fullPos forces a new horizontal point. Otherwise a new point is chosen with 70%
            // probability (Random.value above 0.3), and the rest of the time only the height is
            // rolled again.
            if (fullPos || Random.value > 0.3)   //чаще меняем поворот направо и налево, т.к. мы не знаем расположение данному юнита в общей массе зданий
            {
                Vector3 pos3D = View.Model2View(_building.Position);
                Building b = _building as Building;

                FVector massCenter;
                if (b != null)
                {
                    // Objects that are not a Building use the centre of the configured city size
                    // instead of the scene's mass centre.
                    massCenter = _scene.BuildingsMassCenter();
                }
                else
                {
                    FSize citySize = Share.ConfigCity.Building.CitySize;
                    massCenter = new FVector(citySize.Width / 2, citySize.Height / 2);
                }

                // If the building sits exactly on the mass centre, this vector is zero, its
                // normalized form is zero, and the target lands on the building itself.
                Vector3 fromMassCenter = pos3D - View.Model2View(massCenter);
                _lastTargetPos = pos3D +
                                 Quaternion.Euler(0f, Random.Range(-MaxRotate, MaxRotate), 0f)*
                                 (fromMassCenter.normalized*Random.Range(2f, 20f));
            }

            _lastTargetPos.y = Random.Range(0, MaxY);
        }

        private Vector3 TargetPos()
        {
            if (!_turretController.Rotating)
            {
                // _waitTime holds an absolute time, and 0 means no wait is scheduled. Example: the
                // turret stops at t=10 and a roll of 2.5 sets 12.5. The first call at or after
                // 12.5 picks a new target and resets the value to 0.
                if (_waitTime <= 0)
                    _waitTime = Time.time + Random.Range(1f, 4f);
                else if (Time.time >= _waitTime)
                {
                    SetRandomTarget(false);
                }
            }
            return _lastTargetPos;
        }

        public void Destroy()
        {
            if (_modelComponent != null)
            {
                _modelComponent.ModelUpdated -= OnModelUpdated;
                _modelComponent = null;
            }
        }

        /// <summary>
        /// Always 0.
        /// </summary>
        public int LastTargetId { get { return 0; } }
    }
}
