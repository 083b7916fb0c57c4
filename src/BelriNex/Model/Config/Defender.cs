/*
 * Describes a defending base as buildings, obstacles and clan units, and derives figures from it
 * against the building config. Several helpers look up each building's description and current
 * level in BuildingConfig and react to the level's runtime type: StorageLevel and MineLevel carry
 * the capacities that Capacity, FillResources and SumCapacities read. ToJson and FromJson
 * round-trip only the layout of buildings and obstacles, and PatchResources and UnpatchResources
 * scale building resources through one shared helper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct Defender
    {
        public UserInfo Info;
        public int HqLevel;
        public DefenderBuilding[] Buildings;
        public DefenderObstacle[] Obstacles;
        public Weapon[] ClanUnits;
        public int Rating;
        public int Level;
        public int FullGold, FullSteam;
        public bool RichGold, RichSteam;
        public int ClanWarPoints;

        /// <summary>
        /// Sums each building's current resources; a null Buildings array yields an empty
        /// Resources.
        /// </summary>
        public Resources TotalResources
        {
            get
            {
                var result = new Resources();
                if (Buildings != null)
                {
                    foreach (var building in Buildings)
                    {
                        result += building.Resources;
                    }
                }
                return result;
            }
        }

        public ObjectId Id
        {
            get { return Info.Id; }
        }

        /// <summary>
        /// Copies identity fields from Info, then scans the buildings once: the HQ sets HqLevel and
        /// each listed defence type ORs its own bit into HasDefenceFlags, so a base with a mortar
        /// and a tesla gets 1 | 16 = 17.
        /// </summary>
        public Victim MakeVictimForStat(BuildingConfig config)
        {
            var result = new Victim
                {
                    Id = Info.Id,
                    Rating = Info.Rating,
                    RichGold = RichGold,
                    RichSteam = RichSteam,
                    Level = Info.Level,
                    Clan = Info.Clan
                };
            // Each special building's description is fetched once before the loop, so the checks
            // inside compare description ids only.
            var hqDescription = config[SpecialBuilding.Hq];
            var mortarDefenceDescription = config[SpecialBuilding.TurretMortar];
            var airDefenceDescription = config[SpecialBuilding.TurretAir];
            var airSweeperDefenceDescription = config[SpecialBuilding.TurretAirSweeper];
            var teslaDefenceDescription = config[SpecialBuilding.TurretTesla];
            // Buildings must be non-null here; each building matches at most one branch of the
            // else-if chain, and a repeated type just sets the same bit again.
            for (var index = 0; index != Buildings.Length; ++index)
            {
                if (Buildings[index].DescriptionId == hqDescription.DescriptionId)
                {
                    result.HqLevel = Buildings[index].Level;
                }
                else if (Buildings[index].DescriptionId == mortarDefenceDescription.DescriptionId)
                {
                    result.HasDefenceFlags |= 1;
                }
                else if (Buildings[index].DescriptionId == airDefenceDescription.DescriptionId)
                {
                    result.HasDefenceFlags |= 2;
                }
                else if (Buildings[index].DescriptionId == airSweeperDefenceDescription.DescriptionId)
                {
                    result.HasDefenceFlags |= 8;
                }
                else if (Buildings[index].DescriptionId == teslaDefenceDescription.DescriptionId)
                {
                    result.HasDefenceFlags |= 16;
                }
            }
            return result;
        }

        /// <summary>
        /// Totals full storage capacity per resource at each building's current level; buildings
        /// whose level is not a StorageLevel add nothing.
        /// </summary>
        public Resources Capacity(BuildingConfig config)
        {
            var result = new Resources();
            foreach (var building in Buildings)
            {
                var description = config[building.DescriptionId];
                var storageLevel = description.Level(building.Level) as StorageLevel;
                if (storageLevel != null)
                {
                    foreach (ResourceCapacity level in storageLevel.Capacities)
                    {
                        result[level.Resource] += level.Capacity;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets storages to their full capacity and mines to theirs, overwriting rather than adding
        /// to what each building held; other buildings keep their resources.
        /// </summary>
        public void FillResources(BuildingConfig config)
        {
            foreach (var building in Buildings)
            {
                var description = config[building.DescriptionId];
                var storageLevel = description.Level(building.Level) as StorageLevel;
                if (storageLevel != null)
                {
                    foreach (ResourceCapacity level in storageLevel.Capacities)
                    {
                        building.Resources[level.Resource] = level.Capacity;
                    }
                }
                // A level that is neither a storage nor a mine is skipped by both casts.
                var mineLevel = description.Level(building.Level) as MineLevel;
                if (mineLevel != null)
                {
                    building.Resources[mineLevel.ProductionResource] = mineLevel.Capacity;
                }
            }
        }

        /// <summary>
        /// Emits positions as raw fixed-point values and rotation as its enum name; mode appears
        /// only when non-zero, and obstacles carry no level or mode.
        /// </summary>
        public Dictionary<string, object> ToJson()
        {
            Dictionary<string, object> root = new Dictionary<string, object>();
            List<Object> buildings = new List<object>();
            // Buildings and Obstacles must both be non-null; each entry becomes a dictionary of
            // plain values.
            foreach (var building in Buildings)
            {
                var b = new Dictionary<string, object>();
                b["id"] = building.DescriptionId;
                b["x"] = building.Position.X.RawValue;
                b["y"] = building.Position.Y.RawValue;
                b["rotation"] = building.Rotation.ToString();
                b["level"] = building.Level;
                if (building.Mode != 0)
                    b["mode"] = building.Mode;
                buildings.Add(b);
            }
            
           
            root["buildings"] = buildings;
            List<Object> obstacles = new List<object>();
            foreach (var building in Obstacles)
            {
                var b = new Dictionary<string, object>();
                b["id"] = building.DescriptionId;
                b["x"] = building.Position.X.RawValue;
                b["y"] = building.Position.Y.RawValue;
                b["rotation"] = building.Rotation.ToString();
                obstacles.Add(b);
            }
            root["obstacles"] = obstacles;
            return root;
        }

        /// <summary>
        /// Reverse of ToJson: a missing "mode" reads as 0, while a missing id, position, level or
        /// rotation throws KeyNotFoundException; Info, ClanUnits, resources and the other scalar
        /// fields stay at their defaults.
        /// </summary>
        public static Defender FromJson(IDictionary<string, object> root)
        {
            Defender result = new Defender();
            var buildingsJson = (IList<object>) root["buildings"];
            result.Buildings = new DefenderBuilding[buildingsJson.Count];
            int i = 0;
            foreach (var r in buildingsJson)
            {
                var building = (Dictionary<string, object>) r;
                // The raw integers written by ToJson go straight back into FVector, with its third
                // argument true.
                var x = Convert.ToInt32(building["x"]);
                var y = Convert.ToInt32(building["y"]);
                var buildingInfo = new DefenderBuilding
                    {
                        DescriptionId = Convert.ToInt32(building["id"]),
                        Level = Convert.ToInt32(building["level"]),
                        Mode = Convert.ToInt32(building.GetOrDefault("mode", 0)),
                        Rotation = EnumUtils.FromString<Rotation>((string) building["rotation"]),
                        Position = new FVector(x, y, true)
                    };

                result.Buildings[i] = buildingInfo;
                i += 1;
            }
            var obstaclesJson = (IList<object>)root["obstacles"];
            result.Obstacles = new DefenderObstacle[obstaclesJson.Count];
            i = 0;
            foreach (var r in obstaclesJson)
            {
                var building = (Dictionary<string, object>)r;
                var x = Convert.ToInt32(building["x"]);
                var y = Convert.ToInt32(building["y"]);
                var buildingInfo = new DefenderObstacle
                {
                    DescriptionId = Convert.ToInt32(building["id"]),
                    Rotation = EnumUtils.FromString<Rotation>((string)building["rotation"]),
                    Position = new FVector(x, y, true)
                };

                result.Obstacles[i] = buildingInfo;
                i += 1;
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format(
                "{{Info: {0}, HqLevel: {1}, Buildings: {2}, Obstacles: {3}, ClanUnits: {4}}}", Info, HqLevel,
                Output.Enumerable(Buildings), Output.Enumerable(Obstacles), Output.Enumerable(ClanUnits));
        }

        /// <summary>
        /// Patch calls the helper with (100, value) and Unpatch with (value, 100), swapping the
        /// factors: for value 50, Patch runs MulDiv(100, 50) and Unpatch MulDiv(50, 100).
        /// </summary>
        public void PatchResources(Config config, int value, bool onlyMines)
        {
            MulDivResources(config, 100, value, onlyMines);
        }

        public void UnpatchResources(Config config, int value, bool onlyMines)
        {
            MulDivResources(config, value, 100, onlyMines);
        }

        /// <summary>
        /// With onlyMines, a building counts as a mine when its level 1 is a MineLevel, whatever
        /// its current level; otherwise every building holding a positive total is scaled and empty
        /// ones are left alone.
        /// </summary>
        private void MulDivResources(Config config, int mul, int div, bool onlyMines)
        {
            if (onlyMines)
            {
                foreach (var b in Buildings)
                {
                    var bd = config.Building[b.DescriptionId];
                    if (bd.Level(1) is MineLevel)
                        b.Resources = b.Resources.MulDiv(mul, div);
                }
            }
            else
            {
                foreach (var b in Buildings)
                {
                    if (b.Resources.Total > 0)
                        b.Resources = b.Resources.MulDiv(mul, div);
                }
            }
        }

        /// <summary>
        /// Builds one "id: resources;" entry per building with a positive total, and returns an
        /// empty string when none holds any.
        /// </summary>
        public string ResourcesString()
        {
            var sb = new StringBuilder();
            foreach(var b in Buildings)
            {
                if (b.Resources.Total > 0)
                {
                    sb.Append(b.DescriptionId).Append(": ").Append(b.Resources).Append(";");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sums the capacity of gold and steam mines and storages at their current levels,
        /// resetting all four outputs first; any other building is ignored, and a level not of the
        /// cast type throws InvalidCastException.
        /// </summary>
        public void SumCapacities(Config config, out int goldStorages, out int goldMines, out int steamStorages,
                                 out int steamMines)
        {
            goldStorages = goldMines = steamStorages = steamMines = 0;
            var bLib = config.Building;
            foreach (var b in Buildings)
            {
                var bd = bLib[b.DescriptionId];
                if (bd.SpecialType == SpecialBuilding.GoldMine)
                    goldMines += ((MineLevel) bd.Level(b.Level)).Capacity;
                else if (bd.SpecialType == SpecialBuilding.SteamMine)
                    steamMines += ((MineLevel) bd.Level(b.Level)).Capacity;
                else if (bd.SpecialType == SpecialBuilding.GoldStorage)
                    goldStorages += ((StorageLevel) bd.Level(b.Level)).ResourceCapacity(ResourceId.Gold);
                else if (bd.SpecialType == SpecialBuilding.SteamStorage)
                    steamStorages += ((StorageLevel) bd.Level(b.Level)).ResourceCapacity(ResourceId.Steam);
            }
        }
    }
}
