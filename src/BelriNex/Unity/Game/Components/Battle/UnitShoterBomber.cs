/*
 * Connects a bomber unit's model events to its BomberAnimatorUnity. Preparing an attack drops a
 * bomb on the target and starts the fly-away, and the model's fly-away event makes the body carry
 * the bomb off. The handler subscribed in the constructor is removed in Destroy.
 */
using static Unity.Utils.PoolManager;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitShoterBomber : BattleUnitShoterComponent
    {
        private bool _flewAway;
        private BomberAnimatorUnity _animator;

        public UnitShoterBomber(BattleUnit unit, PoolOne pool) : base(unit, pool)
        {
            unit.AddEventOnFlyAway(DoFlyAway);
        }

        private BomberAnimatorUnity UnityAnimator
        {
            get
            {
                // Looked up lazily; while none is found, the search repeats on every access.
                if (_animator == null) _animator = Model.GetComponentInChildren<BomberAnimatorUnity>();
                return _animator;
            }
        }

        protected override void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject, BulletType bulletType)
        {
            if (UnityAnimator != null)
            {
                var explosionPos = View.Model2View(liveBattleObject.Position);
                UnityAnimator.DropBomb(explosionPos);
                UnityAnimator.StartFlyAway();
            }
        }

        protected override void ShowDeath(bool withGrave)
        {
            // After flying away, no death animation or grave is shown, but the death sound still
            // plays.
            if (UnityAnimator != null && !_flewAway)
            {
                UnityAnimator.ShowDeath(withGrave);
                if (withGrave)
                    StartDropGrave();
            }
            Share.SoundManager.PlayUnitDeathSound(Unit.Description.Id, Unit.Id);
        }

        public override void Destroy()
        {
            base.Destroy();
            if (Unit != null)
                Unit.RemoveEventOnFlyAway(DoFlyAway);
        }

        private void DoFlyAway()
        {
            if (UnityAnimator != null && !_flewAway)
                UnityAnimator.FlyAwayWithBomb();
            // Set even without an animator, so later death visuals stay suppressed.
            _flewAway = true;
        }

    }
}
