/*
 * Holds one player's game state and routes every change through methods that update fields and
 * then mark the changed serialization block via SetModified, which City receives. InfoChanged also
 * raises InfoUpdated; methods that call SetModified directly do not. Experience comes from
 * building construction and research through City events subscribed in the constructor, and Level
 * is recomputed from Experience. Game time is the Now value set by ResetNow or Complete, though
 * several methods read DateTime.UtcNow instead. The explicit IPveContext and IPveContextBase
 * members forward PvE requests to City, Statistics and block marking. UserEnterTimeInfo packs
 * per-hour entry counts into one 64-bit field.
 */
using System;
using System.Collections.Generic;

using Common.Net;
using Common.Nexus;
using Common.Objects;

using Model.Types;

using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

using ShipLevel = BelriNex.Model.Config.ShipLevel;

namespace BelriNex.Model.User
{
    public class User : IObject, IUserContext, IPveContext, IPveContextBase
    {
        private readonly ILogger _log;

        /// <summary>
        /// Raised by InfoChanged after the Info block is marked, so setters that call SetModified
        /// directly (shield, clan war attacks, language, bot ratings) change data without raising
        /// it.
        /// </summary>
        public event Action InfoUpdated;

        /// <summary>
        /// Raised only by ChangeExperience when the recomputed level differs; assigning Experience
        /// directly does not raise it.
        /// </summary>
        public event Action LevelChanged;

        public event Action NameChanged;

        public const int MinNameLength = 3;

        public const int MaxNameLength = 12;

        /// <summary>
        /// Number of clan war attacks granted by ChangeClan when the user moves to a different
        /// valid clan.
        /// </summary>
        public const int ClanWarAttacksLimit = 2;

        private readonly ObjectId _id;

        /// <summary>
        /// Bit 0 backs UnseenLeagueChange and bit 1 backs FreeShortImmediates.
        /// </summary>
        internal Bits32 Flags;

        public ObjectId Id
        {
            get
            {
                return _id;
            }
        }

        public string Name { get; internal set; }

        public int RenameCounter { get; internal set; }

        public const int AdsPerDay = 5;

        /// <summary>
        /// Read by CanWatchGemsAd with a four-hour step and AdsPerDay as its cap, and spent through
        /// Sub by WatchAdGiveGems.
        /// </summary>
        public RestoringValue AdsWatchCounter;

        public int Country { get; internal set; }

        public int Rating { get; internal set; }

        public int BotRatingChange { get; internal set; }

        /// <summary>
        /// Changed only by ChangeAntiBotDefenceRating, which decays the old value before adding the
        /// change.
        /// </summary>
        public int AntiBotDefenceRating { get; internal set; }

        public DateTime Registered { get; internal set; }

        public int League { get; internal set; }

        public int LeagueIndex { get; internal set; }

        /// <summary>
        /// The setter marks the Info block and raises InfoUpdated; DoChangeRating and
        /// ChangeRatingClient set it on a league move, and SeenLeagueChange clears it.
        /// </summary>
        public bool UnseenLeagueChange
        {
            get
            {
                return Flags[0];
            }
            internal set
            {
                Flags[0] = value;
                InfoChanged();
            }
        }

        public bool FreeShortImmediates
        {
            get
            {
                return Flags[1];
            }
            internal set
            {
                Flags[1] = value;
                InfoChanged();
            }
        }

        /// <summary>
        /// Reads EnterTimeInfo, which the constructor leaves unset, so MakeDefault or loading must
        /// assign it before this is read.
        /// </summary>
        public DateTime LastEnter
        {
            get
            {
                return EnterTimeInfo.LastEnter;
            }
        }

        public DateTime LastPvpBattle { get; internal set; }

        public int LastLanguage { get; internal set; }

        public UserEnterTimeInfo EnterTimeInfo { get; internal set; }

        public long ClanReservePriorities { get; internal set; }

        public Offers Offers { get; internal set; }

        /// <summary>
        /// Evaluated against Now, the game time, not the wall clock.
        /// </summary>
        public bool CanWatchGemsAd
        {
            get
            {
                return AdsWatchCounter.ValueNow(Now, TimeSpan.FromHours(4.0), AdsPerDay) > 0;
            }
        }

        public long Experience
        {
            get
            {
                return _experience;
            }

            // Recomputes Level but neither marks a block nor raises LevelChanged; ChangeExperience
            // adds both.
            internal set
            {
                _experience = value;
                Level = Levels.Exp2Level(_experience);
            }
        }

        public int Level { get; private set; }

