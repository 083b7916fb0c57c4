/*
 * Base for buildings that release units. Tick calls Spawn when HasUnits holds and at least 6 ticks
 * have passed since LastSpawn. Targeting looks only at attacker units that match DamageBits within
 * Range.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    using System.Collections.Generic;

    internal abstract class SpawnerBuildingBehaviour : TargetingBuildingBehaviour
    {
        protected readonly BattleBuilding Building;
        protected int LastSpawn;
        protected DamageBits DamageBits;

        internal abstract int Range();

        internal abstract bool HasUnits();

        internal abstract void Spawn(int tick);

        /// <summary>
        /// Spawners have no shooter of their own, hence the default description.
        /// </summary>
        public SpawnerBuildingBehaviour(BattleBuilding building) : base(building, default(ShooterDescription))
        {
            Building = building;
        }

        protected void SetupDamageBits(DamageBits damageBits)
        {
            // Keeps the building's AttackBits in step with the filter that AimTargets uses.
            Building.AttackBits = DamageBits = damageBits;
        }

        protected override int PickupDistance(LiveBattleObject victim, global::Common.Geometry.FInt sdist)
        {
            return UnitBehaviourUtils.RandomizedPickupDistance(victim, Object);
        }

        public override IEnumerable<BattleObject> AimTargets()
        {
            TempTargetList.Clear();
            // TempTargetList is reused, so the returned sequence is overwritten by the next call.
            Building.Battle.Objs.AppendAttackerUnits(TempTargetList, DamageBits);
            return TempTargetList;
        }

        public override IEnumerable<BattleObject> DamageTargets()
        {
            return null;
        }

        public override bool TargetInRange(LiveBattleObject target)
        {
            // Compares the squared distance with Range squared times 65536; for range 8 that is
            // 4194304.
            return target.Position.SDistanceTo256(Building.Position) <= Range() * Range() * 65536;
        }

        internal override global::Common.Geometry.FInt PickupRange()
        {
            return new global::Common.Geometry.FInt(Range());
        }

        public override void Tick(int tick)
        {
            if (!(HasUnits() && (tick - LastSpawn) >= 6))
            {
                return;
            }

            Spawn(tick);
        }
    }
}
