/*
 * Both types are internal. UnitPriorities is a struct of int arrays, so copying it copies only the
 * array references, and both copies see the same elements.
 */
namespace BelriNex.Model.BattleBots {
    internal enum UnitRole {
        None,
        TowerAtacker,
        ResourceStealer,
        TowerAtackerAir,
        WallAtacker
    }

    internal struct UnitPriorities {
        public int[] AllUnits;
        public int[] DefenceAttackersPriority;
        public int[] ResourceAttackersPriority;
    }
}
