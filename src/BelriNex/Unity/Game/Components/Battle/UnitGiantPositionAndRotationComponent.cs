/*
 * Position component for giant units that adds flight height. A giant starts at
 * Config.FlyingHeight, flagged to fly fast until its animator is found. PatchHeight eases the
 * current height toward FlyingHeight or 0 and adds it to FlyHeight. Preparing to attack a non-wall
 * building stops flying. Random flight flourishes run every 4 to 7 s per giant, and a static gate
 * keeps them at least 2 s apart across all giants.
 */
using System;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitGiantPositionAndRotationComponent : UnitPositionAndRotationComponent, IDestroyableComponent
    {
        /// <summary>
        /// Step per PatchHeight call, so climbing from 0 takes FlyingHeight / 0.15 calls.
        /// </summary>
        private const float HeightDeltaByTick = 0.15f;

        private GiantAnimatorUnity _animator;

        private float _currentHeight;
        private float _nextFlyRandomTime;
        /// <summary>
        /// Static, so one gate is shared by every giant.
        /// </summary>
        private static float _nextGlobalFlyRandomTime;
        /// <summary>
        /// Cleared once SetFlyFast reaches the animator, or when an attack on a big building
        /// starts.
        /// </summary>
        private bool _setFlyFast;

        #region Constructors

        public UnitGiantPositionAndRotationComponent(BattleScene scene, GameObject obj, BattleUnit unit)
            : base(scene, obj, unit)
        {
            BattleObjectUtils.AddEventOnPrepareToAttack(unit, UnitOnPrepareToAttack);
            _setFlyFast = true;

            _currentHeight = Config.FlyingHeight;
            _nextFlyRandomTime = Time.time + UnityEngine.Random.Range(1f, 5f);
        }

        #endregion

        /// <summary>
        /// The lookup is retried while it is null, and only once the model has a child.
        /// </summary>
        private GiantAnimatorUnity UnityAnimator
        {
            get
            {
                if (_animator == null && ModelTransform != null && ModelTransform.childCount > 0)
                {
                    _animator = ModelTransform.GetComponentInChildren<GiantAnimatorUnity>();
                }

                return _animator;
            }
        }

        public bool TargetIsBigBuilding
        {
            // False for a wall target, a non-building target or a non-BattleUnit.
            get { return Unit is BattleUnit && ((BattleUnit) Unit).Target is BattleBuilding && !(((BattleBuilding) ((BattleUnit) Unit).Target).Description.SpecialType == SpecialBuilding.Wall); }
        }

        private void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject, BulletType bulletType)
        {
            if (TargetIsBigBuilding)
            {
                _setFlyFast = false;
                if (UnityAnimator != null)
                {
                    UnityAnimator.Flying = false;
                }
            }
        }

        protected override Vector3 PatchHeight(Vector3 pos)
        {
            var hasAnimator = UnityAnimator != null;

            if (_setFlyFast)
            {
                if (hasAnimator)
                {
                    _setFlyFast = false;
                    UnityAnimator.SetFlyFast();
                }
            }

            // && binds before ||: the giant flies if its animator reports Flying, or while the
            // fly-fast request is still pending.
            var flying = hasAnimator && UnityAnimator.Flying || _setFlyFast;
            float maxHeight = flying ? Config.FlyingHeight : 0f;

            _currentHeight = Mathf.MoveTowards(_currentHeight, maxHeight, HeightDeltaByTick);

            pos.y = FlyHeight + _currentHeight;

            var now = Time.time;
            if (_nextFlyRandomTime <= now && _nextGlobalFlyRandomTime <= now)
            {
                _nextFlyRandomTime = now + UnityEngine.Random.Range(4f, 7f);

                // The per-unit timer resets even when no flourish runs; the global gate moves only
                // when DoFlyRandom returns true.
                if (hasAnimator && !Unit.NearTarget && UnityAnimator.DoFlyRandom())
                {
                    _nextGlobalFlyRandomTime = now + 2f;
                }
            }

            return pos;
        }

        public override void Destroy()
        {
            base.Destroy();
            
            var unit = Unit as BattleUnit;
            if (unit != null)
            {
                BattleObjectUtils.RemoveEventOnPrepareToAttack(unit, UnitOnPrepareToAttack);
            }
        }
    }
}
