/*
 * Picks a centre position for a new or moved city object, checking every candidate with
 * City.CheckLocation. FindPlaceForNewBuilding first ranks existing buildings with NeighbourRate
 * (same description, same theme or both resource themes, weakened by distance from the camera),
 * then tries the four sides of each one and takes the free spot nearest the camera. If no
 * neighbour works, it runs a spiral search around the camera and then a scan of the whole city
 * that prefers points near the HQ or the city centre. Two per-thread lists are reused as scratch
 * buffers: FindFreeClose fills _freeCloseResult and FromFreeCloseResult must read it before
 * another search on that thread overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.User {
    public static class BuildingPlacementUtils {
        /// <summary>
        /// Read in pairs as (dx, dy): +Y, -Y, +X, -X, so a loop stepping i by 2 visits the four
        /// sides.
        /// </summary>
        private static readonly int[] Offset4 = {0, 1, 0, -1, 1, 0, -1, 0};
        /// <summary>
        /// Scratch list for FindRandomFreePlace, cleared at the start of each call on the same
        /// thread.
        /// </summary>
        [ThreadStatic] private static List<FVector> _bestPoints;
        /// <summary>
        /// Filled by FindFreeClose and read by FromFreeCloseResult right after, on the same thread.
        /// </summary>
        [ThreadStatic] private static List<FVector> _freeCloseResult;

        /// <summary>
        /// Only a BuildingDescription gets the neighbour phase; other descriptions go straight to
        /// the spiral and random searches with rotation R0.
        /// </summary>
        public static FVector? FindPlaceForNewBuilding(this Buildings buildings, ICityObjectDescription description, FVector camera, Building selected) {
            var bdesc = description as BuildingDescription;
            if (bdesc != null) {
                // Ordered by falling rate, so the first neighbour with any free side wins, even if
                // a lower-rated neighbour is closer to the camera.
                var same = GoodNeigboursForBuilding(buildings, bdesc, selected, camera);
                foreach (var building in same) {
                    var free = FindFreeClose(buildings, building, bdesc, camera);
                    if (free != null) {
                        return free.Value;
                    }
                }
            }
            var r = buildings.City.FindNearFreePlace(description, Rotation.R0, camera, false, true);
            if (r == null) {
                r = buildings.City.FindRandomFreePlace(description, Rotation.R0);
            }
            return r;
        }

        /// <summary>
        /// Each side's centre is the neighbour's centre moved by half the sum of both sizes along
        /// one axis. For example, widths 3 and 2 give an X offset of 5/2 = 2.5, so the two
        /// rectangles touch.
        /// </summary>
        private static FVector? FindFreeClose(this Buildings buildings, Building bld, BuildingDescription desc, FVector camera) {
            var size = desc.Size(Rotation.R0);
            if (_freeCloseResult == null) _freeCloseResult = new List<FVector>();
            _freeCloseResult.Clear();
            for (var i = 0; i < Offset4.Length; i += 2) {
                var pos = bld.Position + new FVector(Offset4[i]*(bld.Size.Width + size.Width)/2, Offset4[i + 1]*(bld.Size.Height + size.Height)/2);
                var rect = FRect.FromCenterAndSize(pos, size);
                // If the new rectangle's corner lands on a whole number, the computed centre is
                // tested as it is.
                if (rect.X1.IsInt && rect.Y1.IsInt) {
                    var reply = buildings.City.CheckLocation(size, pos, Rotation.R0);
                    if (reply == ChangeCityReply.Success) {
                        _freeCloseResult.Add(pos);
                    }
                } else {
                    var n = pos;
                    // If the corner is not a whole number, the centre is moved by 128 raw units on
                    // each misaligned axis, first down and then up, and both candidates are
                    // tested.
                    if (!rect.X1.IsInt) {
                        n.X -= FInt.FromRaw(128);
                    }
                    if (!rect.Y1.IsInt) {
                        n.Y -= FInt.FromRaw(128);
                    }
                    if (buildings.City.CheckLocation(size, n) == ChangeCityReply.Success) {
                        _freeCloseResult.Add(n);
                    }
                    n = pos;
                    if (!rect.X1.IsInt) {
                        n.X += FInt.FromRaw(128);
                    }
                    if (!rect.Y1.IsInt) {
                        n.Y += FInt.FromRaw(128);
                    }
                    if (buildings.City.CheckLocation(size, n) == ChangeCityReply.Success) {
                        _freeCloseResult.Add(n);
                    }
                }
            }
            // A building can give up to eight candidates, because each misaligned side adds two.
            return FromFreeCloseResult(camera);
        }

        /// <summary>
        /// Returns null when no candidate was found; otherwise it sorts by SDistanceTo256 to the
        /// camera and returns the closest.
        /// </summary>
        private static FVector? FromFreeCloseResult(FVector camera) {
            if (_freeCloseResult.Count == 0) return null;
            _freeCloseResult.Sort((v1, v2) => v1.SDistanceTo256(camera).CompareTo(v2.SDistanceTo256(camera)));
            return _freeCloseResult[0];
        }

        /// <summary>
        /// Tries pos moved by size in each of the four directions and returns the first free one;
        /// pos itself is never tested.
        /// </summary>
        private static FVector? FindFreeClose(this City city, ICityObjectDescription description, FVector pos, int size = 1) {
            var fsize = description.Size(Rotation.R0);
            for (var i = 0; i < Offset4.Length; i += 2) {
                var p = pos + new FVector(Offset4[i]*size, Offset4[i + 1]*size);
                var reply = city.CheckLocation(fsize, p);
                if (reply == ChangeCityReply.Success) {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks spiral cells around pos and collects free centres. In nearest mode it stops early.
        /// It then returns a random choice among the up to six candidates closest to nearestToPos,
        /// which defaults to pos. If nothing fits, it falls back to FindRandomFreePlace.
        /// </summary>
        public static FVector? FindNearFreePlace(this City city, ICityObjectDescription description, Rotation rotation, FVector pos, bool placeClose = false, bool nearest = false, bool searchAll = false, bool withBorder = true, FVector? nearestToPos = null) {
            var size = description.Size(rotation);
            if (nearestToPos == null) {
                nearestToPos = pos;
            }
            if (placeClose) {
                var closePos = city.FindFreeClose(description, pos);
                if (closePos != null) return closePos;
            }
            // The budget counts every cell visited, not only free ones: 400 normally, or 100*100 =
            // 10000 with searchAll.
            var maxLength = 400;
            if (searchAll) {
                maxLength = 100*100;
            }
            var nearestPos = FVector.Zero;
            var result = new List<FVector>();
            foreach (var delta in Vector.IterateSpiral(pos.X.IntValue, pos.Y.IntValue, city.Config.Building.CitySize.WidthInt, city.Config.Building.CitySize.HeightInt)) {
                // Turns the spiral's cell into an offset from pos's integer cell and adds it to
                // the rounded pos.
                var sp = pos.Round() + new FVector(delta.X - pos.X.IntValue, delta.Y - pos.Y.IntValue);
                // Odd widths or heights move the centre by 128 raw units on that axis, so the
                // rectangle's edges line up the same way as for even sizes.
                if (size.WidthInt%2 == 1) {
                    sp += new FVector(128, 0, true);
                }
                if (size.HeightInt%2 == 1) {
                    sp += new FVector(0, 128, true);
                }
                var reply = city.CheckLocation(size, sp, rotation, null, withBorder);
                if (reply == ChangeCityReply.Success) {
                    // The first hit sets the reference. The search then stops at the first later
                    // hit whose max-axis distance from pos is greater than the first hit's.
                    if (nearest) {
                        if (nearestPos == FVector.Zero) {
                            nearestPos = sp;
                        } else {
                            var l1 = sp.SDistanceToMax(pos);
                            if (l1.IntValue > nearestPos.SDistanceToMax(pos).IntValue) break;
                        }
                    }
                    result.Add(sp);
                }
                if (--maxLength <= 0) break;
            }
            if (result.Count == 0) return FindRandomFreePlace(city, size, rotation);
            // Shuffling first varies which of several equally distant points end up in the first
            // six.
            result.Shuffle();
            result.Sort((p1, p2) => p1.SDistanceTo256(nearestToPos.Value) - p2.SDistanceTo256(nearestToPos.Value));
            var maxIndex = Math.Min(6, result.Count);
            // Random.Next(maxIndex) picks from the first min(6, count) sorted entries.
            return result[Random.Next(maxIndex)];
        }

        /// <summary>
        /// Scans every centre in steps of 1, from halfSize up to the city size minus halfSize.
        /// Without useDistance it keeps every free point. With useDistance it keeps only free
        /// points whose SDistanceTo the HQ (or the city centre when there is no HQ) is at least min
        /// squared and within 4 of the smallest accepted distance so far.
        /// </summary>
        public static FVector? FindRandomFreePlace(this City city, FSize fullSize, Rotation rotation, FInt min, bool useDistance = true) {
            var buildings = city.Buildings;
            var hq = buildings.Hq();
            var cs = buildings.Config.Building.CitySize;
            var center = hq == null ? FVector.FromSize(cs/2) : hq.Position;
            var halfSize = fullSize/2;
            var maxDist = (FInt) 20000;
            var pos = new FVector();
            var dx = (FInt) 1;
            var distDelta = (FInt) 4;
            var result = _bestPoints;
            if (result == null) {
                _bestPoints = result = new List<FVector>();
            } else {
                result.Clear();
            }
            // min is squared before it is compared with SDistanceTo results.
            min *= min;
            pos.X = halfSize.Width;
            while (pos.X < cs.Width - halfSize.Width) {
                pos.Y = halfSize.Height;
                while (pos.Y < cs.Height - halfSize.Height) {
                    var reply = city.CheckLocation(fullSize, pos, rotation);
                    if (reply == ChangeCityReply.Success) {
                        if (useDistance) {
                            var dist = center.SDistanceTo(pos);
                            if (dist <= maxDist && dist >= min) {
                                // Example: a first hit at 100 sets maxDist to 104. A later 103 is
                                // added, but maxDist stays 104. A later 50 sets maxDist to 54 and
                                // removes the points at 100 and 103.
                                dist += distDelta;
                                if (dist < maxDist) {
                                    maxDist = dist;
                                    result.RemoveWhere(c => center.SDistanceTo(c) > dist);
                                }
                                result.Add(pos);
                            }
                        } else {
                            result.Add(pos);
                        }
                    }
                    pos.Y += dx;
                }
                pos.X += dx;
            }
            // Returns null when nothing fit; otherwise a uniformly random kept point.
            return result.Count == 0 ? default(FVector?) : result[Random.Next(result.Count)];
        }

        public static FVector? FindRandomFreePlace(this City city, ICityObjectDescription description, Rotation rotation, bool useDistance = true) {
            return city.FindRandomFreePlace(description.Size(rotation), rotation, useDistance);
        }

        public static FVector? FindRandomFreePlace(this City city, FSize fullSize, Rotation rotation, bool useDistance = true) {
            // A min of 0 puts no lower limit on the distance from the centre.
            return city.FindRandomFreePlace(fullSize, rotation, new FInt(0), useDistance);
        }

        /// <summary>
        /// Returns the first free spot along the edges. It goes column by column, trying the top
        /// edge, then the bottom edge at height and at height - 1. Then it goes row by row for the
        /// left and right edges. The border check is off (false) for every test.
        /// </summary>
        public static FVector? FindFreePlaceOnBound(this City city, ICityObjectDescription desc, Rotation rotation) {
            var fs = desc.Size(rotation);
            var cs = city.Config.Building.CitySize;
            for (var i = 0; i < cs.WidthInt; i++) {
                var p = new FVector(i, 0) + fs/2;
                if (city.CheckLocation(fs, p, rotation, null, false) == ChangeCityReply.Success) {
                    return p;
                }
                p = new FVector(i, cs.HeightInt) - fs/2;
                if (city.CheckLocation(fs, p, rotation, null, false) == ChangeCityReply.Success) {
                    return p;
                }
                p = new FVector(i, cs.HeightInt - 1) - fs/2;
                if (city.CheckLocation(fs, p, rotation, null, false) == ChangeCityReply.Success) {
                    return p;
                }
            }
            for (var i = 0; i < cs.HeightInt; i++) {
                var p = new FVector(0, i) + fs/2;
                if (city.CheckLocation(fs, p, rotation, null, false) == ChangeCityReply.Success) {
                    return p;
                }
                p = new FVector(cs.WidthInt, i) - fs/2;
                if (city.CheckLocation(fs, p, rotation, null, false) == ChangeCityReply.Success) {
                    return p;
                }
                p = new FVector(cs.WidthInt - 1, i) - fs/2;
                if (city.CheckLocation(fs, p, rotation, null, false) == ChangeCityReply.Success) {
                    return p;
                }
            }
            return null;
        }

        public static bool IsResource(this BuildingTheme theme) {
            // Only Gold and Steam count as resource themes.
            return theme == global::BelriNex.Model.User.BuildingTheme.Gold || theme == global::BelriNex.Model.User.BuildingTheme.Steam;
        }

        /// <summary>
        /// Buildings with a zero rate are left out. The rest are sorted by falling rate, and
        /// NeighbourRate is computed again for each comparison.
        /// </summary>
        private static List<Building> GoodNeigboursForBuilding(this Buildings buildings, BuildingDescription bdesc, Building selected, FVector camera) {
            var r = buildings.Where(b => NeighbourRate(b, bdesc, camera) > 0).ToList();
            r.Sort((b1, b2) => NeighbourRate(b2, bdesc, camera).CompareTo(NeighbourRate(b1, bdesc, camera)));
            return r;
        }

        /// <summary>
        /// Base score: 100 for the same description, 60 for the same theme, 30 when both themes are
        /// resource themes, otherwise 0. It is scaled by 20/(20 + distance/256) with integer
        /// division. Example: a match at distance 2560 gives 100*20/30 = 66. A far 30-point match
        /// can drop to 0 and then falls out of the neighbour list.
        /// </summary>
        private static int NeighbourRate(Building b, BuildingDescription bdesc, FVector camera) {
            var result = 0;
            if (b.Description == bdesc) {
                result += 100;
            } else if (b.Description.BuildingTheme() == bdesc.BuildingTheme()) {
                result += 60;
            } else if (b.Description.BuildingTheme().IsResource() && bdesc.BuildingTheme().IsResource()) {
                result += 30;
            } else {
                return 0;
            }
            result = result*20/(20 + b.Position.DistanceTo256Bad(camera)/256);
            return result;
        }

        /// <summary>
        /// Gold mines and storages map to Gold, steam mines and storages to Steam, and factories,
        /// spell factories, camps and laboratories to Army. Every other SpecialType maps to Others.
        /// </summary>
        public static BuildingTheme BuildingTheme(this BuildingDescription bld) {
            switch (bld.SpecialType) {
                case SpecialBuilding.GoldMine:
                case SpecialBuilding.GoldStorage:
                    return global::BelriNex.Model.User.BuildingTheme.Gold;
                case SpecialBuilding.SteamMine:
                case SpecialBuilding.SteamStorage:
                    return global::BelriNex.Model.User.BuildingTheme.Steam;
                case SpecialBuilding.Factory:
                case SpecialBuilding.SpellFactory:
                case SpecialBuilding.Camp:
                case SpecialBuilding.Laboratory:
                    return global::BelriNex.Model.User.BuildingTheme.Army;
            }
            return global::BelriNex.Model.User.BuildingTheme.Others;
        }
    }
}
