/*
 * Keeps a city's buildings in an indexed list, with side lists of producers, completable buildings
 * and storages, plus per-description counts, weapon capacity and resource capacity. Add and Remove
 * keep all of these in step, set or clear the city mask and raise events. Remove fills the gap by
 * moving the last building into the freed slot, so each building's Index keeps matching its list
 * position. Storage changes recompute resource capacity from the constructed storages.
 * CreateDefault1 lays out a starting city around a headquarters at the centre, and Insert,
 * RemoveAt, the indexer setter and ICollection Add throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using FPoint = Common.Geometry.FVector;
using Point = Common.Geometry.Vector;

namespace BelriNex.Model.User
{
    public class Buildings : CityItem, IList<Building>
    {
        /// <summary>
        /// Main list. Each building's Index equals its position here, which Add sets and Remove
        /// restores after moving a building.
        /// </summary>
        private readonly List<Building> _buildings = new List<Building>();
        private readonly List<ProducerBuilding> _producers = new List<ProducerBuilding>();
        private readonly List<ICompletable> _completable = new List<ICompletable>();
        private readonly List<StorageBuilding> _storages = new List<StorageBuilding>();
        /// <summary>
        /// Indexed by the integer value of WeaponType. It changes only through ChangeWeaponCapacity
        /// deltas and is never recomputed.
        /// </summary>
        private readonly int[] _weaponCapacity = new int[EnumUtils.MapSize<WeaponType>()];
        /// <summary>
        /// Indexed by the integer value of ResourceId and rebuilt from scratch by
        /// UpdateResourceCapacity.
        /// </summary>
        private readonly int[] _resourceCapacity = new int[Types.Resources.All.Length];
        /// <summary>
        /// Count per DescriptionId. UpdateCounts grows it on demand, so ids past its end are read
        /// as zero by CountType.
        /// </summary>
        private readonly List<int> _counts = new List<int>();

        public Buildings(City city) : base(city)
        {
        }

        public event Action<Building, BuildingChangeReason> Changed;
        public event Action<Building> Added;
        /// <summary>
        /// The int argument is the index of the last slot before removal, which is the slot that
        /// was freed.
        /// </summary>
        public event Action<Building, int> Removed;
        public event Action<Building> Unpaused;

        /// <summary>
        /// Recomputes resource capacity first, then completes only the constructed ICompletable
        /// entries, passing false. The cast to Building holds because _completable is filled only
        /// from Buildings passed to Add.
        /// </summary>
        public override void Complete()
        {
            UpdateResourceCapacity();
            for (int i = 0; i < _completable.Count; i++)
            {
                var building = _completable[i];
                if (((Building)building).Constructed)
                    building.Complete(false);
            }
        }

        public int CountType(SpecialBuilding spec)
        {
            return CountType(Config.Building[spec].DescriptionId);
        }

        public int CountType(BuildingDescription description)
        {
            return CountType(description.DescriptionId);
        }

        public int CountType(int description)
        {
            // Negative ids and ids never counted give 0 instead of an index error.
            return description < 0 || description >= _counts.Count ? 0 : _counts[description];
        }

        public int WeaponCapacity(WeaponType type)
        {
            return _weaponCapacity[(int)type];
        }

        /// <summary>
        /// Clears the four lists. If the config has an Hq description, it places a level 1 Hq at
        /// the city centre with one of four random rotations, then places the ship, camp, builder
        /// and gold mine at offsets from it, and the clan bunker at its configured spot.
        /// </summary>
        public override void CreateDefault1()
        {
            _buildings.Clear();
            _producers.Clear();
            _completable.Clear();
            _storages.Clear();

            BuildingDescription hq = Config.Building[SpecialBuilding.Hq];
            if (hq != null)
            {
                var hqB = BuildingFactoryUtils.CreateBuilding(hq);
                // Level is set before Add, so Add sees Level > 0 and calls building.Added().
                hqB.Level = 1;

                hqB.Locate(FPoint.FromSize(Config.Building.CitySize)/2, (Rotation)global::Common.Nexus.Random.Next(4));

                Add(hqB, false, false);

                // Shuffling the indices gives the ship and the camp two different offset pairs out
                // of the four in _offsets. For example, order {2,0,3,1} gives the ship (-7,0) and
                // the camp (0,-7).
                int[] order = { 0, 1, 2, 3 };
                Utils.Shuffle(order);

                var shipPos = hqB.Position;
                shipPos.X += _offsets[order[0] * 2];
                shipPos.Y += _offsets[order[0] * 2 + 1];
                AddBuilding(Config.Building[SpecialBuilding.Ship], shipPos);

                var campPos = hqB.Position;
                campPos.X += _offsets[order[1] * 2];
                campPos.Y += _offsets[order[1] * 2 + 1];
                // Adds a raw fixed-point 128 to both axes of the camp position, which the ship
                // does not get.
                campPos.X += FInt.FromRaw(128);
                campPos.Y += FInt.FromRaw(128);

                AddBuilding(Config.Building[SpecialBuilding.Camp], campPos);

                // Same scheme with the three pairs in _offsets2. The builder and the mine take two
                // different pairs.
                order = new[] { 0, 1, 2 };
                Utils.Shuffle(order);

                var builderPos = hqB.Position;
                builderPos.X += _offsets2[order[0]*2];
                builderPos.Y += _offsets2[order[0]*2 + 1];
                AddBuilding(Config.Building[SpecialBuilding.Builder], builderPos);

                var minePos = hqB.Position;
                minePos.X += _offsets2[order[1] * 2];
                minePos.Y += _offsets2[order[1] * 2 + 1];
                minePos.X += FInt.FromRaw(128);
                minePos.Y += FInt.FromRaw(128);
                AddBuilding(Config.Building[SpecialBuilding.GoldMine], minePos);

                // Level 0 makes AddBuilding set Level to 0 and skip DoneConstruction.
                AddBuilding(Config.Building[SpecialBuilding.ClanBunker], Config.Building.ClanBunkerPosition, 0);
            }
        }

        public override void CreateDefault2()
        {
        }

        public ClanBunkerBuilding ClanBunker()
        {
            return (ClanBunkerBuilding) FindByDescripition(Config.Building[SpecialBuilding.ClanBunker]);
        }

        public Building AddBuilding(BuildingDescription description, int level = 1)
        {
            return AddBuilding(description, null, level);
        }

        /// <summary>
        /// The building starts at level - 1, clamped to 0. When level &gt; 0, DoneConstruction is
        /// called with the current time for both arguments. For example, level 1 starts it at 0, so
        /// Add does not call Added(), and level 3 starts it at 2. Without a position, a random free
        /// place is found for rotation R0.
        /// </summary>
        public Building AddBuilding(BuildingDescription description, FPoint? position, int level = 1)
        {
            var building = BuildingFactoryUtils.CreateBuilding(description);
            building.Level = Math.Max(level - 1, 0);
            var rotation = Rotation.R0;
            if (position == null)
                position = BuildingPlacementUtils.FindRandomFreePlace(City,
                    building.Description.Size(rotation), rotation, true);
            building.Locate(position.Value, rotation);
            
            Add(building, false, false);
            if (level > 0)
                building.DoneConstruction(Now, Now);

            return building;
        }

        /// <summary>
        /// Swap-removal: the last building moves into the vacated slot and takes over its Index.
        /// The building must belong to this collection, because its Index is used without checks.
        /// The method always returns true.
        /// </summary>
        public bool Remove(Building building)
        {
            int originalIndex = building.Index;
            int last = _buildings.Count - 1;
            if (originalIndex != last)
            {
                _buildings[originalIndex] = _buildings[last];
                _buildings[originalIndex].Index = originalIndex;

                // Marks as modified the extra block of every building from the vacated slot up to,
                // but not including, the old last slot.
                for (int i = originalIndex; i != last; i++)
                {
                    var block = _buildings[i].ExtraBlock;
                    if (block != -1)
                        Modified.Set(block);
                }
            }

            _buildings.RemoveAt(last);
            if (building is ProducerBuilding) _producers.Remove((ProducerBuilding)building);
            if (building is ICompletable) _completable.Remove((ICompletable)building);
            if (building is StorageBuilding) _storages.Remove((StorageBuilding)building);
            // Frees the grid cells of the building's object rect. Block 1 is then marked modified
            // for the list itself.
            City.ClearMask(building.ObjectRect(), false);
            Modified.Set(1);
            if (building.ExtraBlock != -1)
                Modified.Set(building.ExtraBlock);

            // Keeps the cached _counts in step with the list.
            UpdateCounts(building, -1);

            if (Removed != null)
                Removed(building, last);

            return true;
        }

        #region . IList<Building> .

        public int Count
        {
            get { return _buildings.Count; }
        }
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Scans the list comparing description.Id, while CountType reads the cached _counts by
        /// DescriptionId.
        /// </summary>
        public int CountOfDescription(BuildingDescription description)
        {
            int ret = 0;
            for (int i = 0; i != _buildings.Count; i++)
                if (_buildings[i].DescriptionId == description.Id)
                    ret++;
            return ret;
        }

        public int MaxLevel(SpecialBuilding spec)
        {
            return MaxLevel(Config.Building[spec]);
        }

        /// <summary>
        /// Returns 0 when no building of that description exists.
        /// </summary>
        public int MaxLevel(BuildingDescription description)
        {
            int ret = 0;
            for (int i = 0; i != _buildings.Count; i++)
                if (_buildings[i].DescriptionId == description.Id)
                    ret = Math.Max(ret, _buildings[i].Level);

            return ret;
        }

        /// <summary>
        /// Builders are priced from the BuilderCosts table, indexed by the existing builder count +
        /// 1, or by the plain count when post is true. The index is clamped to 1..Length-1, so
        /// entry 0 is never used. With two builders and six entries, the index is 3, or 2 with
        /// post. The resource still comes from the level cost.
        /// </summary>
        public Cost Cost(BuildingDescription description, int level, bool post = false)
        {
            var lvl = description.Level(level);
            if (description.Id == Config.Building[SpecialBuilding.Builder].Id)
            {
                int count = CountType(description)+1;
                if (post)
                    count--;
                count = Math.Max(1, Math.Min(Config.Building.BuilderCosts.Length - 1, count));
                return new Cost
                {
                    Value = Config.Building.BuilderCosts[count],
                    Resource = lvl.Cost.Resource
                };
            }

            return lvl.Cost;
        }

        public override void SkipTime(TimeSpan duration)
        {
            foreach (var building in this.ConstructedBuildings<ISkipable>())
                building.SkipTime(duration);
        }

        /// <summary>
        /// A producer counts as working only when it is not under construction, has a non-empty
        /// queue, is not paused and will not be paused.
        /// </summary>
        public bool HasWorkingProducers()
        {
            foreach (var producer in _producers)
                if (!producer.UnderConstruction && producer.QueueCount > 0 && !producer.Paused && !producer.WillBePaused)
                    return true;

            return false;
        }

        public void SkipTimeProducers(TimeSpan duration)
        {
            foreach (var producer in _producers)
                if (producer.Constructed)
                    producer.SkipTimeProduction(duration);
        }

        public int ResourceCapacity(ResourceId resource)
        {
            return _resourceCapacity[(int) resource];
        }

        void ICollection<Building>.Add(Building item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empties the four lists only. Counts, capacity arrays and the city mask are left as they
        /// are, and no events are raised.
        /// </summary>
        void ICollection<Building>.Clear()
        {
            _buildings.Clear();
            _producers.Clear();
            _completable.Clear();
            _storages.Clear();
        }

        public bool Contains(Building item)
        {
            // Checks membership through Parent and Index instead of scanning the list.
            return item.Parent == this && _buildings[item.Index] == item;
        }

        public void CopyTo(Building[] array, int arrayIndex)
        {
            _buildings.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns the first building, in list order, whose rect contains p.
        /// </summary>
        public Building At(FPoint p)
        {
            for (int i = 0; i != _buildings.Count; i++)
            {
                var building = _buildings[i];
                if (building.Rect().Contains(p))
                {
                    return building;
                }
            }

            return null;
        }

        /// <summary>
        /// Each rect grows by expand before the test. When expandwalls is false, walls keep their
        /// plain rect.
        /// </summary>
        public Building At(FPoint p, int expand, bool expandwalls = true)
        {
            for (int i = 0; i != _buildings.Count; i++)
            {
                var building = _buildings[i];
                var rect = building.Rect();
                if (expandwalls || !(building is WallBuilding))
                    rect = rect.Expand(expand);
                if (rect.Contains(p))
                {
                    return building;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebinds each building's Description by id from the updated building config.
        /// </summary>
        public override void ConfigUpdated(ConfigItemId id)
        {
            if (id == ConfigItemId.Building)
            {
                foreach (var building in _buildings)
                    building.Description = ((ConfigItemBase<BuildingDescription>)this.Config.Building)[building.DescriptionId];
            }
        }

        public IEnumerator<Building> GetEnumerator()
        {
            return _buildings.GetEnumerator();
        }

        public IList<ProducerBuilding> GetProducers()
        {
            // Returns the internal list itself, so any change made through it alters this
            // collection.
            return _producers;
        }

        public IList<ICompletable> GetCompletable()
        {
            return _completable;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(Building item)
        {
            return item.Parent != this || _buildings[item.Index] != item ? -1 : item.Index;
        }

        void IList<Building>.Insert(int index, Building item)
        {
            throw new NotSupportedException();
        }

        void IList<Building>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public Building this[int index]
        {
            get { return _buildings[index]; }
            set { throw new NotSupportedException(); }
        }

        #endregion . IList<Building> .

        /// <summary>
        /// Accumulates the delta, then calls Weapons.Complete().
        /// </summary>
        public void ChangeWeaponCapacity(WeaponType type, int delta)
        {
            _weaponCapacity[(int) type] += delta;
            Weapons.Complete();
        }

        /// <summary>
        /// Checks only the HQ level requirement of the target level. The result is a flag set that
        /// is combined with |=.
        /// </summary>
        public override ChangeCityReply CheckConstruction(BuildingDescription description, int level, bool free)
        {
            var result = ChangeCityReply.Success;

            var hqLvl = this.HqLevel();
            if (description.Level(level).RequiresHq > hqLvl)
                result |= ChangeCityReply.LowHq;

            return result;
        }

        public Building FindByDescripition(BuildingDescription description)
        {
            for (int i = 0; i != _buildings.Count; i++)
            {
                // Compares descriptions by reference and returns the first match.
                if (_buildings[i].Description == description)
                {
                    return _buildings[i];
                }
            }

            return null;
        }

        public Building FindByDescripitionId(int id)
        {
            for (int i = 0; i != _buildings.Count; i++)
            {
                if (_buildings[i].Description.Id == id)
                {
                    return _buildings[i];
                }
            }

            return null;
        }

        public Building FindBySpecial(SpecialBuilding special)
        {
            for (int i = 0; i != _buildings.Count; i++)
            {
                if (_buildings[i].Description.SpecialType == special)
                {
                    return _buildings[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Index is assigned before appending, so it equals the list position. When fixPosition is
        /// true, the building is registered through AddFixPosition instead of being written into
        /// the mask. Added() is called only for levels above 0.
        /// </summary>
        internal void Add(Building building, bool canOverlap, bool fixPosition)
        {
            building.Parent = this;
            building.Index = _buildings.Count;
            _buildings.Add(building);
            if (building is ProducerBuilding)
                _producers.Add((ProducerBuilding)building);
            if (building is ICompletable)
                _completable.Add((ICompletable)building);
            if (building is StorageBuilding)
                _storages.Add((StorageBuilding)building);
            if (!fixPosition)
                City.SetMask(building, canOverlap, false);
            else
                City.AddFixPosition(building);
            UpdateCounts(building, 1);
            if (building.Level > 0)
                building.Added();
        }

        internal void NotifyChanged(Building building, BuildingChangeReason reason)
        {
            // When the Hq finishes construction, every building whose level description is not
            // upgradable completes its construction and gets an HqLevelUp notification. That
            // nested call uses a different reason, so it does not repeat this branch. The time is
            // then recorded as the last HQ upgrade.
            if (reason == BuildingChangeReason.Constructed && building.Description.SpecialType == SpecialBuilding.Hq)
            {
                foreach (var b in _buildings)
                {
                    if (!b.LevelDescription.Upgradable)
                    {
                        b.DoneConstruction(Now, Now);
                        NotifyChanged(b, BuildingChangeReason.HqLevelUp);
                    }
                }
                City.Statistics.SetLastHqUpgrade(Now);
            }
            // A storage change alters the total capacity, so capacity is recomputed before
            // listeners are told.
            if (building is StorageBuilding)
                UpdateResourceCapacity();
            if (Changed != null)
                Changed(building, reason);
        }

        internal void NotifyAdded(Building building)
        {
            if (building is StorageBuilding)
                UpdateResourceCapacity();
            if (Added != null)
                Added(building);
        }

        internal ChangeCityReply CheckIndex(int index)
        {
            if (index < 0 || index >= _buildings.Count)
                return ChangeCityReply.InvalidBuilding;

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// downtimes must be sorted ascending for BinarySearch. For each producer it finds the
        /// first downtime at or after BoostStart and, if that is before BoostStop, pauses the boost
        /// there. For example, with downtimes {10:00, 12:00} and a boost from 11:00 to 13:00, the
        /// search gives ~1, so pos is 1 and BoostPause(12:00) is called.
        /// </summary>
        public void Enter(DateTime[] downtimes)
        {
            for (int i = 0; i != _producers.Count; i++)
            {
                var producer = _producers[i];
                if (producer != null)
                {
                    var pos = Array.BinarySearch(downtimes, producer.BoostStart);
                    if (pos < 0)
                        pos = ~pos;
                    if (pos < downtimes.Length && downtimes[pos] < producer.BoostStop)
                        producer.BoostPause(downtimes[pos]);
                }
            }
        }

        /// <summary>
        /// Sets Disarmed on every TrapBuilding, then flags the Resources user block as modified.
        /// </summary>
        public void DisarmTraps()
        {
            foreach (var building in _buildings)
            {
                var trap = building as TrapBuilding;
                if (trap != null)
                    trap.Disarmed = true;
            }
            SetModified(UserBlock.Resources);
        }

        public override void CompleteRead()
        {
            UpdateResourceCapacity();
        }

        internal void NotifyUnpaused(ProducerBuilding building)
        {
            if (Unpaused != null)
                Unpaused(building);
        }

        /// <summary>
        /// X,Y offset pairs: four pairs for the ship and camp, and three pairs in _offsets2 for the
        /// builder and mine.
        /// </summary>
        private static readonly int[] _offsets = { 0, -7, 8, 0, -7, 0, 6, -6 };
        private static readonly int[] _offsets2 = { 0, 4, 3, 4, -3, 4 };

        /// <summary>
        /// Gold and Steam start at 0, so their capacity comes only from storages. Other resources
        /// start at int.MaxValue. Each constructed storage then adds the capacities of its current
        /// level. For example, two constructed storages holding 1000 and 1500 Gold give a Gold
        /// capacity of 2500.
        /// </summary>
        private void UpdateResourceCapacity()
        {
            for (int i = 0; i != Types.Resources.All.Length; ++i)
            {
                var resource = Types.Resources.All[i];
                if (resource == ResourceId.Gold || resource == ResourceId.Steam)
                    _resourceCapacity[(int) resource] = 0;
                else
                    _resourceCapacity[(int) resource] = int.MaxValue;
            }

            for (int i = 0; i < _storages.Count; i++)
            {
                var building = _storages[i];
                if (building.Constructed)
                {
                    var description = building.StorageLevelDescription;
                    for (int j = 0; j != description.Capacities.Length; j++)
                    {
                        _resourceCapacity[(int) description.Capacities[j].Resource] +=
                            description.Capacities[j].Capacity;
                    }
                }
            }
        }

        /// <summary>
        /// EnsureIndex makes id a valid index before the update. The delta is +1 from Add and -1
        /// from Remove.
        /// </summary>
        private void UpdateCounts(Building building, int delta)
        { 
            int id = building.DescriptionId;
            _counts.EnsureIndex(id);
            _counts[id] += delta;
        }
    }
}
