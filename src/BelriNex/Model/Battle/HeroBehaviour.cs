/*
 * Drives hero units that switch between a main shooter and a super shooter, and the building that
 * releases a hero. Each main shot adds charge to SuperPower through UpdateSuperPower. Once the
 * charge passes 1000, the next attack uses the super shooter, whose shots spend 1000 and keep
 * firing while a belt is in progress. Super shots choose their victim through MakeSuperBullet,
 * which the defender and ground behaviours call from identical overrides. HeroPlaceBehaviour
 * unpacks the hero and its level from the building mode and hands the hero to the battle once a
 * unit is in reach.
 */
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class HeroBehaviourUtils
    {
        public const int SuperShotPeriod = 10;

        /// <summary>
        /// A main shot adds the belt's total cycle time times 100, divided by 1000 times the belt
        /// size, in integer arithmetic. For example, Cooldown 1000, BeltCooldown 200 and Belt 3
        /// give (1000 + 400) * 100 / 3000 = 46. A super shot takes 1000 off when at least 1000 is
        /// stored and otherwise leaves the value unchanged.
        /// </summary>
        public static void UpdateSuperPower(ref int superPower, Shooter shooter, ShooterDescription shooterDesc, int beltShot)
        {
            if (shooter == Shooter.Main)
            {
                superPower += (shooterDesc.Cooldown + shooterDesc.BeltCooldown * (shooterDesc.Belt - 1)) * 100 /
                              (1000 * shooterDesc.Belt);
            }
            else if (superPower >= 1000)
            {
                superPower -= 1000;
            }
        }

        /// <summary>
        /// Main shots keep the given target. A super shot keeps a live given target when its belt
        /// holds one shot or the hero prefers its target. Otherwise it picks at random among damage
        /// targets within SuperShotRange: non-wall objects first, then the live given target, then
        /// walls. It returns null when none of these exist.
        /// </summary>
        public static LiveBattleObject MakeSuperBullet(UnitBehaviour behaviour, HeroDescription hero, HeroLevel heroLevel, List<LiveBattleObject> targets, LiveBattleObject target, ShooterDescription shooterDesc, Shooter shooter)
        {
            if (shooter == Shooter.Main)
            {
                return target;
            }

            if (shooterDesc.Belt == 1 || hero.PreferTarget)
            {
                if (target != null && target.Alive)
                {
                    return target;
                }
            }

            targets.Clear();
            // The caller's per-instance buffer is cleared here, so each call starts from an empty
            // list.
            targets.AddRange(behaviour.DamageTargets().Where(v => v.Type != BattleObjectType.BldWall && v.Position.DistanceTo256Bad(behaviour.Unit.Position) < heroLevel.SuperShotRange.RawValue).Cast<LiveBattleObject>());

            if (targets.Count > 0)
            {
                return targets[behaviour.Unit.Battle.Random.Next(targets.Count)];
            }

            if (target != null && target.Alive)
            {
                return target;
            }

            // This is reached only while the list is still empty, so it holds walls alone.
            targets.AddRange(behaviour.DamageTargets().Where(v => v.Type == BattleObjectType.BldWall && v.Position.DistanceTo256Bad(behaviour.Unit.Position) < heroLevel.SuperShotRange.RawValue).Cast<LiveBattleObject>());

            if (targets.Count > 0)
            {
                return targets[behaviour.Unit.Battle.Random.Next(targets.Count)];
            }

            return null;
        }
    }

    /// <summary>
    /// Hero behaviour on a DefenderUnitBehaviour base, with the same logic as HeroGroundBehaviour.
    /// </summary>
    internal class HeroDefenderBehaviour : DefenderUnitBehaviour
    {
        public int SuperPower;
        /// <summary>
        /// Records whether the last shot fired was a super shot, so AttackTarget can finish a belt.
        /// </summary>
        private bool _previousSuper;
        public HeroLevel HeroLevel;
        public HeroDescription Hero;
        private readonly List<LiveBattleObject> _targets = new List<LiveBattleObject>();
            
        public HeroDefenderBehaviour(BattleUnit unit) : base(unit)
        {
            Hero = unit.Battle.Config.Hero.FindByUnit(unit.Description.Id);
            HeroLevel = Hero.Level(unit.Level);
        }

        internal override void AttackTarget(int tick)
        {
            // Exactly 1000 is not enough to trigger a super shot. A belt begun in super mode
            // carries on while BeltShot is nonzero, even after the charge has been spent.
            if (SuperPower > 1000 || _previousSuper && BeltShot != 0)
            {
                AttackTarget(HeroLevel.SuperShot, Shooter.Super, tick);
            }
            else
            {
                AttackTarget(ShooterDesc, Shooter.Main, tick);
            }
        }

        protected override int CalcDamage(LiveBattleObject target, Shooter shooter)
        {
            return shooter == Shooter.Super ? HeroLevel.SuperShot.Damage : base.CalcDamage(target, shooter);
        }

        protected override void Shoot(ShooterDescription shooterDesc, Shooter shooter, int tick)
        {
            // The flag is set before the base shot and the charge is updated after it, so the next
            // AttackTarget call sees the kind of shot just fired.
            _previousSuper = shooter == Shooter.Super;
            base.Shoot(shooterDesc, shooter, tick);
            HeroBehaviourUtils.UpdateSuperPower(ref SuperPower, shooter, shooterDesc, BeltShot);
        }

        protected override Bullet MakeBullet(LiveBattleObject target, ShooterDescription shooterDesc, Shooter shooter)
        {
            target =
                HeroBehaviourUtils.MakeSuperBullet(this, Hero, HeroLevel, _targets, target, shooterDesc, shooter);
            // A null pick yields no bullet.
            return target == null ? null : base.MakeBullet(target, shooterDesc, shooter);
        }
    }

    /// <summary>
    /// Ground-unit counterpart of HeroDefenderBehaviour, with the same super-shot logic.
    /// </summary>
    internal class HeroGroundBehaviour : GroundUnitBehaviour
    {
        public int SuperPower;
        private bool _previousSuper;
        public HeroDescription Hero;
        public HeroLevel HeroLevel;
        private readonly List<LiveBattleObject> _targets = new List<LiveBattleObject>();

        public HeroGroundBehaviour(BattleUnit unit) : base(unit)
        {
            Hero = unit.Battle.Config.Hero.FindByUnit(unit.Description.Id);
            HeroLevel = Hero.Level(unit.Level);
        }

        internal override void AttackTarget(int tick)
        {
            if (SuperPower > 1000 || _previousSuper && BeltShot != 0)
            {
                AttackTarget(HeroLevel.SuperShot, Shooter.Super, tick);
            }
            else
            {
                AttackTarget(ShooterDesc, Shooter.Main, tick);
            }
        }

        protected override int CalcDamage(LiveBattleObject target, Shooter shooter)
        {
            return shooter == Shooter.Super ? HeroLevel.SuperShot.Damage : base.CalcDamage(target, shooter);
        }

        protected override void Shoot(ShooterDescription shooterDesc, Shooter shooter, int tick)
        {
            _previousSuper = shooter == Shooter.Super;
            base.Shoot(shooterDesc, shooter, tick);
            HeroBehaviourUtils.UpdateSuperPower(ref SuperPower, shooter, shooterDesc, BeltShot);
        }
        
        protected override Bullet MakeBullet(LiveBattleObject target, ShooterDescription shooterDesc, Shooter shooter)
        {
            target =
                HeroBehaviourUtils.MakeSuperBullet(this, Hero, HeroLevel, _targets, target, shooterDesc, shooter);
            return target == null ? null : base.MakeBullet(target, shooterDesc, shooter);
        }
    }

    internal class HeroPlaceBehaviour : SpawnerBuildingBehaviour
    {
        private int _hero;
        private int _heroLevel;
        private bool _activated;

        public HeroPlaceBehaviour(BattleBuilding building)
            : base(building)
        {
            var mode = building.Mode;
            // The mode packs the hero index in its low 8 bits and the level above them; for
            // example, 0x0305 gives hero 5 at level 3.
            _hero = mode & 0xff;
            _heroLevel = mode >> 8;

            // Hero index 0 marks an empty place. It starts activated, so HasUnits is false and
            // Tick never spawns.
            if (_hero == 0)
            {
                _activated = true;
            }
            else
            {
                SetupDamageBits(HeroUnit().Level(1).ShooterDesc.DamageBits);
            }
        }

        internal HeroDescription Hero()
        {
            return Building.Battle.Config.Hero[_hero];
        }
        internal UnitDescription HeroUnit()
        {
            var config = Building.Battle.Config;
            return config.Unit[config.Hero[_hero].UnitDescription];
        }

        internal int HeroLevel
        {
            get { return _heroLevel; }
        }

        internal override int Range()
        {
            return 8;
        }

        internal override bool HasUnits()
        {
            return !_activated;
        }

        internal override void Spawn(int tick)
        {
            // The hero is released only when the tower-style pickup finds a BattleUnit. Afterwards
            // _activated stops any further spawns.
            if (PickupTarget_Towers(DamageBits, 0, 0) is BattleUnit)
            {
                Building.Battle.UseHero(Building);
                _activated = true;
                // LastSpawn is pushed forward by a random offset from Random.Next(6).
                LastSpawn = tick + Building.Battle.Random.Next(6);
            }
        }
    }
}
