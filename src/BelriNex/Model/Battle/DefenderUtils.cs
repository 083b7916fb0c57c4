/*
 * Builds the defender's view of a city for a battle and answers loot questions about it. Make
 * copies the player info and obstacles and calls MakeBuildings. MakeBuildings turns the city's
 * buildings into DefenderBuilding entries, flags the ones being built, and then puts loot into
 * storages and mines. In a clan war the loot amounts come from the loot cap config for the city's
 * HQ level; otherwise they come from the city's own resources, cut down when fake is set. Storage
 * loot is scaled by a percent that depends on the HQ level gap between attacker and victim, and
 * entries are written by index, so the array order must match each building's Index.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;
    using Config = global::BelriNex.Model.Config;
    using Types;
    using User;
    using System;
    using System.Collections.Generic;

    #endregion

    public static class DefenderUtils
    {
        #region Public methods

        /// <summary>
        /// HqLevel, RichGold and RichSteam come from victim, while Rating and Level come from info.
        /// The loot multiplier compares the attacker's HQ level with the victim's, and any positive
        /// clanWarPoints switches the buildings to war loot.
        /// </summary>
        public static Defender Make(UserInfo info, int attackerHqLevel, Victim victim, City city, Weapon[] clanUnits,
            Resources fullResources, int clanWarPoints, bool fake)
        {
            Defender result = new Defender
            {
                Info = info,
                HqLevel = victim.HqLevel,
                Buildings = MakeBuildings(city, attackerHqLevel, victim.HqLevel, clanWarPoints > 0, fake),
                ClanUnits = clanUnits,
                Rating = info.Rating,
                Level = info.Level,
                FullGold = fullResources.Gold,
                FullSteam = fullResources.Steam,
                RichGold = victim.RichGold,
                RichSteam = victim.RichSteam,
                ClanWarPoints = clanWarPoints
            };
            // Obstacles are copied field by field into a new array of the same length, so the
            // defender does not hold the city's Obstacle objects.
            int count = city.Obstacles.Count;
            result.Obstacles = new DefenderObstacle[count];
            for (int i = 0; i != count; ++i)
            {
                Obstacle source = city.Obstacles[i];
                result.Obstacles[i] = new DefenderObstacle
                {
                    DescriptionId = source.DescriptionId,
                    Position = source.Position,
                    Rotation = source.Rotation
                };
            }
            return result;
        }

        public static DefenderBuilding[] MakeBuildings(City city, int attackerHq, int victimHq, bool war, bool fake)
        {
            // Positive when the attacker's HQ is higher than the victim's; GetStorageCapAndMul
            // uses it to pick a loot multiplier.
            int levelDelta = attackerHq - victimHq;
            DefenderBuilding[] result = InitBuildings(city.Buildings);
            // Must run after InitBuildings, because it sets flags on entries of the array built
            // there.
            FillUnderConstruction(result, city);
            if (war)
            {
                int hqLevel = city.Buildings.HqLevel();
                // War loot ignores the city's stored resources. Steam and gold are each 7/20 of
                // the RichDefender cap for this HQ level, so RichDefender 1000 gives 350 of each
                // after integer division.
                int richBase = city.Config.Raid.LootCap(hqLevel).RichDefender;
                Resources resources = new Resources { Steam = richBase * 7 / 20, Gold = richBase * 7 / 20};
                FillStorages(result, hqLevel, city.Config, resources, levelDelta);
                // Mines share half of that amount, 175 of each in the example, split evenly among
                // the working mines of each resource.
                FillMines(result, city, resources / 2);
                // In war every trap counts as armed, which undoes the Disarmed flags copied from
                // the city.
                ResetDisarmed(result);
            }
            else
            {
                Resources victimResources = city.Resources.Value;
                if (fake)
                {
                    // Fake defenders expose a fifth of their stored resources, and the FillMines
                    // call below divides mine loot by 3.
                    victimResources = victimResources.MulDiv(1, 5);
                }
                FillStorages(result, city.Buildings.HqLevel(), city.Config, victimResources, levelDelta);
                FillMines(result, city, fake ? 3 : 1);
            }
            return result;
        }

        /// <summary>
        /// Returns the first entry whose description id matches the HQ building in config, or null
        /// when the array has none.
        /// </summary>
        public static DefenderBuilding Hq(this DefenderBuilding[] buildings, Config.Config config)
        {
            int hqId = config.Building[SpecialBuilding.Hq].Id;
            for (int i = 0; i < buildings.Length; ++i)
            {
                DefenderBuilding building = buildings[i];
                if (building.DescriptionId == hqId)
                {
                    return building;
                }
            }
            return null;
        }

        public static int GetMineCapPercent(Config.Config config)
        {
            return config.Raid.MineLootCap;
        }

        public static int GetStorageCapPercent(int hqLevel, Config.Config config, int levelDelta)
        {
            int mul;
            LootCap cap;
            GetStorageCapAndMul(hqLevel, config, levelDelta, out cap, out mul);
            // Scales cap.StoragePercent by the multiplier taken as a percent: StoragePercent 20
            // with multiplier 150 gives 30.
            return cap.StoragePercent * mul / 100;
        }

        /// <summary>
        /// Returns the largest percent of the defender's total storage capacity that still fits
        /// within maxAward, taking the smallest value over all resources. The result is 100 when no
        /// resource has capacity above a positive limit.
        /// </summary>
        public static int GetPveStorageCapPercent(Config.Config config, DefenderBuilding[] buildings, Resources maxAward)
        {
            Resources winnerRes = new Resources();
            foreach (DefenderBuilding defenderBuilding in buildings)
            {
                BuildingLevel buildingLevel = config.Building[defenderBuilding.DescriptionId].Level(defenderBuilding.Level);
                StorageLevel storageLevel = buildingLevel as StorageLevel;
                if (storageLevel != null)
                {
                    foreach (ResourceCapacity capacity in storageLevel.Capacities)
                    {
                        // Adds up the capacity of every storage building at its current level, per
                        // resource.
                        winnerRes[capacity.Resource] += capacity.Capacity;
                    }
                }
            }
            int result = 100;
            foreach (ResourceId resourceId in Resources.All)
            {
                int playerResource = winnerRes[resourceId];
                int maxReward = maxAward[resourceId];
                if (maxReward <= 0 || playerResource <= maxReward)
                {
                    continue;
                }
                // Capacity 10000 with maxReward 2500 gives 25; the clamp keeps the result at 1 or
                // more when the award is tiny compared with the capacity.
                int val = (maxReward * 100 / playerResource).Clamp(1, 100);
                if (val < result)
                {
                    result = val;
                }
            }
            return result;
        }

        public static int GetStorageMaxLimit(int hqLevel, Config.Config config, int levelDelta)
        {
            int mul;
            LootCap cap;
            GetStorageCapAndMul(hqLevel, config, levelDelta, out cap, out mul);
            // Uses the same multiplier as GetStorageCapPercent but applies it to the absolute
            // Limit instead of the percent.
            return cap.Limit * mul / 100;
        }

        /// <summary>
        /// Averages building positions weighted by width, skipping walls, traps and turrets, so
        /// wide buildings pull the center harder.
        /// </summary>
        public static FVector MassCenter(this DefenderBuilding[] buildings, Config.Config config)
        {
            FVector sum = new FVector();
            int count = 0;
            foreach (DefenderBuilding defenderBuilding in buildings)
            {
                BuildingDescription description = config.Building[defenderBuilding.DescriptionId];
                switch (description.SpecialType)
                {
                    case SpecialBuilding.Wall:
                    case SpecialBuilding.Trap:
                    case SpecialBuilding.TurretTesla:
                    case SpecialBuilding.TurretAir:
                    case SpecialBuilding.TurretCannon:
                    case SpecialBuilding.TurretMortar:
                    case SpecialBuilding.TurretSniper:
                    case SpecialBuilding.TurretSungun:
                        continue;
                }
                int bw = description.Width.ToInt();
                sum += defenderBuilding.Position * bw;
                count += bw;
            }
            // With no counted buildings the zero sum is returned instead of dividing by zero; a
            // total weight of 1 gives the same result as dividing.
            return count <= 1 ? sum : sum / count;
        }

        /// <summary>
        /// Each resource is first limited to cap and then spread by BuildingUtils.FillStorages over
        /// the storages that can hold it. The returned pairs are (index into buildings, amount).
        /// Resources with no positive amount leave the existing values untouched.
        /// </summary>
        public static void FillStorages(DefenderBuilding[] buildings, Config.Config config, int cap, Resources resources)
        {
            foreach (ResourceId resource in Resources.All)
            {
                int resValue = Math.Min(cap, resources[resource]);
                if (resValue <= 0)
                {
                    continue;
                }
                IEnumerable<KeyValuePair<int, int>> fill =
                    BuildingUtils.FillStorages(Depositories(buildings, config.Building, resource), resValue);
                foreach (KeyValuePair<int, int> kv in fill)
                {
                    buildings[kv.Key].Resources[resource] = kv.Value;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Entries are placed in the collection's enumeration order. Other methods write to
        /// result[building.Index], so that order must match each building's Index.
        /// </summary>
        private static DefenderBuilding[] InitBuildings(ICollection<Building> input)
        {
            int count = input.Count;
            DefenderBuilding[] result = new DefenderBuilding[count];
            int index = 0;
            DebugLog.Log.Info("init buildings.");
            foreach (Building building in input)
            {
                DefenderBuilding defenderBuilding = new DefenderBuilding
                {
                    DescriptionId = building.Description.Id,                
                    Level = building.Level,
                    Position = building.Position,
                    Rotation = building.Rotation
                };
                // Disarmed traps keep that state here; MakeBuildings clears it again in war.
                if (building is TrapBuilding && ((TrapBuilding) building).Disarmed)
                {
                    defenderBuilding.Flags |= DefenderBuildingFlags.Disarmed;
                }

                TowerBuilding towerBuilding = building as TowerBuilding;
                if (towerBuilding != null)
                {                    
                    defenderBuilding.Mode = towerBuilding.Mode;
                }

                HeroPlaceBuilding heroBuilding = building as HeroPlaceBuilding;
                if (heroBuilding != null)
                {
                    // Hero id goes in the low 8 bits and the hero level above them, so hero 3 at
                    // level 2 gives 3 + 512 = 515.
                    defenderBuilding.Mode = heroBuilding.Hero + (heroBuilding.HeroLevel << 8);
                    DebugLog.Log.Info("init buildings {0}", defenderBuilding.Mode);
                }

                result[index] = defenderBuilding;
                ++index;
            }
            return result;
        }

        private static void FillUnderConstruction(DefenderBuilding[] result, City input)
        {
            foreach (IWorker worker in input.Workers)
            {
                WorkerBuilding wb = worker as WorkerBuilding;
                if (wb != null)
                {
                    // Only workers that are WorkerBuilding mark a building, and they mark it
                    // through the building's Index in the city.
                    result[wb.Building.Index].Flags |= DefenderBuildingFlags.UnderConstruction;
                }
            }
        }

        /// <summary>
        /// Yields (index, capacity) in array order for each built storage (Level above 0) whose
        /// level can hold the given resource.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, int>> Depositories(this DefenderBuilding[] buildings,
            BuildingConfig buildingConfig, ResourceId resource)
        {
            for (int i = 0; i != buildings.Length; ++i)
            {
                if (buildings[i].Level <= 0)
                {
                    continue;
                }
                StorageLevel description =
                    buildingConfig[buildings[i].DescriptionId].Level(buildings[i].Level) as StorageLevel;
                if (description == null)
                {
                    continue;
                }
                int capacity = description.ResourceCapacity(resource);
                if (capacity > 0)
                {
                    yield return new KeyValuePair<int, int>(i, capacity);
                }
            }
        }

        private static void GetStorageCapAndMul(int hqLevel, Config.Config config, int levelDelta, out LootCap cap,
            out int mul)
        {
            RaidConfig rc = config.Raid;
            // Shifts the HQ gap by the config base and clamps it into the multiplier table. With
            // base -2 and a gap of 1 the index is 3, and any gap past the end of the table uses
            // its last entry.
            levelDelta -= rc.LootMultiplierBase;
            int[] muls = rc.LootMultipliers;
            mul = muls[Math.Max(0, Math.Min(muls.Length - 1, levelDelta))];
            cap = rc.LootCap(hqLevel);
        }

        private static void FillStorages(DefenderBuilding[] buildings, int hqLevel, Config.Config config,
            Resources resources, int levelDelta)
        {
            int raidPercent = GetStorageCapPercent(hqLevel, config, levelDelta);
            // Scales the resources by the raid percent and passes int.MaxValue, so the public
            // overload applies no extra cap.
            FillStorages(buildings, config, int.MaxValue, resources.MulDiv(raidPercent, 100));
        }

        private static void FillMines(DefenderBuilding[] result, City city, int div = 1)
        {
            int minesMul = GetMineCapPercent(city.Config);
            foreach (MineBuilding mineBuilding in city.Buildings.ConstructedBuildings<MineBuilding>())
            {
                // Loot is MineLootCap percent of what the mine holds, divided by div: 900
                // available at 50 percent with div 3 gives 900*50/300 = 150.
                int resValue = mineBuilding.UnderConstruction
                    ? 0
                    : mineBuilding.ResourceAvailable() * minesMul / (100 * div);
                // A mine that yields nothing keeps whatever value its entry already had.
                if (resValue == 0)
                {
                    continue;
                }
                result[mineBuilding.Index].Resources[mineBuilding.MineLevel.ProductionResource] = resValue;
            }
        }

        private static void FillMines(DefenderBuilding[] result, City city, Resources resources)
        {
            int minesMul = GetMineCapPercent(city.Config);
            // The first pass counts working mines per resource so the second pass can split the
            // amount evenly. Both passes skip the same mines, so the count is never zero for a
            // mine reached in the second pass.
            Resources minesCounter = new Resources();
            foreach (MineBuilding mineBuilding in city.Buildings.ConstructedBuildings<MineBuilding>())
            {
                if (!mineBuilding.UnderConstruction)
                {
                    ++minesCounter[mineBuilding.MineLevel.ProductionResource];
                }
            }

            foreach (var mineBuilding in city.Buildings.ConstructedBuildings<MineBuilding>())
            {
                if (!mineBuilding.UnderConstruction)
                {
                    ResourceId resId = mineBuilding.MineLevel.ProductionResource;
                    // 175 gold over 2 gold mines at 50 percent gives 175/2 = 87, then 87*50/100 =
                    // 43 per mine.
                    result[mineBuilding.Index].Resources[resId] = resources[resId] / minesCounter[resId] * minesMul /
                                                                  100;
                }
            }
        }

        private static void ResetDisarmed(DefenderBuilding[] result)
        {
            for (int i = 0; i < result.Length; ++i)
            {
                result[i].Flags &= ~DefenderBuildingFlags.Disarmed;
            }
        }

        #endregion
    }
}