        /// <summary>
        /// An Invalid id here is a temporary clan from MakeTemporaryClan, whose value is the
        /// negated binary form of its UTC creation time. The getter decodes it and, once that time
        /// is over one minute old, replaces it with ObjectId.None, so reading Clan can change
        /// state. For example, a temporary clan made at 12:00:00 reads back as itself until
        /// 12:01:00 and as None afterwards.
        /// </summary>
        public ObjectId Clan
        {
            get
            {
                if (_clan.Invalid)
                {
                    // Despite its name, ticks holds the decoded creation DateTime, not a tick
                    // count.
                    var ticks = DateTime.FromBinary(-_clan.Value);
                    if (ticks + TimeSpan.FromMinutes(1.0) < DateTime.UtcNow)
                    {
                        _clan = ObjectId.None;
                    }
                }

                return _clan;
            }

            internal set
            {
                _clan = value;
            }
        }

        /// <summary>
        /// Set from Now by ChangeClan only when switching to a different valid clan.
        /// </summary>
        public DateTime ClanJoinTime { get; internal set; }

        public ClanRank ClanRank { get; internal set; }

        public int ClanWarAttacks { get; internal set; }

        public DateTime ClanWarEnd { get; internal set; }

        public readonly City City;

        public readonly OfflineEvents OfflineEvents;

        public readonly Pve.Pve Pve;

        public readonly Achievements Achievements;

        public readonly Notifications Notifications;

        public readonly Payments Payments;

        /// <summary>
        ///   last passed robo wave
        /// </summary>
        internal int PassedRoboWave { get; set; }

        public DateTime LastAdWatch { get; internal set; }

        /// <summary>
        /// DateTime.MinValue means no shield; otherwise it is the expiry time, compared against Now
        /// in PvpStarted.
        /// </summary>
        public DateTime Shield { get; internal set; }

        public List<KeyValuePair<TimeSpan, DateTime>> LastShieldPurchase { get; internal set; }

        IModifiedBlocks IUserContext.Modified
        {
            get
            {
                return Modified;
            }
        }

        /// <summary>
        /// Statistics, OfflineEvents, Offers and Chat are handed this tracker, so their own changes
        /// are marked through it.
        /// </summary>
        public ModifiedBlocks<User> Modified { get; private set; }

        public Config.Config Config
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// Recomputed from the buildings on every access.
        /// </summary>
        public int HqLevel
        {
            get
            {
                return BuildingsUtils.HqLevel(City.Buildings);
            }
        }

        /// <summary>
        /// Modified is created first because Statistics and OfflineEvents take it. The City event
        /// handlers wired here are what turn construction and research into experience.
        /// EnterTimeInfo is not set and Offers is not set up here; MakeDefault or loading must
        /// complete the object.
        /// </summary>
        public User(LogMaker.Factory logFactory, UserSerialization serialization, Config.Config config, ObjectId id)
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(User));

            _id = id;
            Modified = new ModifiedBlocks<User>(this, serialization);

            _config = config;

            Statistics = new Statistics(Modified);

