/*
 * Feeds a baby dragon unit's attacks and effect changes to its ShoterDragon animator. Before each
 * attack it takes the bullet spawn point, shows the flash, and hands the animator the target's
 * transform and world position. The model's effect event toggles rage, and Destroy unsubscribes
 * and pushes the Normal value through before base cleanup.
 */
using static Unity.Utils.PoolManager;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitShoterDragon : BattleUnitShoterComponent
    {
        private readonly BattleScene _scene;
        private ShoterDragon _animator;

        public UnitShoterDragon(BattleUnit unit, PoolOne pool, BattleScene scene) : base(unit, pool)
        {
            _scene = scene;
            if (unit != null) unit.OnEffect += OnEffect;
        }

        private ShoterDragon UnityAnimator
        {
            get
            {
                if (_animator == null) _animator = Model.GetComponentInChildren<ShoterDragon>();
                return _animator;
            }
        }

        public void ShowExplosion(float pause)
        {
            var anim = UnityAnimator;
            if (anim != null) anim.ShowExplosion(pause);
        }

        protected override void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject, BulletType bulletType)
        {
            Quaternion fwd;
            Vector3 pos;
            GetBulletWorldPosition(out pos, out fwd);

            ShowFlash(liveBattleObject);

            var anim = UnityAnimator;
            if (anim != null && liveBattleObject != null)
            {
                Transform trans;
                // Resolves, from the bullet's world position, where the shot lands and which
                // transform it follows.
                var wpos = BattleModelBulletsFactory.GetTargetPos(liveBattleObject, Unit.Battle, _scene, pos, out trans);
                anim.SetTarget(trans, wpos);
            }
        }

        public override void Destroy()
        {
            if (Unit != null) Unit.OnEffect -= OnEffect;
            // Sends the Normal value through the same rage test before teardown.
            OnEffect(BattleModelEffects.Normal);
            base.Destroy();
        }

        private void OnEffect(BattleModelEffects effects)
        {
            // Rage is on exactly when the BabyDragonRage bit is set in the combined flags.
            UnityAnimator.SetRage((effects & BattleModelEffects.BabyDragonRage) != 0);
        }
    }
}
