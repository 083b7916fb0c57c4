/*
 * Holds the result of a finished battle: stars, damage, ratings and their changes, resources,
 * league bonus, units, config signatures and hashes, and an expiry time. The attacker counts as
 * the winner whenever Stars is positive.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Types {
	// Created when Pve is completed, or clan war battle complete.
	public class BattleSummary {
		public int LogicVersion = 0;
        public uint[] ConfigSigns;
        public uint[] ConfigHashes;
		public int Stars = 0;
		public int Damage = 0;
		public int AttackerRating = 0;
		public int DefenderRating = 0;
		public int AttackerRatingChange = 0;
		public int DefenderRatingChange = 0;
		public Resources Resources;
		public Resources LeagueBonus;
        public Weapon[] UsedUnits;
        public Weapon[] ClanUnits;
        public DateTime Expires;

        public bool AttackerWon { get { return Stars > 0; } }
        public bool DefenderWon { get { return !AttackerWon; } }

        /// <summary>
        /// Adds up each signature cast to int, and returns 0 when ConfigSigns is null.
        /// </summary>
        public int ConfigSignsSum {
            get {
                var r = 0;
                if (ConfigSigns != null)
                    for (var i = 0; i < ConfigSigns.Length; ++i)
                        r += (int) ConfigSigns[i];
                return r;
            }
        }

        /// <summary>
        /// Resets the battle outcome but keeps LogicVersion, the config arrays and Expires.
        /// ClanUnits is set to the empty weapon array, while UsedUnits becomes null.
        /// </summary>
        public void Clear() {
		    Stars = 0;
		    Damage = 0;
		    AttackerRatingChange = 0;
		    DefenderRatingChange = 0;
		    AttackerRating = 0;
		    DefenderRating = 0;
            Resources.Clear();
            LeagueBonus.Clear();
            UsedUnits = null;
            ClanUnits = Weapon.EmptyWeapons;
        }

        public override string ToString() {
			return string.Format("BattleSummary: Stars {0}, Damage {1}, Resources {2}", Stars, Damage, Resources);
		}
	}
}
