/*
 * Small extension helpers for buildings: finding a building's worker and its remaining build time,
 * checking whether a boost is available and what it costs, and spreading a city's resource total
 * across its storages. They also map a fill fraction to a fill level and choose the level number
 * to display.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Model.User {
    public static class BuildingUtils {
        /// <summary>
        /// Asks the parent's worker list for this building; BuildTimeLeft treats a null result as
        /// no active worker.
        /// </summary>
        public static IWorker Worker(this Building building) {
            return building.Parent.Workers.Find(building);
        }

        public static TimeSpan BuildTimeLeft(this Building building) {
            var worker = building.Worker();
            // Returns a zero TimeSpan when no worker is assigned.
            return worker == null ? new TimeSpan() : worker.DurationLeft();
        }

        public static ChangeCityReply BoostAvailable(this Building building) {
            BoostConfig dummy;
            return BoostAvailable(building, out dummy);
        }

        /// <summary>
        /// A building that is not IBoostable gets a default config and NotAvailable. A boostable
        /// one whose configured cost is zero or less gets LowHq.
        /// </summary>
        public static ChangeCityReply BoostAvailable(this Building building, out BoostConfig config) {
            var boost = building as IBoostable;
            if (boost == null) {
                config = new BoostConfig();
                return ChangeCityReply.NotAvailable;
            }
            config = boost.Config;
            if (config.Cost.Value <= 0) {
                return ChangeCityReply.LowHq;
            }
            return ChangeCityReply.Success;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the building is not IBoostable. If the boost can
        /// be reused it is free and lasts the remaining BoostLeft; otherwise the config's cost and
        /// duration apply.
        /// </summary>
        public static KeyValuePair<Cost, TimeSpan> BoostInfo(this Building building) {
            var boost = (IBoostable) building;
            if (boost.Reuse()) {
                return new KeyValuePair<Cost, TimeSpan>(new Cost(), boost.BoostLeft);
            }
            var config = building.BoostConfig();
            return new KeyValuePair<Cost, TimeSpan>(config.Cost, config.Duration);
        }

        public static IEnumerable<KeyValuePair<int, int>> FillStorages(this City city, ResourceId resource) {
            var total = city.Resources.Value[resource];
            return city.Buildings.Depositories(resource).FillStorages(total);
        }

        /// <summary>
        /// Spreads the total evenly over storages sorted by rising capacity (Value), filling all of
        /// them equally until the smallest is full, then the rest. Example: capacities 10, 20, 30
        /// and total 35 give 10 to the first (35 - 30 = 5 left), then split 5 as 3 and 2 on top of
        /// 10, giving 10, 13, 12. If the total exceeds every capacity, each storage is returned at
        /// its capacity and the rest is dropped.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, int>> FillStorages(this IEnumerable<KeyValuePair<int, int>> storages, int total) {
            var buildings = new List<KeyValuePair<int, int>>(storages);
            buildings.Sort((lhs, rhs) => lhs.Value - rhs.Value);
            var prev = 0;
            for (var i = 0; i != buildings.Count; i++) {
                var count = buildings.Count - i;
                var prevStop = buildings[i].Value - prev;
                if (total <= prevStop*count) {
                    var add = total/count;
                    var rest = total - add*count;
                    // The first `rest` storages take one extra unit, so the integer remainder is
                    // not lost.
                    for (var j = 0; j != count; j++) {
                        buildings[i + j] = new KeyValuePair<int, int>(buildings[i + j].Key, prev + add + (j >= rest ? 0 : 1));
                    }
                    break;
                }
                total -= prevStop*count;
                prev = buildings[i].Value;
            }
            return buildings;
        }

        public static BuildingFill PercentToFill(this float percent) {
            // Thresholds are exclusive upper bounds: for example, 0.7 is Full and 0.9 or more is
            // Filled.
            if (percent < 0.05f) return BuildingFill.Empty;
            if (percent < 0.25f) return BuildingFill.Few;
            if (percent < 0.65f) return BuildingFill.Many;
            if (percent < 0.9f) return BuildingFill.Full;
            return BuildingFill.Filled;
        }

        /// <summary>
        /// Non-upgradable buildings and decorations show level 0.
        /// </summary>
        public static int DisplayLevel(this Building bld) {
            return bld.LevelDescription.Upgradable && bld.Description.SpecialType != SpecialBuilding.Decoration ?
                bld.Level : 0;
        }
    }
}