            City = new City(logFactory, this);
            City.Buildings.Changed += BuildingChanged;
            City.Research.Researched += Researched;
            OfflineEvents = new OfflineEvents(Modified);
            Pve = new Pve.Pve(logFactory, this);
            Achievements = new Achievements(this);
            Notifications = new Notifications(this);
            Offers = new Offers();
            Payments = new Payments(this);
            Name = string.Empty;
            City.Obstacles.Removed += ObstacleRemoved;
        }

        /// <summary>
        /// A ship army's units are deducted from the PvE map, and City is then told not to change
        /// units. For example, changeUnits true with shipArmy true updates the map and passes false
        /// to City, while changeUnits true with shipArmy false passes true to City.
        /// </summary>
        public void AttackDone(BattleSummary summary, BattleDamage damage, bool pve, bool changeUnits, bool shipArmy)
        {
            if (changeUnits)
            {
                if (shipArmy)
                {
                    Pve.Map.AttackDone(summary.UsedUnits, summary.ClanUnits);
                }
            }

            City.AttackDone(summary, damage, pve, changeUnits && !shipArmy);
        }

        /// <summary>
        /// Counts only obstacles without a fixed position toward the RemovedFlyer statistic that
        /// FlyersRemoved reports.
        /// </summary>
        private void ObstacleRemoved(Obstacle obstacle, DateTime when, Cost reward)
        {
            if (!obstacle.Description.FixedPosition)
            {
                var statistics = Statistics;
                ++statistics[StatisticId.RemovedFlyer];
            }
        }

        /// <summary>
        /// Resets to a new player's state with a rating of 100, no clan, no shield and a fresh
        /// Offers set up against Modified. Registered uses the wall clock.
        /// </summary>
        public void MakeDefault(int mapVersion, bool freeShortImmediates)
        {
            _log.Info("MakeDefault()");

            Name = string.Empty;
            EnterTimeInfo = new UserEnterTimeInfo();
            Offers = new Offers();
            Offers.Setup(Modified);
            City.CreateDefault();
            FreeShortImmediates = freeShortImmediates;
            Rating = 100;
            Clan = ObjectId.None;
            ClanRank = ClanRank.Newbie;
            Shield = DateTime.MinValue;
            LastShieldPurchase = null;

            Pve.CreateDefault(mapVersion);

            Registered = DateTime.UtcNow;
            LastPvpBattle = DateTime.MinValue;
        }

        public MemberData MakeMemberData()
        {
            return new MemberData
            {
                Level = Level,
                Rating = Rating,
                HqLevel = HqLevel,
            };
        }

        /// <summary>
        /// Reads the Clan getter, so building the info can expire a temporary clan.
        /// </summary>
        public UserInfo CreateInfo()
        {
            return new UserInfo
            {
                Id = _id,
                Level = Level,
                Hq = HqLevel,
                League = League,
                Name = Name,
                Country = Country,
                Clan = Clan,
                ClanRank = ClanRank,
                Rating = Rating,
            };
        }

        /// <summary>
        /// All block marking, including that done through InfoChanged, goes through
        /// City.SetModified.
        /// </summary>
        public void SetModified(UserBlock block)
        {
            City.SetModified(block);
        }

        public void ResetLeague()
        {
            League = 0;
            LeagueIndex = 0;
            InfoChanged();
        }

        /// <summary>
        /// Rating is clamped at zero and BestRating raised if exceeded. League is recomputed only
        /// when the change is not forced and the user is the attacker or already above league 0, so
        /// a defender in league 0 is never promoted. League climbs while Rating exceeds the current
        /// league's Max, then falls while Rating is below its Min. With maxima 400, 800 and 1200
        /// (the last index), a rating of 850 from league 0 climbs to 1 and then to 2, where it
        /// stops because 2 is the last index.
        /// </summary>
        public void DoChangeRating(int value, bool forced, bool attacker)
        {
            Rating = Math.Max(value, 0);
            Statistics[StatisticId.BestRating] = Math.Max(Rating, Statistics[StatisticId.BestRating]);

            if (!forced)
            {
                if (attacker || League != 0)
                {
                    var leagues = Config.Raid.Leagues;
                    var oldLeague = League;

                    while (League < leagues.Length - 1 && Rating > leagues[League].Max)
                    {
                        ++League;
                    }

                    while (League > 0 && Rating < leagues[League].Min)
                    {
                        --League;
                    }

                    // A league move draws a new random LeagueIndex with bound 65536 and flags the
                    // change as unseen.
                    if (League != oldLeague)
                    {
                        LeagueIndex = global::Common.Nexus.Random.Next(65536);
                        UnseenLeagueChange = true;
                    }
                }
            }

            InfoChanged();
        }

        /// <summary>
        /// Clamps to a valid league index; with five leagues, -3 becomes 0 and 99 becomes 4. The
        /// unseen flag and LeagueIndex stay as they are.
        /// </summary>
        public void ChangeLeague(int value)
        {
            League = Math.Min(Math.Max(value, 0), Config.Raid.Leagues.Length - 1);
            InfoChanged();
        }

        public void ChangeLeagueIndex(int value)
        {
            LeagueIndex = value;
            InfoChanged();
        }

        /// <summary>
        /// Applies client-supplied values without the Min/Max walk: the league is clamped as in
        /// ChangeLeague, leagueIndex is taken unclamped, and the unseen flag is set only if the
        /// league actually changed.
        /// </summary>
        public void ChangeRatingClient(int rating, int league, int leagueIndex)
        {
            var oldLeague = League;
            Rating = Math.Max(rating, 0);
            Statistics[StatisticId.BestRating] = Math.Max(Rating, Statistics[StatisticId.BestRating]);

            League = Math.Min(Math.Max(league, 0), Config.Raid.Leagues.Length - 1);
            LeagueIndex = leagueIndex;
            if (oldLeague != League)
            {
                UnseenLeagueChange = true;
            }

            InfoChanged();
        }

        /// <summary>
        /// RenameCounter is not incremented in an editor configuration. NameChanged fires before
        /// InfoUpdated.
        /// </summary>
        public void ChangeName(string name)
        {
            Name = name;

            if (!Config.Building.Editor)
            {
                ++RenameCounter;
            }

            if (NameChanged != null)
            {
                NameChanged();
            }

            InfoChanged();
        }

        public void ChangeCountry(int country)
        {
            Country = country;
            InfoChanged();
        }

        /// <summary>
        /// Only a switch to a different valid clan records the join time from Now and resets war
        /// attacks to the limit, and the reset happens only if warEnd is not earlier than the
        /// stored ClanWarEnd. Leaving, or staying in the same clan, only updates the id and rank.
        /// The comparison reads the Clan getter, which can first expire a temporary clan.
        /// </summary>
        public void ChangeClan(ObjectId value, ClanRank rank, DateTime warEnd)
        {
            const int attacksLimit = ClanWarAttacksLimit;

            if (Clan != value && value.Valid)
            {
                if (warEnd >= ClanWarEnd)
                {
                    SetClanWarAttack(attacksLimit, warEnd);
                }

                ClanJoinTime = Now;
            }

            Clan = value;
            ClanRank = rank;
            InfoChanged();
        }

        /// <summary>
        /// Works only when the user has no clan. It stores the creation time as a negative id,
        /// which the Clan getter treats as Invalid and drops after one minute, and passes MinValue
        /// as warEnd.
        /// </summary>
        public bool MakeTemporaryClan()
        {
            if (!Clan.Empty)
            {
                return false;
            }

            var now = DateTime.UtcNow;
            ChangeClan(new ObjectId(-now.ToBinary()), ClanRank.Newbie, DateTime.MinValue);
            return true;
        }

        public bool ClearOfflineEvents()
        {
            return OfflineEvents.Clear();
        }

        /// <summary>
        /// The level is compared before and after so that LevelChanged fires only on an actual
        /// level change, after InfoUpdated.
        /// </summary>
        public void ChangeExperience(long value)
        {
            var oldLevel = Level;
            Experience = value;
            InfoChanged();

            if (oldLevel != Level && LevelChanged != null)
            {
                LevelChanged();
            }
        }

        /// <summary>
        /// Sets game time without running any completion, unlike Complete.
        /// </summary>
        public void ResetNow(DateTime now)
        {
            _now = now;
        }

        /// <summary>
        /// Advances game time first, so the City and then Pve completions that follow see the new
        /// Now.
        /// </summary>
        public void Complete(DateTime when)
        {
            _now = when;
            City.Complete();
            Pve.Complete();
        }

        /// <summary>
        /// Completes everything as if ten thousand days had passed, then restores the previous Now.
        /// </summary>
        public void DebugCompleteAll()
        {
            var oldNow = _now;
            Complete(DateTime.UtcNow + TimeSpan.FromDays(10000));
            _now = oldNow; // а то смена дня не произойдёт
        }

        /// <summary>
        /// Clears the unseen flag only when the acknowledged league and index match the current
        /// ones, so an acknowledgement of an earlier league move returns false after a newer move.
        /// </summary>
        public bool SeenLeagueChange(int league, int leagueIndex)
        {
            if (League == league && LeagueIndex == leagueIndex)
            {
                UnseenLeagueChange = false;
                InfoChanged();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The config entry is replaced before City is notified, so City reads the new item.
        /// </summary>
        public void UpdateConfigItem(ConfigItem configItem)
        {
            _config[configItem.Id] = configItem;

            City.ConfigUpdated(configItem.Id);
        }

        public override string ToString()
        {
            var info = CreateInfo();
            return info.ToString();
        }

        /// <summary>
        /// Marks the Info block without raising InfoUpdated.
        /// </summary>
        public void ChangeLastLanguage(int value)
        {
            LastLanguage = value;
            SetModified(UserBlock.Info);
        }

        internal void AddExperience(long value)
        {
            ChangeExperience(Experience + value);
        }

        private void InfoChanged()
        {
            SetModified(UserBlock.Info);

            if (InfoUpdated != null)
            {
                InfoUpdated();
            }
        }

        /// <summary>
        /// Construction grants experience equal to the value of the building's cost at its new
        /// level.
        /// </summary>
        private void BuildingChanged(Building building, BuildingChangeReason reason)
        {
            if (reason == BuildingChangeReason.Constructed)
            {
                var cost = City.Buildings.Cost(building.Description, building.Level, true);
                AddExperience(cost.Value);
            }
        }

        /// <summary>
        /// Research grants experience equal to its research cost value; a lookup that is not Valid
        /// grants nothing.
        /// </summary>
        private void Researched(WeaponType type, int id, int level)
        {
            var research = City.Config.Research.Get(type, id, level);
            if (research.Valid)
            {
                AddExperience(research.ResearchCost.Value);
            }
        }

        /// <summary>
        /// Moves the shield expiry back by the skipped time. The guard keeps the subtraction from
        /// going below DateTime.MinValue: a shield at MinValue plus one hour with a two-hour skip
        /// becomes MinValue, meaning no shield.
        /// </summary>
        public void SkipTime(TimeSpan time)
        {
            City.SkipTime(time);
            Pve.SkipTime(time);

            if (Shield != DateTime.MinValue)
            {
                Shield = Shield >= DateTime.MinValue + time ? Shield - time : DateTime.MinValue;
                SetModified(UserBlock.Info);
            }
        }

        /// <summary>
        /// Marks the block only when a shield was actually present.
        /// </summary>
        public void ResetShield()
        {
            if (Shield != DateTime.MinValue)
            {
                Shield = DateTime.MinValue;
                SetModified(UserBlock.Info);
            }
        }

        /// <summary>
        /// LastPvpBattle uses the wall clock, but the shield test uses Now. Starting a PvP battle
        /// while shielded cuts three hours off the shield, which can leave it already expired.
        /// </summary>
        public void PvpStarted()
        {
            LastPvpBattle = DateTime.UtcNow;
            SetModified(UserBlock.Info);

            if (Shield > Now)
            {
                Shield -= TimeSpan.FromHours(3);
                SetModified(UserBlock.Info);
            }
        }

        /// <summary>
        /// Replaces the shield with wall-clock time plus duration, even if the current shield lasts
        /// longer; the IPveContextBase version extends it instead.
        /// </summary>
        public void GiveShield(TimeSpan duration)
        {
            SetShield(DateTime.UtcNow + duration);
        }

        public void SetClanWarAttack(int attacks, DateTime end)
        {
            ClanWarEnd = end;
            ClanWarAttacks = attacks;
            SetModified(UserBlock.Info);
        }

        /// <summary>
        /// A different end time starts a new war, so the count restarts from zero before the delta
        /// is added. With ClanWarEnd A and two attacks, (1, B) gives one attack ending at B, while
        /// (1, null) gives three.
        /// </summary>
        public void AddClanWarAttack(int delta, DateTime? end = null)
        {
            if (end != null && ClanWarEnd != end.Value)
            {
                ClanWarAttacks = 0;
                ClanWarEnd = end.Value;
            }

            ClanWarAttacks += delta;
            SetModified(UserBlock.Info);
        }

        /// <summary>
        /// A negative PassedRoboWave means no wave has been passed, so the search starts just below
        /// the HQ's hundred block. At HQ level 3 that is wave 299, and the next wave after 299 is
        /// looked up.
        /// </summary>
        public int? NextRoboWave()
        {
            var wave = PassedRoboWave;

            if (wave < 0)
            {
                wave = HqLevel * 100 - 1;
            }

            var nextWave = City.Config.Raid.NextRoboWave(wave);

            return nextWave == null ? null : (int?) nextWave.Id;
        }

        public ChangeCityReply GiveRobotsReward(int level, bool doIt)
        {
            // A wave reward is accepted only for a wave above the last one passed, so each wave
            // pays out once and rewards never go backwards. The reward is applied only when doIt
            // is set.
            if (level <= PassedRoboWave)
            {
                return ChangeCityReply.InvalidPosition;
            }

            if (doIt)
            {
                // PassedRoboWave becomes the requested level even if lower waves were skipped, so
                // those waves can no longer be claimed.
                City.Resources.Add(Config.Raid.RoboWave(level).Reward, ResourceChangeReason.CollectRobotReward);
                PassedRoboWave = level;
                SetModified(UserBlock.Info);

                // Quests are checked after the resources and PassedRoboWave are updated, so their
                // conditions see the new state.
                Pve.Quests.CheckConditions();
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Gems are charged at the full research price less the shop discount, and the learned
        /// level is raised one past the current upgrade level. The upgrade proceeds only when
        /// GetNextUpgradeLevel equals GetCurrentUpgradeLevel.
        /// </summary>
        public ChangeCityReply UpgradeWeaponOffer(WeaponType type, int weaponId, bool doIt)
        {
            var description = Config.GetWeaponDescription(type, weaponId);
            if (!CityUtils.CanUpgradeWeapon(City, type, weaponId, Config))
            {
                return ChangeCityReply.NotAvailable;
            }

            var level = CityUtils.GetNextUpgradeLevel(City, description);
            if (level != CityUtils.GetCurrentUpgradeLevel(City, description))
            {
                return ChangeCityReply.NotAvailable;
            }

            var price = CityUtils.FullResearchPrice(City, type, weaponId, Config);

            // Integer math truncates: a price of 333 with a 15 percent discount gives 333 * 85 /
            // 100 = 283.
            price *= 100 - Config.Shop.UpgradeDiscount;
            price /= 100;

            var gemsPrice = new Cost(ResourceId.Gems, price);
            if (!City.Resources.CanPay(gemsPrice))
            {
                return ChangeCityReply.NoResources;
            }

            if (doIt)
            {
                var statistics = Statistics;
                statistics[StatisticId.SpentGemsOffer] += gemsPrice.Value;
                SetModified(UserBlock.Statistics);

                City.Resources.Take(gemsPrice, ResourceChangeReason.UpgWeaponOffer);
                City.Research.ChangeLearnedLevel(type, weaponId, level + 1, true);
            }

            return ChangeCityReply.Success;
        }

        #region IPveContext

        /// <summary>
        /// Subscriptions are forwarded straight to City.Research, so PvE handlers see the same
        /// events as this class.
        /// </summary>
        event Action<WeaponType, int, int> IPveContext.Researched
        {
            add
            {
                City.Research.Researched += value;
            }
            remove
            {
                City.Research.Researched -= value;
            }
        }

        event Action IPveContext.WeaponsChanged
        {
            add
            {
                City.Weapons.Changed += value;
            }
            remove
            {
                City.Weapons.Changed -= value;
            }
        }

        /// <summary>
        /// Each add wraps the handler in a new lambda that passes on only Constructed changes. The
        /// original delegate can no longer be found, so remove throws, and adding the same handler
        /// twice calls it twice.
        /// </summary>
        event Action IPveContext.BuildingConstructed
        {
            add
            {
                City.Buildings.Changed += (b, r) =>
                {
                    if (r == BuildingChangeReason.Constructed)
                    {
                        value();
                    }
                };
            }
            remove
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wraps the handler so its statistic arguments are dropped; as with BuildingConstructed,
        /// the handler cannot be removed.
        /// </summary>
        event Action IPveContext.StatisticsChanged
        {
            add
            {
                Statistics.Changed += (s, v) => value();
            }
            remove
            {
                throw new NotSupportedException();
            }
        }

        void IPveContext.SetMapModified()
        {
            SetModified(UserBlock.PveMap);
        }

        void IPveContext.SetCampaignsModified()
        {
            SetModified(UserBlock.PveCampaigns);
        }

        void IPveContext.SetQuestsModified()
        {
            SetModified(UserBlock.Quests);
        }

        ShipLevel IPveContext.Ship
        {
            get
            {
                // Returns the level description of the constructed ShipBuilding found through
                // ConstructedBuilding, or null if there is none.
                var ship = BuildingsUtils.ConstructedBuilding<ShipBuilding>(City.Buildings, 1);
                return (ShipLevel) (ship == null ? null : ship.LevelDescription);
            }
        }

        int IPveContext.Seed
        {
            get
            {
                // The PvE seed is derived from the user's id.
                return _id.GetHashCode();
            }
        }

        /// <summary>
        /// Game time, written only by ResetNow, Complete and DebugCompleteAll; it stays
        /// DateTime.MinValue until one of them runs.
        /// </summary>
        private DateTime _now;

        private Config.Config _config;

        private long _experience;

        private ObjectId _clan;

        public Statistics Statistics { get; private set; }

        private UserChat _chat;

        public UserChat Chat
        {
            get
            {
                // Created on first access and cached.
                return _chat ?? (_chat = new UserChat(Modified, 13));
            }
        }

        /// <summary>
        /// Clamps each resource in place to the free storage capacity, treating a negative capacity
        /// as zero. The caller therefore sees the reduced amounts even when doIt is false. For
        /// example, 500 gold offered with 200 free becomes 200. It returns true and, with doIt,
        /// adds the resources if anything is left after clamping.
        /// </summary>
        bool IPveContext.AddResource(ref Resources resources, bool doIt)
        {
            foreach (var resourceId in Resources.All)
            {
                var available = BuildingsUtils.ResourceCapacityAvailable(City.Buildings, resourceId);
                if (available < 0)
                {
                    _log.Error("negative available resource");
                    available = 0;
                }

                resources[resourceId] = Math.Min(available, resources[resourceId]);
            }

            if (resources != Resources.Empty)
            {
                if (doIt)
                {
                    City.Resources.Add(resources, ResourceChangeReason.Pve);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// When paid, the units are bought with resources rather than taken from stock, so only the
        /// clan units are drawn from City.Weapons. The price is checked before taking anything, and
        /// it is charged only if the units were taken and doIt is set.
        /// </summary>
        bool IPveContext.TakeUnits(Weapon[] units, Weapon[] clanUnits, bool paid, bool doIt)
        {
            var cost = new Cost();

            if (paid)
            {
                var unitsCost = City.UnitsCost(units);
                if (unitsCost == null)
                {
                    return false;
                }

                cost = unitsCost.Value;
                if (!City.Resources.CanPay(cost))
                {
                    return false;
                }
            }

            var takenOk = City.Weapons.TakeUnits(
                paid ? Weapon.EmptyWeapons : units,
                clanUnits,
                doIt);

            if (takenOk)
            {
                if (doIt)
                {
                    if (paid)
                    {
                        City.Resources.Take(cost, ResourceChangeReason.LoadUnits);
                    }
                }
            }

            return takenOk;
        }

        void IPveContext.Revealed()
        {
            var statistics = Statistics;
            ++statistics[StatisticId.PveRevealed];
        }

        bool IPveContext.HasRevealed()
        {
            return Statistics[StatisticId.PveRevealed] > 0;
        }

        void IPveContext.ResetTutorialGraves()
        {
            City.Obstacles.TutorialGravesAdded = false;
            SetModified(UserBlock.Obstacles);
        }

        AttackResult IPveContext.CheckAttack(bool shipArmy)
        {
            return CityActions.PrepareAttack(this, true, shipArmy, false);
        }

        int IPveContext.LearnedLevel(WeaponType type, int descriptionId)
        {
            return City.Research.LearnedLevel(type, descriptionId);
        }

        bool IPveContext.CanPay(Cost cost)
        {
            return City.Resources.CanPay(cost);
        }

        void IPveContext.Pay(Cost cost)
        {
            City.Resources.Take(cost, ResourceChangeReason.ImmediateSail);
        }

        #endregion IPveContext

        #region IPveContextBase

        bool IPveContextBase.HasName
        {
            get
            {
                return !string.IsNullOrEmpty(Name);
            }
        }

        int IPveContextBase.PvpAttacks
        {
            get
            {
                // Counts every PvP attack, whether lost or won.
                return (int) (Statistics[StatisticId.AttackLooses] + Statistics[StatisticId.AttackVictories]);
            }
        }

        int IPveContextBase.FlyersRemoved(bool withIncomplete)
        {
            // With withIncomplete, flyers whose removal is still in progress by workers are added
            // to the finished count.
            return (int)Statistics[StatisticId.RemovedFlyer] + (withIncomplete ? City.Workers.RemovingFlyer() : 0);
        }

        int IPveContextBase.CountArmy(bool withQueues)
        {
            // The army is counted by produced unit weight, with queued units added when requested.
            var result = City.Weapons.ProducedWeight(WeaponType.Unit);
            if (withQueues)
            {
                result += City.Weapons.QueuesSum(WeaponType.Unit);
            }

            return result;
        }

        int IPveContextBase.RobotsWave()
        {
            var wave = NextRoboWave();
            return wave == null ? 100000 : wave.Value;
        }

        int IPveContextBase.CountBuilding(int[] descriptions, int level, bool allowIncomplete)
        {
            return BuildingsUtils.CountBuildings(City.Buildings, descriptions, level, allowIncomplete);
        }

        /// <summary>
        /// Level 0 gives regular units; any other level gives clan units of that level.
        /// </summary>
        void IPveContextBase.GiveUnits(int description, int level, int count)
        {
            if (level == 0)
            {
                City.Weapons.Change(WeaponType.Unit, description, count, null, false);
            }
            else
            {
                City.Weapons.ChangeClanUnit(WeaponType.Unit, description, level, count);
            }
        }

        /// <summary>
        /// Takes the later of Now plus duration and the current expiry plus duration. At Now 12:00
        /// with a shield until 14:00 and two hours given, the result is 16:00; a shield that
        /// expired at 10:00 gives 12:00 versus 14:00, so 14:00.
        /// </summary>
        void IPveContextBase.GiveShield(TimeSpan duration)
        {
            var fromNow = Now + duration;
            var extended = Shield + duration;

            SetShield(fromNow > extended ? fromNow : extended);
        }

        void IPveContextBase.GenerateFlyers(KeyValuePair<int, int>[] flyers)
        {
            City.Obstacles.GenerateFlyers(flyers);
        }

        #endregion IPveContextBase

        private void SetShield(DateTime value)
        {
            Shield = value;
            SetModified(UserBlock.Info);
        }

        public DateTime Now
        {
            get
            {
                return _now;
            }
        }

        /// <summary>
        /// The ten-second cooldown uses the passed time and LastAdWatch, which it shares with
        /// WatchAdGiveGems, so either ad blocks the other.
        /// </summary>
        public ChangeCityReply WatchAdSkipTime(DateTime now)
        {
            if (now - LastAdWatch < TimeSpan.FromSeconds(10))
            {
                return ChangeCityReply.Cooldown;
            }

            City.Buildings.SkipTimeProducers(
                TimeSpan.FromSeconds(Config.Misc.AdSkipSeconds));
            LastAdWatch = now;
            SetModified(UserBlock.Info);

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// The daily availability check uses Now, while the cooldown uses the passed time. The
        /// counter is spent before the gems are granted through IUserContext.Give.
        /// </summary>
        public ChangeCityReply WatchAdGiveGems(DateTime now)
        {
            if (!CanWatchGemsAd)
            {
                return ChangeCityReply.NotAvailable;
            }

            if (now - LastAdWatch < TimeSpan.FromSeconds(10))
            {
                return ChangeCityReply.Cooldown;
            }

            AdsWatchCounter.Sub(Now, AdsPerDay);
            InfoChanged();
            ((IUserContext) this).Give(new Cost(ResourceId.Gems, Config.Misc.AdGems), ResourceChangeReason.AdWatch);

            LastAdWatch = now;

            return ChangeCityReply.Success;
        }

        public void UpdateEnterTime()
        {
            EnterTimeInfo.Entered();
            SetModified(UserBlock.Info);
        }

        public void ChangeBotRating(int change)
        {
            BotRatingChange += change;
            SetModified(UserBlock.Info);
        }

        public void ChangeReservePriorities(long priorities)
        {
            ClanReservePriorities = priorities;
            SetModified(UserBlock.Info);
        }

        /// <summary>
        /// Decays the old value by a tenth using integer division, then adds the change. For
        /// example, 100 becomes 90 plus the change, 5 becomes 4, and -15 becomes -13 because the
        /// division truncates toward zero.
        /// </summary>
        public void ChangeAntiBotDefenceRating(int change)
        {
            AntiBotDefenceRating = AntiBotDefenceRating * 9 / 10 + change;
            SetModified(UserBlock.Info);
        }

        int IUserContext.CountBuildings(BuildingDescription description)
        {
            return City.Buildings.CountType(description);
        }

        void IUserContext.Give(Cost cost, ResourceChangeReason reason)
        {
            City.Resources.Give(cost, reason);
        }
    }

    /// <summary>
    /// Keeps, for each of the 24 UTC hours, a two-bit count from 0 to 3 of how often the user has
    /// entered during that hour, packed into the low 48 bits of EnterTimes.
    /// </summary>
    public class UserEnterTimeInfo
    {
        public long EnterTimes { get; internal set; }

        internal DateTime LastUpdate;

        internal DateTime LastEnter;

        /// <summary>
        /// When more than two days have passed since the last decay, every non-zero hour count
        /// drops by one. A longer absence still decays only one step per call.
        /// </summary>
        private void Update(DateTime now)
        {
            if (now - LastUpdate > TimeSpan.FromDays(2))
            {
                LastUpdate = now;

                for (var i = 0; i < 24; ++i)
                {
                    var value = Get(i);
                    if (value > 0)
                    {
                        Set(i, value - 1);
                    }
                }
            }
        }

        /// <summary>
        /// A second entry within the same clock hour and less than an hour after the previous one
        /// is not counted again. Each hour's count is capped at 3. Entries at 10:15 and 10:40 count
        /// once, while 10:15 today and 10:20 tomorrow count twice.
        /// </summary>
        public void Entered()
        {
            var last = LastEnter;
            var now = DateTime.UtcNow;
            LastEnter = now;
            var nowHour = now.Hour;
            if (nowHour == last.Hour && now - last < TimeSpan.FromHours(1))
            {
                return;
            }

            Update(now);

            var value = Get(nowHour);
            if (value < 3)
            {
                Set(nowHour, value + 1);
            }
        }

        /// <summary>
        /// Scans up to eight hours ahead from the hour of now for an hour with a non-zero count and
        /// returns now plus that many hours, or now plus eight hours if none is found. With now at
        /// 13:30 and only hour 15 set, the result is 15:30. Decay uses the wall clock, but the scan
        /// uses the argument.
        /// </summary>
        public DateTime TillNextEnter(DateTime now)
        {
            Update(DateTime.UtcNow);

            var nowHour = now.Hour;

            var time = now;

            for (var i = 0; i < 8; ++i)
            {
                if (Get((nowHour + i) % 24) > 0)
                {
                    return time;
                }

                time += TimeSpan.FromHours(1.0);
            }

            return time;
        }

        /// <summary>
        /// Each hour occupies bits hour*2 and hour*2+1; hour 5 is read by shifting right by 10 and
        /// masking with 3.
        /// </summary>
        private long Get(int hour)
        {
            return (EnterTimes >> (hour * 2)) & 3;
        }

        /// <summary>
        /// Clears the hour's two bits before OR-ing in the new value. Callers keep the value within
        /// 0 to 3, so it cannot spill into the next hour.
        /// </summary>
        private void Set(int hour, long value)
        {
            EnterTimes &= ~(3L << (hour * 2));
            EnterTimes |= value << (hour * 2);
        }
    }
}
