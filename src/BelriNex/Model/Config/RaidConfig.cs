/*
 * Raid balance data and the calculations built on it: attack costs and loot caps per HQ level,
 * league lookup by rating, weighted random bot armies, robo wave sequencing, the rating exchange
 * after an attack and shield time after damage. Most HQ-level lookups clamp to the last table row
 * rather than failing. Several methods depend on table order: leagues ascending by Max, army
 * weight rows cumulative, shield timings ascending by Destroyed, and robo waves ascending by Id.
 * ResearchConfig separately stores research levels per weapon type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

using Res = BelriNex.Model.Types.Resources;

namespace BelriNex.Model.Config
{
    public struct RatingGain
    {
        public int Damage;
        public int Hq;
        public int Rating;

        public override string ToString()
        {
            return string.Format("{{Damage: {0}, Hq: {1}, Rating: {2}}}", Damage, Hq, Rating);
        }
    }

    [Dto]
    public struct RealGood
    {
        public string Id;
        public int Amount;
        public int Price;
        public RealGoodExtra Extra;
        public int ExtraCount;
        public TimeSpan Limit;

        public bool Offer
        {
            // A good is an offer when its window is limited; TimeSpan.MaxValue means unlimited.
            get { return Limit != TimeSpan.MaxValue; }
        }

        public int VkPrice()
        {
            // Channel prices are fixed multiples of Price. For example, Price 10 gives 70 here and
            // 490 from OkPrice.
            return Price * 7;
        }

        public int OkPrice()
        {
            return Price * 49;
        }

        public int FbPrice()
        {
            return Price;
        }

        public int SteamPrice()
        {
            return Price;
        }

        public bool IsRussianSocialOnly
        {
            get { return Id == "gems0"; }
        }

        public bool Simple
        {
            get { return !Offer; }
        }

        public bool OkForClanGifts
        {
            // Only unlimited goods priced above 5 qualify.
            get { return !Offer && Price > 5; }
        }

        public override string ToString()
        {
            return string.Format("{{RealGood Id: {0}, Price: {1}, Amount: {2}}}", Id, Price, Amount);
        }
    }

    [Dto]
    public class RoboWave
    {
        public int Id;
        public Res Reward;
        public Weapon[] Army;
        public Dialog StartDialog;
        public Dialog SuccessDialog;
        public Dialog FailDialog;
    }

    /// <summary>
    /// One threshold in the shield table: damage of at least Destroyed earns Duration, or
    /// DurationLo at lower HQ levels.
    /// </summary>
    public struct ShieldTiming
    {
        public int Destroyed;
        public TimeSpan Duration;
        public TimeSpan DurationLo;

        public override string ToString()
        {
            return string.Format("{{Destroyed: {0}, Duration: {1}}}", Destroyed, Duration);
        }
    }

    public class RaidConfig : ConfigItem
    {
        public const uint Sign = 1219690514u;

        #region Config
        public LootCap[] LootCaps;
        public int MineLootCap;
        public Cost[] AttackCosts;
        public ShieldTiming[] ShieldTimings;
        public int LootMultiplierBase;
        public int[] LootMultipliers;
        public LeagueInfo[] Leagues;
        public RatingGain RatingGain;
        public float RevengeMultiplier;
        public int RichPush;
        public int RichSkip;
        public int RichAccept;
        public int RichUpgrade;
        public KeyValuePair<TimeSpan, TimeSpan>[] FakeDefenceIntervals;
        public BotArmy[] BotArmies;
        public RoboWave[] RoboWaves;
        public int[][] DestroyerArmyWeight;
        public int[][] DestroyerArmyIndex;
        public int[][] StealerArmyWeight;
        public int[][] StealerArmyIndex;
        public KeyValuePair<int, int>[] ClanWarRewardPoints;
        public KeyValuePair<int, int>[] ClanWarReward;
        #endregion

        public RaidConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
        : base(logFactory, ConfigItemId.Raid, Sign, new ConfigSerialization<RaidConfig>(ioProvider))
        {
        }

        public Cost AttackCost(int hqLevel)
        {
            // HQ levels beyond the end of the table use the last entry.
            return AttackCosts[Math.Min(hqLevel, AttackCosts.Length - 1)];
        }

        /// <summary>
        /// Rewards are stored flat, with four places per league, and the league is clamped into
        /// range. For example, league 1, place 2 reads index 1*4+2-1 = 5. A place outside 1..4 is
        /// logged as an error.
        /// </summary>
        public KeyValuePair<int, int> GetClanWarReward(int league, int place)
        {
            if (league < 0)
            {
                league = 0;
            }
            if (league * 4 >= ClanWarReward.Length)
            {
                league = ClanWarReward.Length / 4 - 1;
            }
            if (place < 1 || place > 4)
            {
                Log.Error("place not in [1:4]");
            }
            return ClanWarReward[league * 4 + place - 1];
        }

        private static readonly LeagueComparer CompareLeague = new LeagueComparer();

        private class LeagueComparer : IComparer
        {
            #region IComparer Members

            /// <summary>
            /// Array.BinarySearch passes the array element first and the searched rating second, so
            /// x is a LeagueInfo and y is the boxed int.
            /// </summary>
            public int Compare(object x, object y)
            {
                LeagueInfo info = (LeagueInfo)x;
                var rating = (int)y;
                return info.Max.CompareTo(rating);
            }

            #endregion
        }

        /// <summary>
        /// Leagues must be sorted ascending by Max. Returns the league whose Max equals the rating,
        /// otherwise the first league with a Max above it. A rating above every Max yields
        /// Leagues.Length.
        /// </summary>
        public int FindLeague(int rating)
        {
            int i = Array.BinarySearch(Leagues, rating, CompareLeague);
            return (i < 0) ? ~i : i;
        }

        /// <summary>
        /// Each weight row holds cumulative weights for one HQ level, and the matching index row
        /// maps each bucket to a BotArmies entry. Every bot type other than Destroyer uses the
        /// stealer tables.
        /// </summary>
        public BotArmy RandomArmy(int hqLevel, BotType botType)
        {
            int[][] mw = (botType != BotType.Destroyer) ? StealerArmyWeight : DestroyerArmyWeight;
            int[][] mi = (botType != BotType.Destroyer) ? StealerArmyIndex : DestroyerArmyIndex;
            // HQ level n uses row n-1, clamped to the first and last rows, so levels 0 and 1 both
            // use row 0.
            hqLevel = Math.Max(0, Math.Min(mw.Length, hqLevel) - 1);
            int[] rw = mw[hqLevel];
            // The row's last value is the total weight, and it bounds the random draw.
            var v = global::Common.Nexus.Random.Next(rw[rw.Length - 1]);
            int i = Array.BinarySearch(rw, v);
            // Finds the bucket whose cumulative bound exceeds v. With row {10,30,60}, v 5 gives ~i
            // = 0 and v 45 gives 2. An exact hit such as v 10 belongs to the next bucket, hence
            // i+1 = 1.
            if (i < 0)
            {
                i = ~i;
            }
            else
            {
                i++;
            }
            return BotArmies[mi[hqLevel][i]];
        }

        /// <summary>
        /// Returns the first wave in array order whose Id is above passedId, or null when none
        /// remain. With waves sorted by Id, this is the next wave.
        /// </summary>
        public RoboWave NextRoboWave(int passedId)
        {
            for (int i = 0; i < RoboWaves.Length; i++)
            {
                if (RoboWaves[i].Id > passedId)
                {
                    return RoboWaves[i];
                }
            }
            return null;
        }

        public LootCap LootCap(int hqLevel)
        {
            return LootCaps[Math.Min(hqLevel, LootCaps.Length - 1)];
        }

        public RoboWave RoboWave(int id)
        {
            // A linear search by Id that returns null when no wave matches.
            for (int i = 0; i < RoboWaves.Length; i++)
            {
                if (RoboWaves[i].Id == id)
                {
                    return RoboWaves[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Computes the rating exchange, in which the attacker gains exactly what the defender
        /// loses. The base change is Damage plus Hq times the clamped HQ difference, then limited
        /// to the range 5..50.
        /// </summary>
        public void RatingChange(int attackerHq, int attackerRating, int defenderHq, int defenderRating, bool revenge,
                                 int stars, out int attackerChange, out int defenderChange)
        {
            int hqMin = -2;
            int hqMax = 1;
            if (stars > 0)
            {
                hqMin = -3;
                hqMax = 2;
            }
            RatingGain rg = RatingGain;

            // Example: Damage 20, Hq 5, defender HQ 8, attacker HQ 5, stars 2. The difference of 3
            // clamps to 2, giving a change of 30, which scales by (2+1)/4 to 22; the attacker gets
            // +22 and the defender -22.
            int _change = rg.Damage + rg.Hq*((defenderHq - attackerHq).Clamp(hqMin, hqMax));
            _change = _change.Clamp(5, 50);

            if (stars > 0)
            {
                if (revenge)
                {
                    // Revenge scaling truncates toward zero and is applied before the star
                    // scaling.
                    _change = (int)(_change * RevengeMultiplier);
                }
                _change = (_change*(stars + 1)/4);
            }
            else
            {
                // A zero-star attack uses the narrower -2..1 HQ clamp. It costs the attacker the
                // full base change and awards that amount to the defender.
                _change = -_change;
            }
            attackerChange = _change;
            defenderChange = -_change;
        }

        /// <summary>
        /// Picks the last timing whose Destroyed is at most the damage. The scan stops at the first
        /// larger threshold, so timings must be ascending. Example with thresholds {30,60,90}:
        /// damage 70 picks 60, while damage 10 matches nothing and returns TimeSpan.Zero.
        /// </summary>
        public TimeSpan ShieldTiming(int hqLevel, int damage)
        {
            var d = 0;
            ShieldTiming[] timings = ShieldTimings;
            while (d < timings.Length && timings[d].Destroyed <= damage)
            {
                d++;
            }
            d--;

            if (d >= 0)
            {
                // HQ level 5 and above gets Duration; lower levels get DurationLo.
                return (hqLevel >= 5) ? timings[d].Duration : timings[d].DurationLo;
            }
            return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// The cost and time of one research level. The default value, with RequiredLaboratoryLevel 0,
    /// marks a missing level.
    /// </summary>
    public struct ResearchInfo
    {
        public int RequiredLaboratoryLevel;
        public Cost ResearchCost;
        public TimeSpan ResearchTime;

        public bool Valid
        {
            get { return RequiredLaboratoryLevel > 0; }
        }
    }

    public class ResearchConfig : ConfigItem
    {
        private const uint Sign = 3969318917u;

        public ResearchConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
        : base(logFactory, ConfigItemId.Research, Sign, new ConfigSerialization<ResearchConfig>(ioProvider))
        {
            // Field initializers have already created _data and Types, so every weapon type starts
            // with an empty table.
            foreach (WeaponType type in Types)
            {
                _data[(int)type] = new Dictionary<int, ResearchInfo[]>();
            }
        }

        /// <summary>
        /// Tables are exposed and replaced in Types order. The setter assigns them in sequence and
        /// stops when the source runs out, leaving later types unchanged; extra source items are
        /// ignored.
        /// </summary>
        public IEnumerable<IDictionary<int, ResearchInfo[]>> Data
        {
            get
            {
                foreach (WeaponType type in Types)
                {
                    yield return _data[(int)type];
                }
            }
            set
            {
                IEnumerator<IDictionary<int, ResearchInfo[]>> e = value.GetEnumerator();
                foreach (WeaponType type in Types)
                {
                    if (e.MoveNext())
                    {
                        _data[(int)type] = e.Current;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        public ResearchInfo Get(WeaponType type, int id, int level)
        {
            IDictionary<int, ResearchInfo[]> d = _data[(int)type];
            ResearchInfo[] v;
            // Levels start at 1, so index 0 of each array is never returned. An unknown id or an
            // out-of-range level yields the default, whose Valid is false.
            if (d.TryGetValue(id, out v) && (level >= 1 && level < v.Length))
            {
                return v[level];
            }
            return default(ResearchInfo);
        }

        /// <summary>
        /// Replaces the whole table for one weapon type, copying each list into an array. If a key
        /// repeats, its last value is kept.
        /// </summary>
        public void Set(WeaponType type, IEnumerable<KeyValuePair<int, IList<ResearchInfo>>> info)
        {
            var dict = new Dictionary<int, ResearchInfo[]>();
            foreach (var kvp in info)
            {
                dict[kvp.Key] = kvp.Value.ToArray();
            }
            _data[(int)type] = dict;
        }

        private readonly IDictionary<int, ResearchInfo[]>[] _data = new IDictionary<int, ResearchInfo[]>[EnumUtils.MapSize<WeaponType>()];
        private static readonly WeaponType[] Types = EnumUtils.Values<WeaponType>().ToArray();
    }
}
