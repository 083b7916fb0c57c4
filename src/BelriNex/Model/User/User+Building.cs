/*
 * Extension methods on User that check and carry out city actions on buildings, workers, research,
 * obstacles, traps, towers and layouts, plus a visitor-based factory that creates the right
 * Building subclass for a description. Most actions first work out a ChangeCityReply. Some OR
 * check flags together, so several failures can be reported in one reply. Others return on the
 * first failing check. Only when doIt is true and the reply is still Success do they change city
 * state, take or refund resources and mark the touched user blocks modified, so calling with doIt
 * false acts as a dry run. GetBuilding turns an index into a typed building, and BoostAll and
 * ApplyLayout reuse per-thread scratch buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public static class BuildingActions
    {
        /// <summary>
        /// Places a new building of the given description at p with the given rotation, starting it
        /// at level 1 under construction. It returns the worker created for the construction, or
        /// null if no action was taken.
        /// </summary>
        public static ChangeCityReply Build(this User user, BuildingDescription description, FVector p, Rotation rotation, bool doIt, out WorkerBuilding worker)
        {
            var reply = ChangeCityReply.Success;
            var city = user.City;
            // A description listed in the user's free-buildings set is placed without paying; the
            // entry is used up only when the build actually happens.
            var free = user.Payments.FreeBuildings.Contains(description.DescriptionId);
            // The level-1 cost is computed up front but taken only on the paid path further down.
            var cost = city.Buildings.Cost(description, 1, false);
            
            // Construction and location failures are ORed into the reply, so one call can report
            // several problems; null means no existing object is excluded from the overlap test.
            reply |= city.CheckConstruction(description, 1, free) |
                     city.CheckLocation(description, p, rotation, null, true);

            // The allowed count depends on the headquarters level, e.g. if AvailableCount gives 2
            // at the current HQ level and the city already has 2 of this type, OutOfLimit is
            // added.
            int hqLevel = city.Buildings.HqLevel();
            int maxAmount = description.AvailableCount(hqLevel);
            int amount = city.Buildings.CountType(description);

            if (amount >= maxAmount)
            {
                reply |= ChangeCityReply.OutOfLimit;
            }

            if (doIt && reply == ChangeCityReply.Success)
            {
                // The building is created, put into construction, placed and then added to the
                // city, in that order, before any worker or notification refers to it.
                var building = description.CreateBuilding();
                building.InitConstruction();
                building.Locate(p, rotation);
                city.Buildings.Add(building,false,false);
                var freeEndIndex = -1;

                // Only free buildings that are not builders get a limit index: the highest level
                // number allowed at the HQ level that level 1 requires. Otherwise the value stays
                // -1.
                if (free && building.Description.SpecialType != SpecialBuilding.Builder)
                {
                    freeEndIndex = building.Description.MaxLevelNumberAt(building.Description.Level(1).RequiresHq);
                }

                worker = WorkerBuilding.Create(building, null, free, freeEndIndex);

                // WorkerBuilding.Create can return null, and only a non-null worker is registered.
                if (worker != null) 
                    city.Workers.Add(worker);

                // Listeners are notified only after the building and its worker are both in place.
                city.Buildings.NotifyAdded(building);

                // A free build removes the free entry and marks Payments instead of spending
                // resources.
                if (free)
                {
                    user.Payments.FreeBuildings.Remove(description.DescriptionId);
                    user.SetModified(UserBlock.Payments);
                }
                else
                {
                    city.Resources.Take(cost, ResourceChangeReason.Build);
                }

                user.SetModified(UserBlock.Header);
                user.SetModified(UserBlock.Resources);
            }
            else
            {
                worker = null;
            }

            return reply;
        }

        /// <summary>
        /// Starts construction of the next level of an existing building and returns the worker, or
        /// null when nothing was done.
        /// </summary>
        public static ChangeCityReply Upgrade(this User user, int index, bool doIt, out WorkerBuilding worker)
        {
            var city = user.City;
            var buildings = city.Buildings;

            ChangeCityReply reply;
            var building = city.GetBuilding<Building>(index, out reply);
            
            worker = null;

            // GetBuilding has already set reply for a bad index, a building held by a worker, or a
            // wrong type.
            if (building == null)
            {
                return reply;

            }

            if (!building.UpgradeAvailable)
            {
                // Unavailability is ORed in rather than returned, so construction problems for the
                // next level are reported too.
                reply |= ChangeCityReply.NotAvailable;
            }

            // The target is always exactly one level above the current one.
            var level = building.Level + 1;

            reply |= city.CheckConstruction(building.Description, level, false);

            if (doIt && reply == ChangeCityReply.Success)
            {
                worker = WorkerBuilding.Create(building, null, false, -1);

                if (worker != null)
                {
                    city.Workers.Add(worker);
                }

                // The charge is the cost of the target level, taken after the worker is
                // registered.
                city.Resources.Take(city.Buildings.Cost(building.Description, level, false), ResourceChangeReason.Upgrade);
                user.SetModified(UserBlock.Header);
                user.SetModified(UserBlock.Resources);
                
                buildings.NotifyChanged(building, BuildingChangeReason.ConstructionStarted);
            }

            return reply;
        }

        /// <summary>
        /// Moves or rotates an existing building; only the Header block is marked, since position
        /// lives there.
        /// </summary>
        public static ChangeCityReply Move(this User user, int index, FVector p, Rotation rotation, bool doIt)
        {
            var reply = ChangeCityReply.Success;
            var city = user.City;
            var buildings = city.Buildings;
            
            // CheckIndex is used directly here rather than GetBuilding, so no worker or type check
            // applies to moves.
            reply |= buildings.CheckIndex(index);

            if (reply != ChangeCityReply.Success)
            {
                return reply;
            }

            var building = buildings[index];

            // The building itself is excluded from the overlap test, so it cannot collide with its
            // own current footprint.
            reply |= city.CheckLocation(building.Description, p, rotation, Enumerable.Repeat<ICityObject>(building, 1), true);

            // A move to the same position and rotation is rejected as Unmodified rather than
            // treated as a no-op success.
            if (building.Position == p && building.Rotation == rotation)
            {
                reply |= ChangeCityReply.Unmodified;
            }

            if (doIt && reply == ChangeCityReply.Success)
            {
                building.Locate(p, rotation);
                user.SetModified(UserBlock.Header);
            }

            return reply;
        }

        /// <summary>
        /// Moves produced resources from a mine into city storage, limited by free storage
        /// capacity.
        /// </summary>
        public static ChangeCityReply Collect(this User user, int index, bool doIt)
        {
            var city = user.City;

            ChangeCityReply reply;
            var building = city.GetBuilding<MineBuilding>(index, out reply);

            if (building == null)
            {
                return reply;
            }

            // Each failure below returns at once with its own reply instead of ORing flags.
            var available = building.ResourceAvailable(null);

            if (available <= 0)
            {
                return ChangeCityReply.NothingToCollect;
            }

            var resourceId = building.MineLevel.ProductionResource;
            var capacity = city.Buildings.ResourceCapacityAvailable(resourceId);

            if (capacity <= 0)
            {
                return ChangeCityReply.StorageFilled;
            }

            if (doIt)
            {
                // Collection is clamped to free capacity, e.g. 500 available with room for 300
                // collects 300 and leaves 200 in the mine.
                var value = available <= capacity ? available : capacity;

                building.TakeResources(value);
                city.Resources.Add(resourceId, value, ResourceChangeReason.Collect);
                user.SetModified(UserBlock.Resources);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Queues count units of weapon id in a producer building; level is set to the learned
        /// research level once the request gets past the weapon and count checks.
        /// </summary>
        public static ChangeCityReply Produce(this User user, int index, int id, int count, out int level, bool doIt)
        {
            var city = user.City;
            level = 0;

            ChangeCityReply reply;
            var building = city.GetBuilding<ProducerBuilding>(index, out reply);

            if (building == null)
            {
                return reply;
            }

            var weapon = building.DescriptionById(id);

            // The weapon must be made by this producer's description and need no higher producer
            // level than the building has.
            if (weapon == null || weapon.Producer != building.Description.Id || weapon.ProducerLevel > building.Level)
            {
                return ChangeCityReply.NotAvailable;
            }

            // Count must be at least 1 and no more than what the building can still take for this
            // weapon.
            if (count <= 0 || count > building.MaxProduce(weapon.Id))
            {
                return ChangeCityReply.InvalidCount;
            }

            level = city.Research.LearnedLevel(weapon.Type, weapon.Id);


            // Price is the per-unit cost at the learned level times count, e.g. 40 per unit for 5
            // units gives 200.
            Cost cost = weapon.WeaponLevel(level).Cost*count;

            if (!city.Resources.CanPay(cost))
            {
                return ChangeCityReply.NoResources;
            }

            if (doIt)
            {
                city.Resources.Take(cost, ResourceChangeReason.Produce);
                building.Produce(weapon.Id, count);
                user.SetModified(UserBlock.Resources);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Removes count units from the item at unitIndex of a producer's queue and refunds their
        /// cost, returning the item's description id and the learned level.
        /// </summary>
        public static ChangeCityReply Dequeue(this User user, int index, int unitIndex, int count, out int descriptionId, out int level, bool doIt)
        {
            var city = user.City;
            descriptionId = 0;
            level = 0;

            ChangeCityReply reply;
            var building = city.GetBuilding<ProducerBuilding>(index, out reply);

            if (building == null)
            {
                return reply;
            }

            var queue = building.Queue;
            // Rejects a bad queue index, a non-positive count, or a count larger than the item
            // holds, e.g. asking for 4 from an item of 3.
            if (unitIndex < 0 || unitIndex >= queue.Count || count <= 0 || queue[unitIndex].Count < count)
                return ChangeCityReply.InvalidCount;

            var item = queue[unitIndex];
            descriptionId = item.Description;
            var weapon = building.DescriptionById(descriptionId);

            level = city.Research.LearnedLevel(weapon.Type, weapon.Id);

            if (doIt)
            {
                // The refund is priced at the currently learned level times count, worked out at
                // the time of the dequeue.
                var cost = weapon.WeaponLevel(level).Cost * count;
                city.Resources.Give(cost, ResourceChangeReason.Dequeue);
                building.Dequeue(unitIndex, count);

                user.SetModified(UserBlock.Resources);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Pays to finish a building's current activity at once; the building must implement
        /// ICompletable.
        /// </summary>
        public static ChangeCityReply ImmediateComplete(this User user, int index, bool doIt)
        {
            var city = user.City;

            ChangeCityReply reply;
            var building = city.GetBuilding<ICompletable>(index, out reply);

            if (building == null)
            {
                return reply;
            }

            var cost = building.ImmediateCompleteCost();

            // A negative cost value is how ImmediateCompleteCost signals there is nothing in
            // progress to complete.
            if (cost.Value < 0)
            {
                return ChangeCityReply.NotBusy;
            }

            if (!building.ImmediateCompleteAvailable)
            {
                return ChangeCityReply.NotAvailable;
            }

            if (!city.Resources.CanPay(cost))
            {
                return ChangeCityReply.NoResources;
            }

            if (doIt)
            {
                city.Resources.Take(cost, ResourceChangeReason.ImmediateComplete);
                building.Complete(true);
                user.SetModified(UserBlock.Header);
                user.SetModified(UserBlock.Resources);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Starts a boost on one building; reuse must match what the building reports, and reusing
        /// skips payment.
        /// </summary>
        public static ChangeCityReply Boost(this User user, int index, bool reuse, bool doIt)
        {
            ChangeCityReply reply;
            var city = user.City;

            var boostable = city.GetBuilding<IBoostable>(index, out reply);

            // The reply is tested here rather than null, so a wrong-kind building also stops the
            // call.
            if (reply != ChangeCityReply.Success)
            {
                return reply;
            }

            // The caller's reuse flag must agree with the building's, e.g. passing false when the
            // building would reuse gives NotBusy.
            if (reuse != boostable.Reuse())
            {
                return ChangeCityReply.NotBusy;
            }

            // The cast relies on everything returned by GetBuilding coming from the city's
            // building list.
            var building = (Building)boostable;
            BoostConfig config;
            reply = building.BoostAvailable(out config);

            if (reply != ChangeCityReply.Success)
            {
                return reply;
            }

            if (!reuse && !city.Resources.CanPay(config.Cost))
            {
                return ChangeCityReply.NoResources;
            }

            // A boost that is still running (now before BoostStop) cannot be restarted.
            if (city.Now < boostable.BoostStop)
            {
                return ChangeCityReply.Unmodified;
            }

            if (doIt)
            {

                if (!reuse)
                {
                    city.Resources.Take(config.Cost, ResourceChangeReason.Boost);
                }

                boostable.Boost();
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Boosts every constructed building of one description whose boost has run out, paying
        /// once for all those that do not reuse, and returns the total cost.
        /// </summary>
        public static ChangeCityReply BoostAll(this User user, BuildingDescription description, out Cost cost, bool doIt)
        {
            var city = user.City;
            cost = new Cost();

            // The thread-static list is created lazily because a ThreadStatic field's initializer
            // would run on one thread only; the finally block clears it so no building references
            // stay behind.
            var boostables = _boostables ?? (_boostables = new List<IBoostable>());

            try
            {
                boostables.Clear();

                foreach (var building in city.Buildings.ConstructedBuildings<Building>())
                {
                    // Buildings under construction and those of other descriptions are skipped.
                    if (building.Description != description || building.UnderConstruction)
                        continue;

                    var boostable = building as IBoostable;

                    if (boostable == null || city.Now < boostable.BoostStop) continue;

                    boostables.Add(boostable);
                    
                    // Only non-reusing buildings add to the price, e.g. three at 10 each with one
                    // reusing cost 20.
                    if (!boostable.Reuse())
                    {
                        cost = cost + boostable.Config.Cost;
                    }
                }

                if (boostables.Count == 0)
                {
                    return ChangeCityReply.Unmodified;
                }

                if (!city.Resources.CanPay(cost))
                {
                    return ChangeCityReply.NoResources;
                }

                if (doIt)
                {
                    // With a zero total, for example when all matching buildings reuse, no
                    // resources are taken.
                    if (cost.Value != 0)
                    {
                        city.Resources.Take(cost, ResourceChangeReason.Boost);
                    }

                    for (var i = 0; i != boostables.Count; ++i)
                    {
                        boostables[i].Boost();
                    }
                }

                return ChangeCityReply.Success;

            }
            finally
            {
                boostables.Clear();
            }
        }

        /// <summary>
        /// Scratch list for BoostAll, kept per thread so concurrent calls on different threads do
        /// not share it.
        /// </summary>
        [ThreadStatic] private static List<IBoostable> _boostables;

        /// <summary>
        /// Occupancy mask for ApplyLayout, kept per thread and sized once from the configured city
        /// height.
        /// </summary>
        [ThreadStatic] private static ulong[] _mask;

        /// <summary>
        /// Starts researching the next level of a weapon in a laboratory; finish gives the expected
        /// completion time, or DateTime.MinValue if the request fails before the time is worked
        /// out.
        /// </summary>
        public static ChangeCityReply Research(this User user, int index, WeaponType type, int id, bool doIt, out DateTime finish)
        {
            var city = user.City;

            ChangeCityReply reply;
            var building = city.GetBuilding<LaboratoryBuilding>(index, out reply);
            finish = DateTime.MinValue;

            if (building == null)
            {
                return reply;
            }

            // A laboratory runs one research at a time.
            if (building.Busy)
            {
                return ChangeCityReply.Busy;
            }

            var level = user.City.Research.LearnedLevel(type, id);
            // Config for the level after the learned one; Valid is false when no such level
            // exists.
            var info = user.City.Config.Research.Get(type, id, level + 1);

            if (!info.Valid || info.RequiredLaboratoryLevel > building.Level)
            {
                return ChangeCityReply.NotAvailable;
            }

            if (!city.Resources.CanPay(info.ResearchCost))
            {
                return ChangeCityReply.NoResources;
            }

            // Finish is computed before the doIt check so a dry run can still report the
            // completion time.
            finish = city.Now + info.ResearchTime;

            if (doIt)
            {
                city.Resources.Take(info.ResearchCost, ResourceChangeReason.Research);
                building.Start(type, id, level + 1);
                user.SetModified(UserBlock.Resources);
                user.SetModified(UserBlock.Research);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Pays to finish a worker's job at once; workerIndex indexes the city's workers, not its
        /// buildings.
        /// </summary>
        public static ChangeCityReply ImmediateBuild(this User user, int workerIndex, bool doIt, out IWorker worker)
        {
            var city = user.City;
            worker = null; 

            if(workerIndex < 0 || workerIndex >= city.Workers.Count){
                return ChangeCityReply.InvalidBuilding;
            }

            var cost = city.Workers[workerIndex].ImmediateCompleteCost();

            // As with buildings, a negative cost means the worker has nothing to finish.
            if (cost.Value < 0)
            {
                return ChangeCityReply.NotBusy;
            }

            if (!city.Resources.CanPay(cost))
            {
                return ChangeCityReply.NoResources;
            }

            // The worker is returned on success even when doIt is false.
            worker = city.Workers[workerIndex];
            if (doIt)
            {
                city.Resources.Take(cost, ResourceChangeReason.ImmediateBuild);
                city.Workers[workerIndex].Complete(true);
                user.SetModified(UserBlock.Header);
                user.SetModified(UserBlock.Resources);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Cancels a worker's job; only the index is checked before cancelling.
        /// </summary>
        public static ChangeCityReply Cancel(this User user, int workerIndex, bool doIt)
        {
            var city = user.City;

            if (workerIndex < 0 || workerIndex >= city.Workers.Count)
            {
                return ChangeCityReply.InvalidBuilding;
            }

            if (doIt)
            {
                city.Workers[workerIndex].Cancel();
                user.SetModified(UserBlock.Header);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Sets a building's level directly, with no cost or construction, or removes the building.
        /// </summary>
        public static ChangeCityReply ChangeLevel(this User user, int index, int level, bool doIt)
        {
            var city = user.City;

            ChangeCityReply reply;
            var building = city.GetBuilding<Building>(index, out reply);

            if (building == null)
            {
                return reply;
            }

            if (doIt)
            {
                // Since && binds tighter than ||, this removes on any negative level, or on level
                // 0 unless the building is the clan bunker, e.g. a bunker at 0 keeps its place
                // with Level 0.
                if (level < 0 || 
                    level == 0 && 
                    building.Description != user.Config.Building[SpecialBuilding.ClanBunker])
                {
                    city.Buildings.Remove(building);
                }
                else
                {
                    building.Level = level;
                }

                user.SetModified(UserBlock.Header);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Sets a learned unit level directly when doIt is true and always replies Success.
        /// </summary>
        public static ChangeCityReply ChangeUnitLevel(this User user, WeaponType type, int id, int level, bool doIt)
        {
            if (doIt)
            {
                user.City.Research.ChangeLearnedLevel(type, id, level, false);
            }
            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Places a new obstacle; the footprint comes from the obstacle's size for the given
        /// rotation.
        /// </summary>
        public static ChangeCityReply AddObstacle(this User user, ObstacleDescription description, FVector p, Rotation rotation, bool doIt)
        {
            var reply = ChangeCityReply.Success;
            var city = user.City;

            reply |= city.CheckLocation(description.Size(rotation), p, rotation, null, false);

            if (doIt && reply == ChangeCityReply.Success)
            {
                var obstacle = new Obstacle(description)
                {
                    Position = p,
                    Rotation = rotation
                };

                city.Obstacles.Add(obstacle);
                user.SetModified(UserBlock.Header);
                user.SetModified(UserBlock.Obstacles);
            }

            return reply;
        }

        /// <summary>
        /// Moves an existing obstacle; an index out of range gives NotAvailable rather than
        /// InvalidBuilding.
        /// </summary>
        public static ChangeCityReply MoveObstacle(this User user, int index, FVector p, Rotation rotation, bool doIt)
        {
            var reply = ChangeCityReply.Success;
            var city = user.City;

            if (index < 0 || index >= city.Obstacles.Count)
            {
                return ChangeCityReply.NotAvailable;
            }

            var ob = user.City.Obstacles[index];

            // The obstacle excludes itself from the overlap test, as buildings do in Move.
            reply |= city.CheckLocation(ob.Description.Size(rotation),
                p, 
                rotation, 
                Enumerable.Repeat<ICityObject>(ob, 1),
                false);

            if (doIt && reply == ChangeCityReply.Success)
            {
                ob.Locate(p, rotation);
                user.SetModified(UserBlock.Obstacles);
            }

            return reply;
        }

        /// <summary>
        /// Rearms one disarmed trap when index is zero or more, or every disarmed constructed trap
        /// when index is negative, and returns the reload cost.
        /// </summary>
        public static ChangeCityReply ReloadTrap(this User user, int index, out Cost cost, bool doIt)
        {
            // Cost starts at zero gold so the out value is set even if no trap is found.
            cost = new Cost { Resource = ResourceId.Gold };
            ChangeCityReply reply;
            
            var city = user.City;
            
            if (index >= 0)
            {
                var building = city.GetBuilding<TrapBuilding>(index, out reply);

                // When GetBuilding fails, reply already holds its failure and is returned
                // unchanged.
                if (building != null)
                {
                    cost = building.TrapLevelDescription.ReloadCost;
                    
                    if (building.Disarmed)
                    {
                        if (!city.Resources.CanPay(cost))
                            reply |= ChangeCityReply.NoResources;
                    }
                    else
                    {
                        // An armed trap needs no reload and is reported as Unmodified.
                        reply |= ChangeCityReply.Unmodified;
                    }

                    if (doIt && reply == ChangeCityReply.Success)
                    {
                        city.Resources.Take(cost, ResourceChangeReason.ReloadTrap);
                        building.Disarmed = false;
                        city.Buildings.NotifyChanged(building, BuildingChangeReason.Reloaded);
                        // The trap's ExtraBlock is used as the UserBlock to mark modified.
                        user.SetModified((UserBlock) building.ExtraBlock);
                    }
                }
            }
            else
            {
                reply = ChangeCityReply.Success;

                // Holds the block of the last disarmed trap found; null afterwards means no trap
                // needed reloading.
                UserBlock? modified = null;

                foreach (var building in city.Buildings.ConstructedBuildings<TrapBuilding>())
                {
                    if (!building.Disarmed || building.UnderConstruction)
                        continue;
                    modified = (UserBlock) building.ExtraBlock;
                    Cost reloadCost = building.TrapLevelDescription.ReloadCost;
                    // The resource comes from the first trap added while the value is still zero,
                    // and every trap's value is then added, e.g. 100 and 50 give 150.
                    if (cost.Value == 0)
                    {
                        cost.Resource = reloadCost.Resource;
                    }
                    cost.Value += reloadCost.Value;
                }

                if (modified == null)
                {
                    reply |= ChangeCityReply.Unmodified;
                }
                else if (!city.Resources.CanPay(cost))
                {
                    reply |= ChangeCityReply.NoResources;
                }

                if (doIt && reply == ChangeCityReply.Success)
                {
                    city.Resources.Take(cost, ResourceChangeReason.ReloadTrap);
                    // A single block is marked, the one remembered from the counting loop.
                    user.SetModified(modified.Value);

                    foreach (var building in city.Buildings.ConstructedBuildings<TrapBuilding>())
                    {
                        if (!building.Disarmed)
                            continue;
                        building.Disarmed = false;
                        city.Buildings.NotifyChanged(building, BuildingChangeReason.Reloaded);
                    }
                }
            }

            return reply;
        }
        
        /// <summary>
        /// Sets a tower's mode; an index in range that is not a tower gives InvalidBuilding, and
        /// the block is marked through the building list.
        /// </summary>
        public static ChangeCityReply ChangeTowerMode(this User user, int index, int mode, bool doIt)
        {
            if (index < 0 || index >= user.City.Buildings.Count)
            {
                return ChangeCityReply.InvalidBuilding;
            }

            var tower = user.City.Buildings[index] as TowerBuilding;

            if (tower == null)
            {
                return ChangeCityReply.InvalidBuilding;
            }
            
            if (doIt)
            {
                tower.Mode = mode;
                user.City.Buildings.SetModified((UserBlock) tower.ExtraBlock);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Moves every building to the positions stored in a saved layout after checking all of
        /// them, then makes that layout active.
        /// </summary>
        public static ChangeCityReply ApplyLayout(this User user, int index, bool doIt)
        {
            var city = user.City;

            if (index < 0 || index >= city.Layouts.Count)
            {
                return ChangeCityReply.NotAvailable;
            }

            var layout = city.Layouts[index];

            // The layout needs a position for each building; extra positions are allowed.
            if (layout.Position.Count < city.Buildings.Count)
            {
                return ChangeCityReply.InvalidCount;
            }

            var mask = _mask;

            if (mask == null)
            {
                // The mask has one entry per city row, taken from the configured HeightInt.
                _mask = mask = new ulong[user.Config.Building.CitySize.HeightInt];
            }

            // The mask is cleared and then obstacles are marked, so buildings are tested against
            // obstacles and against each other.
            mask.Fill(0ul);
            city.FillObstaclesMask(mask);

            for (var i = 0; i != city.Buildings.Count; ++i)
            {
                var pos = layout.Position[i];

                // A negative X stands for a building with no place in this layout, which blocks
                // the whole layout.
                if(pos.X < 0)
                    return ChangeCityReply.NotAvailable;

                var size = city.Buildings[i].Size;
                var rect = FRect.FromCenterAndSize(pos, size);
                // Each building's rectangle, centred on its layout position, must be a valid
                // location in the city.
                var reply = user.Config.Building.CorrectLocation(rect);

                if (reply != ChangeCityReply.Success)
                {
                    return reply;
                }

                // AddToMask returns false when the rectangle hits cells already marked, which
                // gives Overlap.
                if (!CityObjectUtils.AddToMask(CityObjectUtils.ObjectRect(pos, size), mask))
                {
                    return ChangeCityReply.Overlap;
                }
            }

            // Every building was checked before this point, so a failure above leaves the city
            // unchanged.
            if (doIt)
            {
                city.ActiveLayout = index;

                for (var i = 0; i != city.Buildings.Count; ++i)
                {
                    var building = city.Buildings[i];
                    // Only positions are copied from the layout; rotations are left as they are.
                    building.Position = layout.Position[i];

                    var tower = building as TowerBuilding;

                    if (tower != null)
                    {
                        tower.Mode = layout.GetMode(building);
                    }
                }

                // The city mask is rebuilt after all positions change.
                city.RefreshMask();
                user.SetModified(UserBlock.Header);
                user.SetModified(UserBlock.Layouts);
            }

            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Resolves index to a building of type TBuilding, checking in order the index, whether its
        /// worker allows changes, and the type; null is returned on any failure, with reply set.
        /// </summary>
        private static TBuilding GetBuilding<TBuilding>(this City city, int index, out ChangeCityReply reply) where TBuilding : class
        {
            reply = city.Buildings.CheckIndex(index);

            if (reply != ChangeCityReply.Success)
            {
                return null;
            }

            var building = city.Buildings[index];

            reply = city.Workers.CanBeTouched(building);

            if (reply != ChangeCityReply.Success)
            {
                return null;
            }

            var result = building as TBuilding;

            if (result == null)
            {
                // A building of another type gives WrongKind, e.g. Collect on a non-mine.
                reply = ChangeCityReply.WrongKind;
            }

            return result;
        }
    }

    #region BuildingFactory

    /// <summary>
    /// Visitor that chooses a Building subclass from the concrete type of a level description and
    /// stores the new building in Result.
    /// </summary>
    public class BuildingFactory : IBuildingLevelVisitor
    {
        private readonly BuildingDescription _description;

        /// <summary>
        /// Result stays null until a Visit method runs.
        /// </summary>
        public Building Result;

        public BuildingFactory(BuildingDescription description)
        {
            _description = description;
        }

        void IBuildingLevelVisitor.Visit(GenericLevel level)
        {
            Init(new GenericBuilding());
        }

        void IBuildingLevelVisitor.Visit(TowerLevel level)
        {
            Init(new TowerBuilding());
        }

        void IBuildingLevelVisitor.Visit(ProducerLevel level)
        {
            Init(new ProducerBuilding());
        }

        void IBuildingLevelVisitor.Visit(StorageLevel level)
        {
            Init(new StorageBuilding());
        }

        void IBuildingLevelVisitor.Visit(MineLevel level)
        {
            Init(new MineBuilding());
        }

        void IBuildingLevelVisitor.Visit(TrapLevel level)
        {
            Init(new TrapBuilding());
        }

        void IBuildingLevelVisitor.Visit(WallLevel level)
        {
            Init(new WallBuilding());
        }

        void IBuildingLevelVisitor.Visit(BuilderLevel level)
        {
            Init(new BuilderBuilding());
        }

        void IBuildingLevelVisitor.Visit(LaboratoryLevel level)
        {
            Init(new LaboratoryBuilding());
        }

        void IBuildingLevelVisitor.Visit(CampLevel level)
        {
            Init(new CampBuilding());
        }

        void IBuildingLevelVisitor.Visit(ClanBunkerLevel level)
        {
            Init(new ClanBunkerBuilding());
        }

        void IBuildingLevelVisitor.Visit(ShipLevel level)
        {
            Init(new ShipBuilding());
        }

        void IBuildingLevelVisitor.Visit(HeroPlaceLevel level)
        {
            Init(new HeroPlaceBuilding());
        }

        /// <summary>
        /// The description is assigned before Init is called on the new building.
        /// </summary>
        private void Init(Building building)
        {
            Result = building;
            Result.Description = _description;
            Result.Init();
        }
    }

    public static class BuildingFactoryUtils
    {
        /// <summary>
        /// The subclass is chosen from the type of the description's level 1.
        /// </summary>
        public static Building CreateBuilding(this BuildingDescription description)
        {
            var visitor = new BuildingFactory(description);
            description.Level(1).Accept(visitor);
            return visitor.Result;
        }

        /// <summary>
        /// Looks up the description for type in the config and creates a building from it.
        /// </summary>
        public static Building CreateBuilding(this BuildingConfig config, int type)
        {
            return config[type].CreateBuilding();
        }
    }

    #endregion
}
