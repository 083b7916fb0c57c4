/*
 * Placement checks and weapon research helpers for a city. CheckLocation first validates the
 * rectangle against the map through CorrectLocation, then tests its row mask against an occupancy
 * grid, optionally treating a set of objects as removed. The research helpers derive the next
 * level to research from the learned level, the producing building and the laboratory's current
 * job, and combine these into max-level, can-upgrade and price answers.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public static class CityUtils
    {
        public static ChangeCityReply CheckLocation(BuildingConfig config, ulong[] usedMask, FRect rect,
                                                    IEnumerable<ICityObject> ignored, bool withBorder)
        {
            // withBorder selects HomeBaseBorder (2) or no border for the map edge test.
            return CheckLocation(config, usedMask, rect, ignored, withBorder ? HomeBaseBorder : 0);
        }
        
        public static ChangeCityReply CheckLocation(BuildingConfig config, ulong[] usedMask, FRect rect,
                                                    IEnumerable<ICityObject> ignored, int border)
        {
            // Reply values are combined as flags; the overlap test only runs when the position is
            // valid and on the map.
            var reply = CorrectLocation(config, rect, border);
            if (reply == ChangeCityReply.Success)
            {
                var r = rect.ObjectRect();
                if (ignored == null)
                {
                    for (var y = r.Y1; y != r.Y2; y++)
                    {
                        if ((usedMask[y] & r.Mask) != 0)
                        {
                            reply |= ChangeCityReply.Overlap;
                            break;
                        }
                    }
                }
                else
                {
                    // Scratch grid reused per thread; rows left from earlier calls are never read,
                    // because maskMask records which rows this call has written.
                    var mask = _ignoredMask ?? (_ignoredMask = new ulong[usedMask.Length]);
                    ulong maskMask = 0;
                    foreach (var o in ignored)
                    {
                        var or = o.ObjectRect();
                        for (var y = or.Y1; y != or.Y2; y++)
                        {
                            var bit = 1ul << y;
                            if ((maskMask & bit) == 0)
                            {
                                // The first touch of a row copies the used mask with this object's
                                // bits toggled by XOR, which clears them since the object sits in
                                // the grid; later objects in the same row toggle their bits in the
                                // copy, so ignored objects count as removed.
                                mask[y] = usedMask[y] ^ or.Mask;
                                maskMask ^= bit;
                            }
                            else
                                mask[y] ^= or.Mask;
                        }
                    }

                    // Rows touched by ignored objects are tested against the scratch copy and all
                    // others against the original grid; the first overlapping row adds Overlap and
                    // stops the scan.
                    for (var y = r.Y1; y != r.Y2; y++)
                    {
                        var bit = 1ul << y;
                        if ((maskMask & bit) != 0)
                        {
                            if ((mask[y] & r.Mask) != 0)
                            {
                                reply |= ChangeCityReply.Overlap;
                                break;
                            }
                        }
                        else
                        {
                            if ((usedMask[y] & r.Mask) != 0)
                            {
                                reply |= ChangeCityReply.Overlap;
                                break;
                            }
                        }
                    }
                }
            }

            return reply;
        }

        [ThreadStatic] private static ulong[] _ignoredMask;

        public static ChangeCityReply CorrectLocation(this BuildingConfig config, FRect rect)
        {
            return CorrectLocation(config, rect, HomeBaseBorder);
        }
        
        public static ChangeCityReply CorrectLocation(BuildingConfig config, FRect rect, int border)
        {
            var reply = ChangeCityReply.Success;
            // A rectangle whose left or top edge is not a whole tile is invalid; OutOfMap is
            // tested separately, so both flags can be set.
            if (!rect.X1.IsInt || !rect.Y1.IsInt)
                reply |= ChangeCityReply.InvalidPosition;
            if (config.OutOfMap(rect, border))
                reply |= ChangeCityReply.OutOfMap;
            return reply;
        }

        public const int HomeBaseBorder = 2;

        public static ResearchInfo GetActualResearchInfo(this City city, IWeaponDescription desc, Config.Config config)
        {
            // The next level to research is one above the learned level, plus one more if the
            // laboratory is running this weapon's research; e.g. learned 3 with that research
            // running gives level 5.
            var level = city.Research.LearnedLevel(desc.Type, desc.Id) + 1;
            var lab = city.Buildings.FindBySpecial(SpecialBuilding.Laboratory) as LaboratoryBuilding;
            if (lab != null)
            {
                if (lab.Busy && desc.Id == lab.ResearchId && desc.Type == lab.ResearchType)
                    level++;
            }
            return config.Research.Get(desc.Type, desc.Id, level);
        }

        public static int GetCurrentUpgradeLevel(this City city, IWeaponDescription desc)
        {
            var producer = desc.Producer;
            var producerLevel = desc.ProducerLevel;
            // Without the producing building at the required level the weapon counts as level 0,
            // whatever has been learned.
            if (!city.Buildings.HasBuilding(producer, producerLevel))
                return 0;

            var level = city.Research.LearnedLevel(desc.Type, desc.Id);
            return level;
        }

        public static int NeedUpgradeLabToLevel(this City city, IWeaponDescription desc, Config.Config config)
        {
            var curLevel = city.GetCurrentUpgradeLevel(desc);
            // Level 0 is treated as 1, and the level looked up is the one after it: 0 gives 2, 3
            // gives 4.
            if (curLevel == 0)
                curLevel++;
            curLevel++;
            var requiredLabLevel = config.Research.Get(desc.Type, desc.Id, curLevel).RequiredLaboratoryLevel;
            var lab = city.Buildings.ConstructedBuilding<LaboratoryBuilding>(requiredLabLevel);
            // Returns 0 when a constructed laboratory of the required level exists, otherwise the
            // laboratory level still needed.
            return lab != null ? 0 : requiredLabLevel;
        }

        public static int GetNextUpgradeLevel(this City city, IWeaponDescription desc)
        {
            var curLevel = city.GetCurrentUpgradeLevel(desc);
            // The running-research bump applies only when the producer is present, so an
            // unavailable weapon stays at 0.
            if (curLevel > 0)
            {
                var lab = city.Buildings.FindBySpecial(SpecialBuilding.Laboratory) as LaboratoryBuilding;
                if (lab != null)
                {
                    if (lab.Busy && desc.Id == lab.ResearchId && desc.Type == lab.ResearchType)
                        curLevel++;
                }
            }
            return curLevel;
        }
        
        public static bool IsMaxLevel(this City city, IWeaponDescription weapon, Config.Config config)
        {
            var curLevel = GetNextUpgradeLevel(city, weapon);
            // Maxed when the next level reaches the weapon's MaxLevel, or when the level after it
            // would need a laboratory above the laboratory's own maximum level.
            return curLevel >= weapon.MaxLevel ||
                   config.Research.Get(weapon.Type, weapon.Id, curLevel + 1).RequiredLaboratoryLevel >
                   config.Building[SpecialBuilding.Laboratory].MaxLevel;
        }

        public static bool CanUpgradeWeapon(this City city, WeaponType type, int id, Config.Config config)
        {
            var weapon = config.GetWeaponDescription(type, id);
            var curLevel = GetNextUpgradeLevel(city, weapon);
            var isMaxLevel = IsMaxLevel(city, weapon, config);
            // Needs an available weapon, room for another level and a laboratory good enough for
            // it.
            return curLevel > 0 && !isMaxLevel && NeedUpgradeLabToLevel(city, weapon, config) <= 0;
        }

        public static int FullResearchPrice(this City city, WeaponType type, int id, Config.Config config)
        {
            var desc = config.GetWeaponDescription(type, id);
            var info = city.GetActualResearchInfo(desc, config);
            var resTime = info.ResearchTime;
            var resCost = info.ResearchCost;
            // Sums the shop price of the research cost and the immediate-completion cost of the
            // research time.
            return config.Shop.ResourcePrice(resCost.Value, resCost.Resource, 1) +
                   config.Building.ImmediateCost(resTime, ImmediateType.Default, 1).Value;
        }
    }
}
