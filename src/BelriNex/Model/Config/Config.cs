/*
 * Aggregates one config item per ConfigItemId in a struct with a field for each item kind. Create
 * builds each item through the static factory and stores it through the indexer setter, so the
 * factory, both indexer switches and GetEnumerator have to list the same kinds. Hashes and Signs
 * are laid out by the numeric enum value, while DataHash folds all item hashes into a single
 * value. The weapon helpers combine the Unit, Spell, Building and Research items to answer
 * description, weight and upgrade cost queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct Config : IEnumerable<ConfigItem>
    {
        /// <summary>
        /// Every ConfigItemId value; Count, Create, Hashes and Signs all iterate this array.
        /// </summary>
        public static ConfigItemId[] All = EnumUtils.Values<ConfigItemId>().ToArray();

        public BuildingConfig Building;
        public UnitConfig Unit;
        public HeroConfig Hero;
        public ShopConfig Shop;
        public MiscConfig Misc;
        public RaidConfig Raid;
        public ResearchConfig Research;
        public SpellConfig Spell;
        public ObstacleConfig Obstacle;
        public PveConfig Pve;
        public AchievementConfig Achievement;
        public QuestConfig Quest;
        public CampaignConfig Campaign;

        /// <summary>
        /// The : this() call zeroes every field first, as a struct constructor must before it can
        /// call an instance method such as Create.
        /// </summary>
        public Config(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : this()
        {
            Create(logFactory, ioProvider);
        }

        /// <summary>
        /// A default struct has every field null, so this stays false until Create has run.
        /// </summary>
        public bool Inited
        {
            get { return Building != null; }
        }

        public int Count
        {
            get { return All.Length; }
        }

        /// <summary>
        /// XOR of every item's hash, so the result does not depend on order; hashes 0x5 and 0x3
        /// combine to 0x6, and two equal hashes cancel to zero. Each item is dereferenced, so the
        /// config must be initialised.
        /// </summary>
        public uint DataHash
        {
            get
            {
                var hash = 0u;
                foreach (var configItem in this)
                {
                    hash ^= configItem.DataHash;
                }
                return hash;
            }
        }

        /// <summary>
        /// Slot i holds the hash of the item whose id casts to i, which needs enum values running
        /// densely from 0 to Count - 1; a gap would index past the array.
        /// </summary>
        public uint[] Hashes
        {
            get
            {
                var hashes = new uint[Count];
                foreach (var configItem in All)
                {
                    hashes[(int) configItem] = this[configItem].DataHash;
                }
                return hashes;
            }
        }

        /// <summary>
        /// Same layout as Hashes, filled with each item's fixed Sign instead of its data hash.
        /// </summary>
        public uint[] Signs
        {
            get
            {
                var hashes = new uint[Count];
                foreach (var configItem in All)
                {
                    hashes[(int)configItem] = this[configItem].Sign;
                }
                return hashes;
            }
        }

        /// <summary>
        /// Replaces every item with a fresh one; called on a copy of the struct, only the copy's
        /// fields change.
        /// </summary>
        public void Create(LogMaker.Factory logFactory, IIoProvider ioProvider)
        {
            foreach (var id in All)
            {
                this[id] = Create(id, logFactory, ioProvider);
            }
        }

        /// <summary>
        /// The getter returns null for an id with no case; the setter casts value to the field's
        /// type, throwing InvalidCastException on a mismatch, and ignores ids it does not know.
        /// </summary>
        public ConfigItem this[ConfigItemId id]
        {
            get
            {
                switch (id)
                {
                    case ConfigItemId.Building:
                        return Building;
                    case ConfigItemId.Unit:
                        return Unit;
                    case ConfigItemId.Shop:
                        return Shop;
                    case ConfigItemId.Misc:
                        return Misc;
                    case ConfigItemId.Raid:
                        return Raid;
                    case ConfigItemId.Research:
                        return Research;
                    case ConfigItemId.Spell:
                        return Spell;
                    case ConfigItemId.Obstacle:
                        return Obstacle;
                    case ConfigItemId.Pve:
                        return Pve;
                    case ConfigItemId.Achievement:
                        return Achievement;
                    case ConfigItemId.Quest:
                        return Quest;
                    case ConfigItemId.Campaign:
                        return Campaign;
                    case ConfigItemId.Hero:
                        return Hero;	
                }
                return null;
            }
            set
            {
                switch (id)
                {
                    case ConfigItemId.Building:
                        Building = (BuildingConfig) value;
                        break;
                    case ConfigItemId.Unit:
                        Unit = (UnitConfig) value;
                        break;
                    case ConfigItemId.Shop:
                        Shop = (ShopConfig) value;
                        break;
                    case ConfigItemId.Misc:
                        Misc = (MiscConfig) value;
                        break;
                    case ConfigItemId.Raid:
                        Raid = (RaidConfig) value;
                        break;
                    case ConfigItemId.Research:
                        Research = (ResearchConfig) value;
                        break;
                    case ConfigItemId.Spell:
                        Spell = (SpellConfig) value;
                        break;
                    case ConfigItemId.Obstacle:
                        Obstacle = (ObstacleConfig) value;
                        break;
                    case ConfigItemId.Pve:
                        Pve = (PveConfig) value;
                        break;
                    case ConfigItemId.Achievement:
                        Achievement = (AchievementConfig) value;
                        break;
                    case ConfigItemId.Quest:
                        Quest = (QuestConfig) value;
                        break;
                    case ConfigItemId.Campaign:
                        Campaign = (CampaignConfig) value;
                        break;
                    case ConfigItemId.Hero:
                        Hero = (HeroConfig) value;
                        break;
                }
            }
        }

        /// <summary>
        /// Factory for a single item by id; an id with no case raises InvalidEnumArgumentException
        /// instead of returning null.
        /// </summary>
        public static ConfigItem Create(ConfigItemId id, LogMaker.Factory logFactory, IIoProvider ioProvider)
        {
            switch (id)
            {
                case ConfigItemId.Building:
                    return new BuildingConfig(logFactory, ioProvider);
                case ConfigItemId.Unit:
                    return new UnitConfig(logFactory, ioProvider);
                case ConfigItemId.Shop:
                    return new ShopConfig(logFactory, ioProvider);
                case ConfigItemId.Misc:
                    return new MiscConfig(logFactory, ioProvider);
                case ConfigItemId.Raid:
                    return new RaidConfig(logFactory, ioProvider);
                case ConfigItemId.Research:
                    return new ResearchConfig(logFactory, ioProvider);
                case ConfigItemId.Spell:
                    return new SpellConfig(logFactory, ioProvider);
                case ConfigItemId.Obstacle:
                    return new ObstacleConfig(logFactory, ioProvider);
                case ConfigItemId.Pve:
                    return new PveConfig(logFactory, ioProvider);
                case ConfigItemId.Achievement:
                    return new AchievementConfig(logFactory, ioProvider);
                case ConfigItemId.Quest:
                    return new QuestConfig(logFactory, ioProvider);
                case ConfigItemId.Campaign:	
                    return new CampaignConfig(logFactory, ioProvider);
                case ConfigItemId.Hero:	
                    return new HeroConfig(logFactory, ioProvider);
            }
            throw new InvalidEnumArgumentException(string.Format("Unknown config id: {0}", id));
        }

        /// <summary>
        /// Yields the thirteen fields in a fixed order, null ones included when Create has not run.
        /// </summary>
        public IEnumerator<ConfigItem> GetEnumerator()
        {
            yield return Building;
            yield return Unit;
            yield return Shop;
            yield return Misc;
            yield return Raid;
            yield return Research;
            yield return Spell;
            yield return Obstacle;
            yield return Pve;
            yield return Achievement;
            yield return Quest;
            yield return Campaign;
            yield return Hero;
        }

        /// <summary>
        /// Non-generic enumeration forwards to the generic iterator, so both yield the same items.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Only Unit and Spell resolve to a description; any other type throws
        /// NotSupportedException.
        /// </summary>
        public IWeaponDescription GetWeaponDescription(WeaponType type, int id)
        {
            if (type == WeaponType.Unit)
                return Unit[id];
            if (type == WeaponType.Spell)
                return Spell[id];
            throw new NotSupportedException("unknown weapontype " + type.ToString());
        }

        /// <summary>
        /// Units weigh what their description says; every other weapon type counts as 1.
        /// </summary>
        public int WeaponWeight(WeaponType type, int id)
        {
            if (type == WeaponType.Unit)
                return Unit[id].Weight;
            return 1;
        }

        /// <summary>
        /// Sums weight times count: 3 units of weight 2 plus 5 spells give 3*2 + 5*1 = 11.
        /// </summary>
        public int WeaponWeight(IEnumerable<Weapon> input)
        {
            int result = 0;
            foreach (Weapon w in input)
            {
                result += WeaponWeight(w.Type, w.DescriptionId) * w.Count;
            }
            return result;
        }

        /// <summary>
        /// Level 1 of a unit costs what its producer building costs at the level that unlocks the
        /// unit; higher levels take the research cost for that unit level.
        /// </summary>
        public int UnitLevelCost(int id, int level)
        {
            var unit = Unit[id];
            if (level == 1)
            {
                return Building[unit.Producer].Level(unit.ProducerLevel).Cost.Value;
            }
            var researchInfo = Research.Get(WeaponType.Unit, id, level);
            return researchInfo.ResearchCost.Value;
        }
    }
}
