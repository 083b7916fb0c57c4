/*
 * Per-level spell values: damage, duration, effect and the cost of that level.
 */
using System;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class SpellLevel : IWeaponLevel
    {
        public int Damage;
        public TimeSpan Duration;
        public int Effect;

        public Cost Cost { get; set; }
    }
}
