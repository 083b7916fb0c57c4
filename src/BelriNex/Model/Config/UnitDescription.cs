/*
 * Describes one unit and its per-level data, exposed through the shared weapon description
 * interface. Most kind checks compare Id with fixed numbers, so renumbering units in config
 * changes which units count as melee, heavy, heroes and so on. IsAir and IsGround instead read the
 * damage bits the unit receives.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class UnitDescription : DescriptionWithLevels<UnitLevel>, IWeaponDescription
    {
        public const int HealerId = 8;
        public const int DragonId = 9;

        public FInt ModelSpeed;
        public FInt ModelRange;
        public FInt RealShotRange;
        public int PrimaryTarget;
        public FInt PrimaryTargetDamageMuliplier;
        public DamageBits ReceiveDamageBits;
        public bool ShootThroughWalls;

        public WeaponType Type => WeaponType.Unit;

        public int Weight { get; set; }
        public TimeSpan ProduceTime { get; set; }
        public int Producer { get; set; }
        public int ProducerLevel { get; set; }
        /// <summary>
        /// Any PrimaryTarget other than 112 counts as a specific target.
        /// </summary>
        public bool HasSpecificTarget => PrimaryTarget != 112;

        int IWeaponDescription.Id => Id;
        string IWeaponDescription.Name => Name;

        // Level access helpers
        public IWeaponLevel WeaponLevel(int level)
        {
            return Level(level);
        }

        public override UnitLevel CreateLevel()
        {
            return new UnitLevel();
        }

        /// <summary>
        /// Uses integer division: a level PvePower of 25 with Weight 2 gives 12, and Weight 0
        /// throws.
        /// </summary>
        public int PvePowerPerWeight(int level)
        {
            return Level(level).PvePower / Weight;
        }

        public bool IsAir()
        {
            // A unit is air when its received damage bits have no Ground bit.
            return (ReceiveDamageBits & DamageBits.Ground) == 0;
        }

        public bool IsKamikadzee()
        {
            return Id == 5;
        }

        public bool IsHealer()
        {
            return Id == HealerId;
        }

        public bool IsDragon()
        {
            return Id == DragonId;
        }

        public bool IsLetank()
        {
            return Id == 17;
        }

        public bool IsBabyDragon()
        {
            return Id == 18;
        }

        public bool IsThief()
        {
            return Id == 4;
        }

        /// <summary>
        /// Ids 19 and 20 fall in the hero range, so some heroes count as melee.
        /// </summary>
        public bool IsMelee()
        {
            return Id == 1 || Id == 3 || Id == 4 ||
                Id == 14 || Id == 17 || Id == 19 ||
                Id == 20;
        }

        public bool IsHeavy()
        {
            return Id == 3 || IsLetank() || IsHero();
        }

        public bool IsPiranha()
        {
            return Id == 12;
        }

        public bool IsHero()
        {
            return WeaponUtils.IsHeroId(Id);
        }

        public bool IsGround()
        {
            // Requires the bits to equal Ground exactly, so a unit with Ground plus another bit is
            // neither ground nor air here.
            return ReceiveDamageBits == DamageBits.Ground;
        }

        int IWeaponDescription.MaxLevel => MaxLevel;
    }
}
