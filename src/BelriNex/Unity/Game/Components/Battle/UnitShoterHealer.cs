/*
 * Healer shooter that behaves as the base, except that target changes are ignored.
 */
using static Unity.Utils.PoolManager;
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Components;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitShoterHealer : BattleUnitShoterComponent
    {
        public UnitShoterHealer(BattleUnit unit, PoolOne pool) : base(unit, pool)
        {
        }

        /// <summary>
        /// Empty body, so the base target-change handling is skipped entirely.
        /// </summary>
        protected override void UnitOnTargetChanged(LiveBattleObject liveBattleObject)
        {
        }
    }
}
