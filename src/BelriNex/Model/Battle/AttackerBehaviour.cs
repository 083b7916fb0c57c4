/*
 * Base behaviour for attacking units that tracks whether the unit should go after defender units.
 * When hit, it switches itself and nearby attackers to fight back, at most once every 10 ticks per
 * unit.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle.pathf;

namespace BelriNex.Model.Battle {
    internal abstract class AttackerBehaviour : UnitBehaviour {
        protected bool AttackUnits;
        protected bool InvalidTarget;
        // ReSharper disable once InconsistentNaming
        private int _lastCast;

        protected AttackerBehaviour(BattleUnit unit) : base(unit) {
            // Units start out attacking units, so AttackedByUnit does nothing until a subclass
            // clears this flag.
            AttackUnits = true;
        }

        public override IEnumerable<BattleObject> DamageTargets() {
            // The shared list is cleared on every call, so the returned sequence is only valid
            // until the next call.
            TempTargetList.Clear();
            UnitBehaviourUtils.DamageTargetsForAttackers(Unit.Description, Unit.Battle, Target, TempTargetList);
            return TempTargetList;
        }

        protected bool CanAttackUnits() {
            if (!Unit.Battle.Objs.HasDefenderUnits())
                return false;
            var nav = Unit.Battle.Nav.AntiDefendersMeleeNavigator(Unit.LevelDescription.ShooterDesc.DamageBits);
            // Returns false when there are no defender units, no navigator for this unit's damage
            // bits, or when the unit's position is out of bounds or its map value is above 120.
            return nav != null && nav.Map.InBounds(Unit.Position) && !(nav.Map[Unit.Position] > 120);
        }

        public override void AttackedByUnit(BattleUnit unit) {
            // For example, with _lastCast at 100, a hit at tick 110 is ignored and one at tick 111
            // triggers.
            if (!AttackUnits && Unit.Battle.CurrentTick - _lastCast > 10) {
                UnderAttack();
                foreach (var u in Unit.Battle.Objs.IterateAttackersNear(Unit.Position, true, true)) {
                    if ((object)u != Unit) {
                        ((AttackerBehaviour)(object)u.Behaviour).UnderAttack();
                    }
                }
                // The tick is recorded even when UnderAttack changed nothing.
                _lastCast = Unit.Battle.CurrentTick;
            }
        }

        private void UnderAttack() {
            // Healers never switch, units with a specific target keep it while any such target
            // exists, and otherwise the switch happens only if CanAttackUnits allows it.
            if (Unit.Description.IsHealer())
                return;
            if (Unit.Description.HasSpecificTarget && Unit.Battle.Objs.HasAny(ModelBattleUtils.UnitPrimaryTarget(Unit.Battle, Unit.Description)))
                return;
            if (!CanAttackUnits())
                return;
            AttackUnits = true;
            InvalidTarget = true;
        }
    }
}
