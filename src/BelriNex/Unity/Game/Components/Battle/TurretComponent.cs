/*
 * Drives a turret model's aim from the building's targeting behaviour. Create returns nothing for
 * tesla, air-sweeper or non-targeting buildings, a FlameThrowerComponent for bombers, and this
 * class otherwise, seeded with an aim point pushed outward from the buildings' mass center. Tick
 * finds the ITurretController on the model lazily and hands it TargetPos as the aim source. Until
 * a real target appears, the turret turns slowly between random fake points. When the target id
 * changes, it resolves the target's transform; when the target clears, it slows again and calls
 * TargetReleased.
 */
using System;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    internal class TurretComponent : ITickComponent, ITurretComponent
    {
        /// <summary>
        /// Fake aim points stay within ±60° of the outward direction and between 0 and 4 high.
        /// </summary>
        private const float MaxRotate = 60f;
        private const float MaxY = 4f;

        private readonly BattleScene _scene;
        private readonly ITargetingBehaviour _targeting;
        
        private readonly GameObject _buildingModel;
        private Transform _targetModel;
        private Vector3 _lastTargetPos;
        /// <summary>
        /// 0 means no target.
        /// </summary>
        private int _lastTargetId;
        private ITurretController _turretController;

        /// <summary>
        /// Time.time at which the next fake point is picked; 0 means no wait is scheduled.
        /// </summary>
        private float _waitTime;
        /// <summary>
        /// True from the first real target until the target clears; while false, the turret idles
        /// at 0.1 speed.
        /// </summary>
        private bool _hadAnyTarget;
        private Vector3 _myPos;
        private Vector3 _dir;

        protected TurretComponent(BattleScene scene, ITargetingBehaviour targeting, GameObject buildingModel, Vector3 initTargetPos)
        {
            _scene = scene;
            _targeting = targeting;
            _buildingModel = buildingModel;
            _lastTargetPos = initTargetPos;
        }

        #region Static methods

        public static TurretComponent Create(BattleScene scene, BattleBuilding building, GameObject buildingModel, ObjectComponent modelComponent = null)
        {
            var te = building.Behaviour as ITargetingBehaviour;
            if (te == null || building.Description.SpecialType == SpecialBuilding.TurretTesla || building.Description.SpecialType == SpecialBuilding.TurretAirSweeper)
            {
                return null;
            }

            // The seed aim lies beyond the building on the side away from the buildings' mass
            // center, as dir.Norm(20) gives it.
            var dir = building.Position - scene.BuildingsMassCenter();
            var initTargetPos = View.Model2View(building.Position + dir.Norm(20));

            if (building.Description.SpecialType == SpecialBuilding.TurretBomber)
            {
                return new FlameThrowerComponent(scene, te, buildingModel, initTargetPos, modelComponent);
            }

            return new TurretComponent(scene, te, buildingModel, initTargetPos);
        }

        #endregion

        public void Tick()
        {
            // The lookup repeats each tick until the model provides a controller; until then, Tick
            // does nothing.
            if (_turretController == null)
            {
                _turretController = _buildingModel.GetComponentInChildren<ITurretController>();
                if (_turretController == null)
                {
                    // not inited yet
                    return;
                }

                _turretController.InitTarget(_lastTargetPos);
                _turretController.SetTarget(TargetPos);
                _turretController.ScaleSpeed(0.1f);

                // A random delay of 0 to 1 s before the first fake aim, so turrets set up together
                // do not all turn at once.
                _waitTime = Time.time + UnityEngine.Random.Range(0f, 1f);

                _myPos = _buildingModel.transform.position;
                _dir = _myPos - View.Model2View(_scene.BuildingsMassCenter());
            }

            var currentTargetId = 0;
            var lastTarget = _targeting.Target;
            if (lastTarget != null)
            {
                currentTargetId = lastTarget.Id;

                if (!_hadAnyTarget)
                {
                    _hadAnyTarget = true;
                    _turretController.ScaleSpeed(1f);
                }
            }

            // A newly seen target sets _hadAnyTarget above, so the change branch below runs in the
            // same tick.
            if (!_hadAnyTarget)
            {
                RotateRandomly();
            }
            else if (currentTargetId != _lastTargetId)
            {
                _lastTargetId = currentTargetId;

                _targetModel = null;
                if (currentTargetId != 0)
                {
                    var modelComponent = _scene.GetComponent<I3DModelComponent>(currentTargetId);
                    if (modelComponent != null)
                    {
                        // The target's Model transform is preferred, with Root used when it has no
                        // Model.
                        _targetModel = modelComponent.Model != null ? modelComponent.Model.transform : modelComponent.Root.transform;
                    }
                }
                else if (_hadAnyTarget)
                {
                    _hadAnyTarget = false;
                    _turretController.ScaleSpeed(0.1f);
                    TargetReleased();
                }
            }
        }

        protected virtual void TargetReleased()
        {
        }

        /// <summary>
        /// Once the controller stops rotating, the first call schedules a wait of 1 to 3 s and a
        /// later call after that wait picks a fake point.
        /// </summary>
        private void RotateRandomly()
        {
            if (!_turretController.Rotating)
            {
                if (_waitTime <= 0)
                {
                    _waitTime = Time.time + UnityEngine.Random.Range(1f, 3f);
                }
                else if (Time.time >= _waitTime)
                {
                    SetFakeTarget();
                }
            }
        }

        /// <summary>
        /// The controller reads aim through this; caching the position keeps the aim steady after
        /// _targetModel is cleared.
        /// </summary>
        private Vector3 TargetPos()
        {
            if (_targetModel != null)
            {
                _lastTargetPos = _targetModel.position;
            }

            return _lastTargetPos;
        }

        private void SetFakeTarget()
        {
            _waitTime = 0f;

            // With about 70% chance, a new point 2 to 20 units out within ±60°; otherwise the
            // horizontal point stays and only the height is rolled again.
            if (UnityEngine.Random.value > 0.3)
            {
                _lastTargetPos = _myPos + Quaternion.Euler(0f, UnityEngine.Random.Range(-MaxRotate, MaxRotate), 0f) * (_dir.normalized * UnityEngine.Random.Range(2f, 20f));
            }

            _lastTargetPos.y = UnityEngine.Random.Range(0f, MaxY);
        }

        public int LastTargetId
        {
            get { return _lastTargetId; }
        }
    }
}
