/*
 * Per-level unit values: shooter settings, hit points, power used in PvE, and cost.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class UnitLevel : IWeaponLevel
    {
        public ShooterDescription ShooterDesc;
        public int HitPoints;
        public int PvePower;

        public Cost Cost { get; set; }
    }
}
