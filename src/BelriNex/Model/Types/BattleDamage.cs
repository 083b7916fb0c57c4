/*
 * Carries battle damage as arrays for buildings, resource hp, mines and graves.
 */
using Common.Geometry;
using JetBrains.Annotations;
using BelriNex.Model.User;

namespace BelriNex.Model.Types {
    public struct BattleDamage {
        public int[] BuildingId;
        public int[] BuildingDamage;
        public int[] ResourceBuildingsHp;
        /// <summary>
        /// May be null; check before reading.
        /// </summary>
        [CanBeNull]
        public MineDamage[] Mines;
        public FVector[] Graves;
    }
}
