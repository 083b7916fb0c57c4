/*
 * Holds the building part of the game configuration and provides cost, bounds, role and
 * serialization logic on top of it. BuildingConfig keeps the descriptions loaded by its base
 * class, tags each one with a SpecialBuilding role in InitNames, and fills per-level collider
 * rectangles from a parsed dictionary in InitColliders. It also prices instant completion by
 * interpolating a time-to-gems table and tests rectangles against the city bounds.
 * BuildingDescriptionIo writes and reads a description as a type id, the shared description data,
 * then each level's common fields followed by its subtype fields through a visitor. Writer and
 * reader must keep the same field order for every level kind, or the byte stream falls out of
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    /// <summary>
    /// Building catalogue plus city-wide settings. The role slots and each description's
    /// SpecialType are only filled once InitNames has run over the loaded descriptions.
    /// </summary>
    public class BuildingConfig : ConfigItemBase<BuildingDescription>
    {
        private const uint Sign = 1573584915u;

        public const int InvalidType = -1;

        public const string HqName = "hq";
        public const string TurretCannonName = "t_-_cannon";
        public const string TurretMortarName = "t_-_mortir";

        public const string TurretSungunName = "t_-_sungun";
        public const string TurretSniperName = "t_-_sniper";
        public const string TurretAirName = "t_-_air";
        public const string TurretAirSweeperName = "t_-_airsweeper";
        public const string TurretBomberName = "t_-_bomber";
        public const string TurretXBowName = "t_-_bow";
        public const string TurretTeslaName = "t_-_tesla";
        public const string ClanBunkerName = "clan_bunker";
        public const string TrapAirDirect = "trap_air_direct";
        public const string TrapMomentoMore = "trap_momento_more";

        public const string HeroPlaceName = "hero_place";

        public FSize CitySize;
        public Resources InitialResources;
        public ImmediateCost[] ImmediateCosts;
        public ImmediateCost[] ImmediateCostsSail;
        public int[] BuilderCosts;
        public FVector ClanBunkerPosition;
        public bool Editor;

        /// <summary>
        /// Per-ImmediateType factor applied on top of the caller's multiplier, indexed by the enum
        /// value cast to int. The constructor sets every entry to 1, so a type nobody changes keeps
        /// its prices as they are.
        /// </summary>
        public int[] ImmediateMultipliers = new int[EnumUtils.MapSize<ImmediateType>()];

        /// <summary>
        /// One slot per SpecialBuilding role, indexed by the enum value cast to int. A slot stays
        /// null when no description takes that role.
        /// </summary>
        private readonly BuildingDescription[] _specialBuildings = new BuildingDescription[EnumUtils.MapSize<SpecialBuilding>()];

        private readonly ILogger _log;


        public BuildingConfig(LogMaker.Factory logFactory, IIoProvider ioProvider):
            base(logFactory, ConfigItemId.Building, Sign, new ConfigSerialization<BuildingConfig>(ioProvider))
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(BuildingConfig));
            ArrayUtils.Fill(ImmediateMultipliers, 1);
        }


        /// <summary>
        /// Returns the description holding a role, or null when InitNames found none. Only
        /// SetSpecialBuilding writes through this indexer.
        /// </summary>
        public BuildingDescription this[SpecialBuilding index]
        {
            get { return _specialBuildings[(int) index]; }
            private set { _specialBuildings[(int) index] = value; }
        }


        /// <summary>
        /// Orders entries by Time alone, so a probe that sets only Time can be passed to
        /// Array.BinarySearch.
        /// </summary>
        private static readonly IComparer<ImmediateCost> ImmediateCostComparer = new ImmediateCostComparer();

        /// <summary>
        /// Price in gems for finishing the remaining time instantly. The costs table must be sorted
        /// by ascending Time, because BinarySearch assumes that order. A time exactly in the table
        /// gives Price*m. A time between two entries is interpolated linearly and rounded up. A
        /// time past the last entry throws.
        /// </summary>
        private Cost ImmediateCost(ImmediateCost[] costs, TimeSpan time, ImmediateType type, int m)
        {
            // The caller's multiplier and the per-type factor combine. For example, m=2 with a
            // factor of 3 multiplies every price by 6.
            m *= ImmediateMultipliers[(int) type];
            // Nothing left to wait for yields a cost of -1 gems instead of a table lookup.
            if (time <= TimeSpan.Zero)
                return new Cost(ResourceId.Gems, -1);

            var index = Array.BinarySearch(costs, new ImmediateCost {Time = time}, ImmediateCostComparer);

            int gems;
            if (index >= 0)
            {
                gems = costs[index].Price*m;
            }
            else
            {
                // A negative BinarySearch result is the bitwise complement of the index of the
                // first entry with a larger Time. After flipping it, `index` points at the upper
                // neighbour.
                index = ~index;
                if (index >= costs.Length)
                    throw new Exception(string.Format("Immediate cost not specified for {0}", time));

                // A time below the first entry is interpolated from a virtual zero-time,
                // zero-price point.
                var prev = index > 0 ? costs[index - 1] : new ImmediateCost {Time = TimeSpan.FromTicks(0), Price = 0};
                var next = costs[index];

                var timeDiff = next.Time.Ticks - prev.Time.Ticks;
                var gemsDiff = (next.Price - prev.Price)*(time.Ticks - prev.Time.Ticks);
                // The expression (a + d - 1) / d rounds the share up. For example, with prev {60s,
                // 10}, next {120s, 40}, a time of 90s and m=1, the result is 10 + (30*30s + 60s -
                // 1)/60s = 10 + 15 = 25. A time of 61s gives 10 + 1 = 11, because the half gem
                // rounds up.
                gems = prev.Price*m + (int) (((gemsDiff*m) + timeDiff - 1)/timeDiff);
            }

            return new Cost(ResourceId.Gems, gems);
        }

        public Cost ImmediateCostSail(TimeSpan time, ImmediateType type, int m = 1)
        {
            return ImmediateCost(ImmediateCostsSail, time, type, m);
        }

        public Cost ImmediateCost(TimeSpan time, ImmediateType type, int m = 1)
        {
            return ImmediateCost(ImmediateCosts, time, type, m);
        }

        /// <summary>
        /// True when any edge of the rectangle leaves the box inset by `border` from each side of
        /// CitySize. Touching the inset edge exactly still counts as inside.
        /// </summary>
        public bool OutOfMap(FRect rect, int border = 0)
        {
            var size = CitySize;
            return rect.X1 < border || rect.X2 > size.Width - border || rect.Y1 < border ||
                   rect.Y2 > size.Height - border;
        }

        /// <summary>
        /// Signed overshoot of the rectangle past the inset city box on each axis. The value is
        /// negative when it sticks out left or top, positive when it sticks out right or bottom,
        /// and zero when that axis fits. For example, with width 40, border 2 and X2 = 41, dx = 41
        /// - 38 = 3.
        /// </summary>
        public FVector OutOfMapValue(FRect rect, int border = 0)
        {
            var size = CitySize;
            // The low edge is checked first, so a rectangle that overflows both sides of an axis
            // reports only its low-side overshoot.
            FInt dx;
            if (rect.X1 < border)
                dx = rect.X1 - border;
            else if (rect.X2 > size.Width - border)
                dx = rect.X2 - (size.Width - border);
            else
                dx = (FInt) 0;


            FInt dy;
            if (rect.Y1 < border)
                dy = rect.Y1 - border;
            else if (rect.Y2 > size.Height - border)
                dy = rect.Y2 - (size.Height - border);
            else
                dy = (FInt) 0;

            return new FVector(dx, dy);
        }


        /// <summary>
        /// Assigns SpecialBuilding roles after the base class has indexed names. Fixed names are
        /// looked up first. Then every description is classified by the class of its level 1. Since
        /// SetSpecialBuilding overwrites, a later description with the same role replaces an
        /// earlier one in the slot.
        /// </summary>
        protected override void InitNames()
        {
            base.InitNames();

            // Clears every slot first, so a rerun cannot leave a role pointing at a description
            // that no longer matches.
            ArrayUtils.Fill(_specialBuildings, null);

            SetSpecialBuilding(SpecialBuilding.Hq,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, HqName, true));
            SetSpecialBuilding(SpecialBuilding.TurretMortar,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretMortarName, true));
            SetSpecialBuilding(SpecialBuilding.ClanBunker,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, ClanBunkerName, true));
            SetSpecialBuilding(SpecialBuilding.TurretAirSweeper,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretAirSweeperName, false));
            SetSpecialBuilding(SpecialBuilding.TurretBomber,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretBomberName, false));
            SetSpecialBuilding(SpecialBuilding.TurretXBow,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretXBowName, false));
            SetSpecialBuilding(SpecialBuilding.TurretTesla,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretTeslaName, false));
            SetSpecialBuilding(SpecialBuilding.TurretAir,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretAirName, false));
            SetSpecialBuilding(SpecialBuilding.TurretCannon,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretCannonName, false));
            SetSpecialBuilding(SpecialBuilding.TurretSniper,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretSniperName, false));
            SetSpecialBuilding(SpecialBuilding.TurretSungun,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, TurretSungunName, false));
            SetSpecialBuilding(SpecialBuilding.HeroPlace,
                DescriptionsUtils.DescriptionByName<BuildingDescription>(this, HeroPlaceName, false));

            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 37 ? this[37] : null);
            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 38 ? this[38] : null);
            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 39 ? this[39] : null);
            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 40 ? this[40] : null);
            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 41 ? this[41] : null);
            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 42 ? this[42] : null);
            SetSpecialBuilding(SpecialBuilding.Decoration, MaxType > 43 ? this[43] : null);

            // Level 1 decides the role, so all levels of a description are expected to share one
            // level class.
            foreach (var desc in Descriptions)
            {
                var level = desc.Level(1);

                if (level is BuilderLevel)
                    SetSpecialBuilding(SpecialBuilding.Builder, desc);
                else if (level is CampLevel)
                    SetSpecialBuilding(SpecialBuilding.Camp, desc);
                else if (level is ProducerLevel)
                {
                    var producerLevel = (ProducerLevel) level;
                    // A producer of spells takes the SpellFactory role, and any other producer takes
                    // the Barrack role.
                    SetSpecialBuilding(producerLevel.ProduceType == WeaponType.Spell
                        ? SpecialBuilding.SpellFactory
                        : SpecialBuilding.Factory, desc);
                }
                else if (level is MineLevel)
                {
                    var mineLevel = (MineLevel) level;
                    switch (mineLevel.ProductionResource)
                    {
                        case ResourceId.Gold:
                            SetSpecialBuilding(SpecialBuilding.GoldMine, desc);
                            break;
                        case ResourceId.Steam:
                            SetSpecialBuilding(SpecialBuilding.SteamMine, desc);
                            break;
                    }
                }
                else if (level is StorageLevel)
                {
                    var storageLevel = (StorageLevel) level;
                    // Only a storage holding exactly one resource, gold or steam, gets a storage
                    // role. Multi-resource storages and mines of other resources keep whatever
                    // role they already had.
                    if (storageLevel.Capacities.Length == 1)
                        switch (storageLevel.Capacities[0].Resource)
                        {
                            case ResourceId.Gold:
                                SetSpecialBuilding(SpecialBuilding.GoldStorage, desc);
                                break;
                            case ResourceId.Steam:
                                SetSpecialBuilding(SpecialBuilding.SteamStorage, desc);
                                break;
                        }
                }
                else if (level is WallLevel)
                    SetSpecialBuilding(SpecialBuilding.Wall, desc);
                else if (level is ShipLevel)
                    SetSpecialBuilding(SpecialBuilding.Ship, desc);
                else if (level is TrapLevel)
                    SetSpecialBuilding(SpecialBuilding.Trap, desc);
                else if (level is LaboratoryLevel)
                    SetSpecialBuilding(SpecialBuilding.Laboratory, desc);
            }
        }

        /// <summary>
        /// Mode 0 reads the normal colliders under the description's name. Mode 1 reads the
        /// under-construction set under the name plus "_uc". Each entry is a list per level of
        /// rectangles written as [centerX, centerY, width, height], each scaled through
        /// Utils.GetIntMul by 256. A data shape other than these lists makes the casts throw.
        /// </summary>
        private void InitCollidersForDesc(BuildingDescription d, Dictionary<string, object> collidersData)
        {
            for (var m = 0; m < 2; m++)
            {
                var suffix = string.Empty;
                if (m == 1)
                    suffix = "_uc";

                object list;
                if (collidersData.TryGetValue(d.Name + suffix, out list))
                {
                    // An empty list leaves that mode's colliders as they were. It neither warns
                    // nor writes empty arrays.
                    if (((ICollection) list).Count <= 0)
                        continue;
                    for (var lev = 1; lev <= d.MaxLevel; lev++)
                    {
                        var levColls = (List<object>) list;
                        // Data with fewer level entries than MaxLevel stops here, and the higher
                        // levels keep their existing colliders.
                        if (levColls.Count < lev)
                            break;
                        var colls = (IList) levColls[lev - 1];
                        var coll = new FRect[colls.Count];
                        for (var i = 0; i < colls.Count; i++)
                        {
                            var data = (List<object>) colls[i];
                            coll[i] =
                                FRect.FromCenterAndSize(
                                    new FVector(Utils.GetIntMul(data[0], 256), Utils.GetIntMul(data[1], 256), true),
                                    new FSize(Utils.GetIntMul(data[2], 256), Utils.GetIntMul(data[3], 256), true));
                        }
                        d.Level(lev).SetColliders(m, coll);
                    }
                }
                else
                {
                    // Only a missing normal set is logged; a missing "_uc" set is expected. Either
                    // way every level gets an empty array, so GetColliders never sees null for
                    // that mode.
                    if (m == 0)
                        _log.Warn(string.Format("Collider not defined for: {0}", d.Name));

                    for (var lev = 1; lev <= d.MaxLevel; lev++)
                        d.Level(lev).SetColliders(m, new FRect[0]);
                }
            }
        }

        /// <summary>
        /// Applies collider data to every loaded description. A name with no entry gets empty
        /// colliders rather than an error.
        /// </summary>
        public void InitColliders(Dictionary<string, object> collidersData)
        {
            foreach (var d in Descriptions)
            {
                InitCollidersForDesc(d, collidersData);
            }
        }


        /// <summary>
        /// A null description is ignored, so an optional name that is absent leaves its slot null.
        /// Setting SpecialType on the description is what lets IsTurret, IsWall and IsTrap answer.
        /// </summary>
        private void SetSpecialBuilding(SpecialBuilding type, BuildingDescription description)
        {
            if (description == null)
                return;
            description.SpecialType = type;
            this[type] = description;
        }
    }


    internal class ImmediateCostComparer : IComparer<ImmediateCost>
    {
        public int Compare(ImmediateCost x, ImmediateCost y)
        {
            return x.Time.CompareTo(y.Time);
        }
    }

    /// <summary>
    /// One building kind, with per-level data, footprint and per-HQ-level build limits. Type picks
    /// which BuildingLevel subclass CreateLevel produces.
    /// </summary>
    public class BuildingDescription : DescriptionWithLevels<BuildingLevel>, ICityObjectDescription
    {
        /// <summary>
        /// Number of this building allowed at each HQ level, indexed by HQ level. Entry 0 is
        /// skipped by MinHqLevel.
        /// </summary>
        public int[] AvailableCounts;

        public BuildingDescription(BuildingType type)
        {
            Type = type;
        }

        public BuildingType Type { get; private set; }
        /// <summary>
        /// Set only by BuildingConfig.SetSpecialBuilding during InitNames. Until then it holds the
        /// enum default.
        /// </summary>
        public SpecialBuilding SpecialType { get; internal set; }

        public FInt Width { get; set; }

        public FInt Height { get; set; }

        public int DescriptionId
        {
            get { return Id; }
        }

        public bool IsTrapAirDirect
        {
            get { return Id == 23; }
        }

        public bool IsTrapMomentoMore
        {
            get { return Id == 21; }
        }

        public bool IsTrap
        {
            get { return SpecialType == SpecialBuilding.Trap; }
        }

        public bool IsWall
        {
            get { return SpecialType == SpecialBuilding.Wall; }
        }

        /// <summary>
        /// True only for the nine turret roles listed. This depends on InitNames having tagged the
        /// description.
        /// </summary>
        public bool IsTurret
        {
            get
            {
                return SpecialType == SpecialBuilding.TurretAir || SpecialType == SpecialBuilding.TurretAirSweeper ||
                       SpecialType == SpecialBuilding.TurretTesla || SpecialType == SpecialBuilding.TurretBomber ||
                       SpecialType == SpecialBuilding.TurretCannon || SpecialType == SpecialBuilding.TurretMortar ||
                       SpecialType == SpecialBuilding.TurretSniper || SpecialType == SpecialBuilding.TurretSungun ||
                       SpecialType == SpecialBuilding.TurretXBow;
            }
        }

        public override BuildingLevel CreateLevel()
        {
            return Type.CreateLevel();
        }


        /// <summary>
        /// Clamps the HQ level into the array. For example, with 5 entries, hqLevel 9 reads index 4
        /// and hqLevel -1 reads index 0.
        /// </summary>
        public int AvailableCount(int hqLevel)
        {
            return AvailableCounts[Math.Min(Math.Max(0, hqLevel), AvailableCounts.Length - 1)];
        }

        /// <summary>
        /// First HQ level above the current one that allows more of this building. For example,
        /// with counts [0,1,1,2] and a current level of 1, it returns 3. When no higher level
        /// raises the count, it returns int.MaxValue.
        /// </summary>
        public int NextHqLevelForAvailableCount(int currentHqLevel)
        {
            for (var i = currentHqLevel + 1; i != AvailableCounts.Length; ++i)
            {
                if (AvailableCounts[i] > AvailableCounts[currentHqLevel])
                    return i;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Lowest HQ level, starting at 1, that allows at least one of this building. For example,
        /// [0,0,1] gives 2. If no level allows one, it returns int.MaxValue.
        /// </summary>
        public int MinHqLevel()
        {
            for (var i = 1; i != AvailableCounts.Length; ++i)
            {
                if (AvailableCounts[i] != 0)
                    return i;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Lets every level finish its own setup against the owning description after the level
        /// list changes. The base Complete does nothing.
        /// </summary>
        protected override void LevelsChanged()
        {
            for (var i = 1; i <= MaxLevel; ++i)
                Level(i).Complete(this);
        }


        public BuildingLevel MaxLevelAt(int hqLevel)
        {
            return Level(MaxLevelNumberAt(hqLevel));
        }

        /// <summary>
        /// Relies on RequiresHq not decreasing across levels. It returns the level just before the
        /// first one needing a higher HQ. For example, RequiresHq [1,2,4] at HQ 3 gives 2. If level
        /// 1 already needs more, it returns 0.
        /// </summary>
        public int MaxLevelNumberAt(int hqLevel)
        {
            for (var i = 1; i <= MaxLevel; ++i)
            {
                if (Level(i).RequiresHq > hqLevel)
                    return i - 1;
            }
            return MaxLevel;
        }
    }


    public static class BuildingDescriptionIo
    {
        /// <summary>
        /// The visitor instances keep the current stream in a field, so each thread gets its own.
        /// They are created lazily on first use because a [ThreadStatic] initializer would run only
        /// on one thread.
        /// </summary>
        [ThreadStatic] private static BuildingLevelWriter _levelWriter;

        [ThreadStatic] private static BuildingLevelReader _levelReader;

        /// <summary>
        /// Maps a level class to a BuildingType. Name is the class name with a trailing "Level"
        /// removed; for example, StorageLevel becomes "Storage". TypeByName matches against these
        /// names.
        /// </summary>
        private class BuildingTypeImpl<TLevel> : BuildingType where TLevel : BuildingLevel, new()
        {
            public BuildingTypeImpl()
            {
                var name = typeof (TLevel).Name;
                var idx = name.LastIndexOf('.');
                Name = name.Substring(idx + 1, name.Length - idx - 1 - (name.EndsWith("Level") ? "Level".Length : 0));
            }

            public override BuildingLevel CreateLevel()
            {
                return new TLevel();
            }
        }

        /// <summary>
        /// Position in this array becomes the type Id written to the stream as one byte. Reordering
        /// or inserting entries changes how existing data reads back.
        /// </summary>
        private static readonly BuildingType[] Types =
        {
            new BuildingTypeImpl<StorageLevel>(),
            new BuildingTypeImpl<MineLevel>(),
            new BuildingTypeImpl<TowerLevel>(),
            new BuildingTypeImpl<ProducerLevel>(),
            new BuildingTypeImpl<GenericLevel>(),
            new BuildingTypeImpl<TrapLevel>(),
            new BuildingTypeImpl<WallLevel>(),
            new BuildingTypeImpl<LaboratoryLevel>(),
            new BuildingTypeImpl<BuilderLevel>(),
            new BuildingTypeImpl<CampLevel>(),
            new BuildingTypeImpl<ClanBunkerLevel>(),
            new BuildingTypeImpl<ShipLevel>(),
            new BuildingTypeImpl<HeroPlaceLevel>()
        };

        static BuildingDescriptionIo()
        {
            for (var i = 0; i != Types.Length; ++i)
                Types[i].Id = i;
        }

        /// <summary>
        /// Layout: type id byte, shared description and level data, width, height, then the
        /// AvailableCounts array. ReadBuildingDescription reads the same order.
        /// </summary>
        public static void WriteBuildingDescription(this ByteWriter writer, BuildingDescription value)
        {
            if (_levelWriter == null)
                _levelWriter = new BuildingLevelWriter();

            writer.WriteUInt8(value.Type.Id);
            DescriptionSerialization.WriteDescriptionWithLevels(writer, value, _levelWriter.Write);
            CoordinateUtils.WriteCoordinate(writer, value.Width);
            CoordinateUtils.WriteCoordinate(writer, value.Height);
            writer.WriteInt32SWithLen(value.AvailableCounts);
        }

        /// <summary>
        /// The type id is read first because it picks the level class that the level reader fills.
        /// An id outside the Types array throws.
        /// </summary>
        public static BuildingDescription ReadBuildingDescription(this ByteReader reader)
        {
            var typeId = reader.ReadUInt8();
            var value = new BuildingDescription(Types[typeId]);
            if (_levelReader == null)
                _levelReader = new BuildingLevelReader();
            DescriptionSerialization.ReadDescriptionWithLevels<BuildingDescription, BuildingLevel>(reader, value, _levelReader.Read);
            value.Width = CoordinateUtils.ReadCoordinate(reader);
            value.Height = CoordinateUtils.ReadCoordinate(reader);
            value.AvailableCounts = ByteReaderUtils.ReadInt32SWithLen(reader);
            return value;
        }


        /// <summary>
        /// Linear search by the stripped type name. It returns null when nothing matches.
        /// </summary>
        public static BuildingType TypeByName(string name)
        {
            foreach (var type in Types)
            {
                if (type == null) continue;

                if (type.Name == name)
                    return type;
            }

            return null;
        }



        /// <summary>
        /// Serializes one level as its common fields followed by its subtype fields. Accept
        /// dispatches to the Visit overload for the level's runtime class.
        /// </summary>
        private class BuildingLevelWriter : IBuildingLevelVisitor
        {
            private ByteWriter _writer;


            public void Write(ByteWriter writer, BuildingLevel level)
            {
                _writer = writer;

                WriteLevel(level, writer);

                // Must run after the common fields, since the reader expects them first.
                level.Accept(this);
            }

            void IBuildingLevelVisitor.Visit(GenericLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(TowerLevel level)
            {
                CoordinateUtils.WriteCoordinate(_writer, level.Range);
                CoordinateUtils.WriteCoordinate(_writer, level.MinRange);
                ShooterDescriptionUtils.WriteShooterDescription(_writer, level.ShooterDesc);
            }

            void IBuildingLevelVisitor.Visit(ProducerLevel level)
            {
                _writer.Write7BitEncodedInt((int) level.ProduceType);
                _writer.Write7BitEncodedInt(level.QueueLength);

                BoostConfigIo.WriteBoostConfig(_writer, level.Boost);
            }

            void IBuildingLevelVisitor.Visit(StorageLevel level)
            {
                _writer.WriteArray(level.Capacities, ResourceCapacityIo.WriteResourceCapacity);
            }

            void IBuildingLevelVisitor.Visit(MineLevel level)
            {
                _writer.WriteUInt8((byte) level.ProductionResource);
                _writer.Write7BitEncodedInt(level.Production);
                _writer.Write7BitEncodedInt(level.Capacity);

                BoostConfigIo.WriteBoostConfig(_writer, level.Boost);
            }

            void IBuildingLevelVisitor.Visit(TrapLevel level)
            {
                CostIo.WriteCost(_writer, level.ReloadCost);
                _writer.Write7BitEncodedInt(level.ActivationRange.RawValue);
                ShooterDescriptionUtils.WriteShooterDescription(_writer, level.ShooterDesc);
            }

            void IBuildingLevelVisitor.Visit(WallLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(BuilderLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(LaboratoryLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(CampLevel level)
            {
                _writer.Write7BitEncodedInt(level.Capacity);
            }

            void IBuildingLevelVisitor.Visit(ClanBunkerLevel level)
            {
                _writer.Write7BitEncodedInt(level.UnitCapacity);
                _writer.WriteArray(level.Capacities, ResourceCapacityIo.WriteResourceCapacity);
            }

            public void Visit(ShipLevel level)
            {
                _writer.Write7BitEncodedInt(level.Hold);
                _writer.Write7BitEncodedInt(level.Room);
                _writer.Write7BitEncodedInt(level.ClanRoom);
            }
            public void Visit(HeroPlaceLevel level)
            {
                _writer.Write7BitEncodedInt(level.MaxHeroLevel);
                _writer.Write7BitEncodedInt(level.Range.RawValue);
            }
        }

        /// <summary>
        /// Mirror of BuildingLevelWriter: common fields first, then the subtype fields through
        /// Accept, in exactly the writer's order.
        /// </summary>
        private class BuildingLevelReader : IBuildingLevelVisitor
        {
            private ByteReader _reader;


            public void Read(ByteReader reader, BuildingLevel level)
            {
                _reader = reader;

                ReadLevel(level, reader);

                level.Accept(this);
            }

            void IBuildingLevelVisitor.Visit(GenericLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(TowerLevel level)
            {
                level.Range = CoordinateUtils.ReadCoordinate(_reader);
                level.MinRange = CoordinateUtils.ReadCoordinate(_reader);
                level.ShooterDesc = ShooterDescriptionUtils.ReadShooterDescription(_reader);
            }

            void IBuildingLevelVisitor.Visit(ProducerLevel level)
            {
                level.ProduceType = (WeaponType) _reader.Read7BitEncodedInt();
                level.QueueLength = _reader.Read7BitEncodedInt();
                level.Boost = BoostConfigIo.ReadBoostConfig(_reader);
            }

            void IBuildingLevelVisitor.Visit(StorageLevel level)
            {
                level.Capacities = ByteReaderUtils.ReadArray(_reader, ResourceCapacityIo.ReadResourceCapacity);
            }

            void IBuildingLevelVisitor.Visit(MineLevel level)
            {
                level.ProductionResource = (ResourceId) _reader.ReadUInt8();
                level.Production = _reader.Read7BitEncodedInt();
                level.Capacity = _reader.Read7BitEncodedInt();

                level.Boost = BoostConfigIo.ReadBoostConfig(_reader);
            }

            void IBuildingLevelVisitor.Visit(TrapLevel level)
            {
                level.ReloadCost = CostIo.ReadCost(_reader);
                // Stored as the raw fixed-point value, so FromRaw restores it without rescaling.
                level.ActivationRange = FInt.FromRaw(_reader.Read7BitEncodedInt());
                level.ShooterDesc = ShooterDescriptionUtils.ReadShooterDescription(_reader);
            }

            void IBuildingLevelVisitor.Visit(WallLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(BuilderLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(LaboratoryLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(CampLevel level)
            {
                level.Capacity = _reader.Read7BitEncodedInt();
            }

            void IBuildingLevelVisitor.Visit(ClanBunkerLevel level)
            {
                level.UnitCapacity = _reader.Read7BitEncodedInt();
                level.Capacities = ByteReaderUtils.ReadArray(_reader, ResourceCapacityIo.ReadResourceCapacity);
            }

            public void Visit(ShipLevel level)
            {
                level.Hold = _reader.Read7BitEncodedInt();
                level.Room = _reader.Read7BitEncodedInt();
                level.ClanRoom = _reader.Read7BitEncodedInt();
            }
            public void Visit(HeroPlaceLevel level)
            {
                level.MaxHeroLevel = _reader.Read7BitEncodedInt();
                level.Range = FInt.FromRaw(_reader.Read7BitEncodedInt());
            }
        }

        /// <summary>
        /// Fields shared by every level kind. BuildTime is stored as whole milliseconds in an int,
        /// and RequiresHq as a single byte, so only values 0–255 round-trip unchanged.
        /// </summary>
        public static void WriteLevel(BuildingLevel level, ByteWriter writer)
        {
            CostIo.WriteCost(writer, level.Cost);
            writer.Write7BitEncodedInt((int) level.BuildTime.TotalMilliseconds);
            writer.WriteUInt8((byte) level.RequiresHq);
            writer.Write7BitEncodedInt(level.HitPoints);
            writer.WriteArray(level.Colliders, FRectIo.WriteFRect);
            writer.WriteArray(level.CollidersUnderConstruction, FRectIo.WriteFRect);
        }

        /// <summary>
        /// Reads the fields in WriteLevel's order. Any change there must be matched here.
        /// </summary>
        public static void ReadLevel(BuildingLevel level, ByteReader reader)
        {
            level.Cost = CostIo.ReadCost(reader);
            level.BuildTime = TimeSpan.FromMilliseconds(reader.Read7BitEncodedInt());
            level.RequiresHq = reader.ReadUInt8();
            level.HitPoints = reader.Read7BitEncodedInt();
            level.Colliders = ByteReaderUtils.ReadArray(reader, FRectIo.ReadFRect);
            level.CollidersUnderConstruction = ByteReaderUtils.ReadArray(reader, FRectIo.ReadFRect);
        }
    }


    /// <summary>
    /// One Visit per concrete level class. Adding a level class needs a new method here and
    /// matching writer and reader code.
    /// </summary>
    public interface IBuildingLevelVisitor
    {
        void Visit(GenericLevel level);
        void Visit(TowerLevel level);
        void Visit(ProducerLevel level);
        void Visit(StorageLevel level);
        void Visit(MineLevel level);
        void Visit(TrapLevel level);
        void Visit(WallLevel level);
        void Visit(BuilderLevel level);
        void Visit(LaboratoryLevel level);
        void Visit(CampLevel level);
        void Visit(ClanBunkerLevel level);
        void Visit(ShipLevel level);
        void Visit(HeroPlaceLevel level);
    }

    /// <summary>
    /// Data for one level of a building. The subclass defines the extra fields and chooses the
    /// matching Visit in Accept.
    /// </summary>
    public abstract class BuildingLevel
    {
        public Cost Cost;
        public TimeSpan BuildTime;
        public int RequiresHq;

        public int HitPoints;
        public FRect[] Colliders;
        public FRect[] CollidersUnderConstruction;

        public abstract void Accept(IBuildingLevelVisitor visitor);


        /// <summary>
        /// Defaults that a level subclass may override.
        /// </summary>
        public virtual bool Upgradable
        {
            get { return true; }
        }

        public virtual bool RequiresWorker
        {
            get { return true; }
        }

        /// <summary>
        /// Mode 0 sets the normal colliders and mode 1 the under-construction ones. Any other mode
        /// is ignored.
        /// </summary>
        internal void SetColliders(int mode, FRect[] colliders)
        {
            if (mode == 0)
                Colliders = colliders;
            else if (mode == 1)
                CollidersUnderConstruction = colliders;
        }

        /// <summary>
        /// Falls back to the normal colliders when no under-construction set exists or that set is
        /// empty.
        /// </summary>
        public FRect[] GetColliders(bool underConstruction)
        {
            if (underConstruction && !Utils.IsNullOrEmpty(CollidersUnderConstruction))
                return CollidersUnderConstruction;
            return Colliders;
        }

        public virtual void Complete(BuildingDescription description)
        {
        }
    }


    /// <summary>
    /// Id is set from the position in BuildingDescriptionIo.Types when that class is first used.
    /// </summary>
    public abstract class BuildingType
    {
        public int Id;
        public string Name;
        public abstract BuildingLevel CreateLevel();
    }
}
