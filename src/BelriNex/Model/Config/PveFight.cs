/*
 * Fight placed on a map cell: a list of monster id and count pairs, and an optional owning quest
 * id. Its methods total monster power, reward and fight time by looking each id up in a
 * PveMonsterConfig, so every id must exist there. CouldDefeat compares that power with the ship's
 * unit power from UnitsPower.
 */
namespace BelriNex.Model.Config
{
    using System;
    using System.Collections.Generic;

    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public class PveFight : ICellContent
    {
        public int Id;
        /// <summary>
        /// Key is a monster id and Value is how many of that monster the fight contains.
        /// </summary>
        public KeyValuePair<int, int>[] Monsters;
        public int Quest;

        /// <summary>
        /// Needs at least one monster entry. ToString also calls this, so an empty array makes
        /// ToString fail too.
        /// </summary>
        public int FirstMonsterId { get { return Monsters[0].Key; } }

        /// <summary>
        /// Example: 2 monsters of power 10 plus 1 of power 30 give 50.
        /// </summary>
        public int MonsterPower(PveMonsterConfig config)
        {
            int r = 0;
            foreach(var m in Monsters)
            {
                r += config[m.Key].Power * m.Value;
            }
            return r;
        }

        public void Accept(ICellContentVisitor visitor)
        {
            visitor.Visit(this);
        }

        public Resources Reward(PveMonsterConfig config)
        {
            Resources r = new Resources();
            for (int i = 0; i != Monsters.Length; ++i)
            {
                var m = config[Monsters[i].Key];
                // Each monster's reward is scaled by its count and added into the running total.
                r += m.Reward * Monsters[i].Value;
            }
            return r;
        }

        public TimeSpan Time(PveMonsterConfig config)
        {
            long ticks = 0;
            for (int i = 0; i != Monsters.Length; ++i)
            {
                var m = config[Monsters[i].Key];
                // The sum is done in ticks so the per-count scaling stays exact. Example: 3
                // monsters at 20 s each give 60 s.
                ticks += m.FightTime.Ticks * Monsters[i].Value;
            }
            return TimeSpan.FromTicks(ticks);
        }

        public override string ToString()
        {
            return string.Format("{{Id: {0}, FirstMonsterId: {1}}}", Id, FirstMonsterId);
        }

        public bool CouldDefeat( Config config, IList<Weapon> shipUnits, IList<Weapon> shipClanUnits )
        {
            var power = this.MonsterPower( config.Pve.Monsters );
            // Only the first monster's vulnerabilities affect the unit power, even when the fight
            // holds several kinds.
            var unitsPower = PveFight.UnitsPower( config, this.Monsters[ 0 ].Key, shipUnits, shipClanUnits );
            return unitsPower >= power;
        }

        /// <summary>
        /// Sums power over both unit lists. Units the monster is vulnerable to go into a separate
        /// pool that is scaled by VulnerabilityMultiplier as a percentage. Example: 100 normal plus
        /// 50 vulnerable at multiplier 200 gives 100 + 50*200/100 = 200. The pool is multiplied
        /// before dividing, so integer rounding happens only once.
        /// </summary>
        public static int UnitsPower( Config config, int monster, IList<Weapon> units, IList<Weapon> clanUnits )
        {
            int result = 0;
            int vulPower = 0;

            CalcPower( config, units, monster, ref vulPower, ref result );
            CalcPower( config, clanUnits, monster, ref vulPower, ref result );

            result += vulPower * config.Pve.Monsters.VulnerabilityMultiplier / 100;
            return result;
        }

        private static void CalcPower( Config config, IList<Weapon> units, int monster, ref int vulPower, ref int result )
        {
            UnitConfig unitConfig = config.Unit;
            // Monster id 0 skips the lookup, and then all units count at normal power.
            PveMonster m = monster == 0 ? null : config.Pve.Monsters[ monster ];

            foreach ( var unit in units )
            {
                UnitDescription desc = unitConfig[ unit.DescriptionId ];
                // Power per unit is the PvePower of the unit's level times the unit count.
                var p = unit.Count * desc.Level( unit.Level ).PvePower;
                if ( m != null && m.VulnerableTo( unit.DescriptionId ) )
                {
                    vulPower += p;
                }
                else
                {
                    result += p;
                }
            }
        }
    }
}
