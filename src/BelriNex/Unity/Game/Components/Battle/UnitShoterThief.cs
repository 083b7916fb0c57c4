/*
 * Plays the thief's resource-stealing animation while it attacks a building that still holds gold
 * or steam. The target, and whether it is a building, is cached, and the building is queried on
 * every attack until it reports nothing left. Target changes and death hide the animation before
 * base handling.
 */
using static Unity.Utils.PoolManager;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitShoterThief : BattleUnitShoterComponent
    {
        private ThiefAnimatorUnity _animator;
        private LiveBattleObject _lastTarget;
        private bool _lastHaveRes;

        public UnitShoterThief(BattleUnit unit, PoolOne pool)
            : base(unit, pool)
        {
        }

        private ThiefAnimatorUnity UnityAnimator
        {
            get
            {
                if (_animator == null) _animator = Model.GetComponentInChildren<ThiefAnimatorUnity>();
                return _animator;
            }
        }

        protected override void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject, BulletType bulletType)
        {
            if (liveBattleObject != _lastTarget)
            {
                _lastTarget = liveBattleObject;
                // Only buildings can hold resources; other targets skip the query.
                _lastHaveRes = (liveBattleObject is BattleBuilding);
            }
            if (_lastHaveRes)
            {
                var gold = ((BattleBuilding) _lastTarget).HaveGoldOrSteam();
                // Once a building reports 0 or less, the flag stays off until the target changes.
                if (gold > 0)
                {
                    // A result of 1 means gold; any other positive value is shown as steam.
                    UnityAnimator.AnimateTheftResource(gold == 1 ? ResourceId.Gold : ResourceId.Steam, View.Model2View(_lastTarget.Position));
                }
                else
                    _lastHaveRes = false;
            }
        }

        protected override void UnitOnTargetChanged(LiveBattleObject liveBattleObject)
        {
            UnityAnimator.HideAnimation();
            base.UnitOnTargetChanged(liveBattleObject);
        }

        protected override void ShowDeath(bool withGrave)
        {
            UnityAnimator.HideAnimation();
            base.ShowDeath(withGrave);
        }


    }

}
