/*
 * Describes one spell and its per-level data, exposing it through the weapon description interface
 * that units share. Spell kind is tied to fixed ids: id 1 is the shell, 2 the healer and 3 the
 * area spell, and only the healer has a duration.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class SpellDescription : DescriptionWithLevels<SpellLevel>, IWeaponDescription
    {
        public const int ShellId = 1;
        public const int HealerId = 2;
        public const int AoeId = 3;

        public FInt Radius;
        public DamageBits DamageBits;
        public int HitTime;

        public WeaponType Type => WeaponType.Spell;

        public int Producer { get; set; }
        public int ProducerLevel { get; set; }
        public TimeSpan ProduceTime { get; set; }

        int IWeaponDescription.Id => Id;
        string IWeaponDescription.Name => Name;
        public bool IsShell => Id == ShellId;
        public bool IsHealer => Id == HealerId;
        public bool IsAoe => Id == AoeId;
        public bool HasDuration => IsHealer;

        public override SpellLevel CreateLevel()
        {
            return new SpellLevel();
        }
        /// <summary>
        /// Every spell has weight 1.
        /// </summary>
        public int Weight => 1;
        public IWeaponLevel WeaponLevel(int level)
        {
            return Level(level);
        }
        int IWeaponDescription.MaxLevel => MaxLevel;
    }
}
