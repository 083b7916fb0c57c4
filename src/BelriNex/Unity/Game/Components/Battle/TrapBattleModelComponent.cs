/*
 * View model of a trap building in battle. It can flicker the model when it becomes visible, fly
 * the model to a target with a MoverTransform, and decide when its container may be destroyed.
 * Update runs the base update, then three independent steps: the flicker timer, the mover advance
 * and the removal-animation watch. NeedDestroyContainer is set only when the flight ends, when the
 * removable model reports done, or at death when neither a flight nor a removal animation is
 * running.
 */
using static BelriNex.Unity.Game.Share;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{ 
    public class TrapBattleModelComponent : HiddenBuildingModelComponent
    {
        /// <summary>
        /// The flicker lasts 0.2 s and toggles every 0.03 s.
        /// </summary>
        private const float AnimDuration = 0.2f;
        private const float AnimPeriod = 0.03f;

        /// <summary>
        /// Time.time when the flicker started; 0 means no flicker.
        /// </summary>
        private float _animStartTime;
        private IRemovableModel _animRemoveModel;
        private MoverTransform _mover;
        private BattlePoolManager.Effect _effectAtDone;
        
        public TrapBattleModelComponent(BattleBuilding building, NeighborsController2 neighborsController)
            : base(building, neighborsController)
        {
        }

        /// <summary>
        /// The flight starts at the current fractional tick and the model's current position and
        /// lasts lengthTick ticks. A non-null targetModel takes precedence over targetPos;
        /// effectAtDone is spawned on arrival unless it is Undefined.
        /// </summary>
        public void MoveTo(float lengthTick, Vector3 targetPos, Transform targetModel, Vector3 targetModelWorldOffset,
            MoverTransform.MoverTrajectory trajectory, MoverTransform.MoverRotate rotate,
            MoverTransform.MoverTrajectory scaler,
            BattlePoolManager.Effect effectAtDone)
        {
            _mover = new MoverTransform(Model.transform, Space.World, lengthTick, trajectory, rotate, scaler);
            _mover.SetStart(_building.Battle.CurrentTick + Tick.CurrentTickProgress, Model.transform.position);
            if (targetModel != null)
            {
                _mover.SetTarget(targetModel, targetModelWorldOffset, Vector3.zero);
            }
            else
            {
                _mover.SetTarget(targetPos);
            }

            _effectAtDone = effectAtDone;
        }

        public override void Update()
        {
            base.Update();

            if (_animStartTime > 0f)
            {
                var timeD = Time.time - _animStartTime;
                // A null Model ends the flicker early so the toggle below never runs on it; a
                // flicker always ends with the model shown.
                if (timeD >= AnimDuration || Model == null)
                {
                    if (Model != null)
                    {
                        Model.SetActive(true);
                    }

                    _animStartTime = 0f;
                }
                else
                {
                    // The model starts hidden: 0.01 s gives ceil(0.33) = 1, which is odd, so
                    // hidden; 0.04 s gives 2, so shown; 0.07 s gives 3, so hidden.
                    Model.SetActive(Mathf.CeilToInt(timeD / AnimPeriod) % 2 == 0);
                }
            }

            // A true result from the mover ends the flight through MoverDone.
            if (_mover != null && _mover.Update(_building.Battle.CurrentTick + Tick.CurrentTickProgress))
            {
                MoverDone();
            }

            if (_animRemoveModel != null && _animRemoveModel.RemoveDone)
            {
                _animRemoveModel = null;
                NeedDestroyContainer = true;
            }
        }

        /// <summary>
        /// During a flight, destruction waits for MoverDone. Otherwise the model's removal
        /// animation runs if it has one; with neither, the container is released at once.
        /// </summary>
        protected override void DoDeath()
        {
            if (_mover == null && Model != null)
            {
                _animRemoveModel = Model.GetComponent<IRemovableModel>();
                if (_animRemoveModel != null)
                {
                    _animRemoveModel.DoRemove();
                }
            }

            if (_mover == null && _animRemoveModel == null)
            {
                NeedDestroyContainer = true;
            }
        }

        /// <summary>
        /// Visibility follows the building's VisibleTrap flag.
        /// </summary>
        protected override bool VisibleNow
        {
            get { return _building.VisibleTrap; }
        }

        /// <summary>
        /// Model must still exist here, because the effect is placed at its final position before
        /// Root is hidden.
        /// </summary>
        private void MoverDone()
        {
            _mover = null;

            if (_effectAtDone != BattlePoolManager.Effect.Undefined)
            {
                var effect = Share.Pools.BattlePool.GetEffect(_effectAtDone);
                effect.transform.position = Model.transform.position;
            }

            Root.SetActive(false);
            NeedDestroyContainer = true;
        }

        /// <summary>
        /// Every time the trap becomes visible, the flicker restarts.
        /// </summary>
        protected override void OnBecomeVisible()
        {
            _animStartTime = Time.time;
        }

        protected override void DropDownNeighborIslands()
        {
            // The Trap do not influence on islands
        }
    }
}
