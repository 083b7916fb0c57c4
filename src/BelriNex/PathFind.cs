/*
 * PickStats collects counters about target picking. PointsCollection keeps spawn points, a count
 * of points per building and the largest weight. Filter trims the points to a radius around a
 * position and always leaves at least one point.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;

namespace BelriNex
{
    namespace Model.Battle
    {
        using System.Collections.Generic;
        using System.Linq;

        [Dto]
        public struct PickStats
        {
            public int Skips, Upgrades, Keeps;
            public VictimType VictimType;

            // Debug info
            public int Tries, Blocked, Hard, NotCool, MuchReses;

            /// <summary>
            /// Only Skips, Upgrades and Keeps are summed. VictimType is taken from rhs, and the
            /// debug counters are left unchanged.
            /// </summary>
            public void Add(PickStats rhs)
            {
                Skips += rhs.Skips;
                Upgrades += rhs.Upgrades;
                Keeps += rhs.Keeps;
                VictimType = rhs.VictimType;
            }

            /// <summary>
            /// Prints only the debug counters.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Tries={0}, Blocked={1}, Hard={2}, NotCool={3}, MuchReses={4}", Tries, Blocked, Hard, NotCool, MuchReses);
            }
        }

        public class PointsCollection
        {
            public List<SpawnPointInfo> Points = new List<SpawnPointInfo>();
            private readonly Dictionary<int, int> _blds = new Dictionary<int, int>();

            /// <summary>
            /// Starts at 0, so points with weight 0 or less never raise it.
            /// </summary>
            public int MaxWeight
            {
                get;
                private set;
            }

            /// <summary>
            /// Indexed by position in Points, not by building id.
            /// </summary>
            public SpawnPointInfo this[int id]
            {
                get { return Points[id]; }
            }

            public int Count
            {
                get { return Points.Count; }
            }

            public int BuildingPoints(int bldId)
            {
                int result;
                // Buildings with no points give 0.
                return _blds.TryGetValue(bldId, out result) ? result : 0;
            }

            private void IncBld(int bldId)
            {
                if (_blds.ContainsKey(bldId))
                {
                    _blds[bldId] = _blds[bldId] + 1;
                }
                else
                {
                    _blds[bldId] = 1;
                }
            }

            public void Add(int bldId, Vector pos, int weight)
            {
                Points.Add(new SpawnPointInfo { Bld = bldId, Pos = pos, Weight = weight });
                IncBld(bldId);

                if (weight > MaxWeight)
                {
                    MaxWeight = weight;
                }
            }

            public List<Vector> Vectors()
            {
                return (from p in Points select p.Pos).ToList();
            }

            /// <summary>
            /// Walks Points backwards so that RemoveAt does not skip entries. Points whose squared
            /// distance to p exceeds distSqr are dropped, and the counts and MaxWeight are rebuilt
            /// from the rest. The closest point is tracked over all points, including the removed
            /// ones.
            /// </summary>
            public void Filter(Vector p, int distSqr)
            {
                MaxWeight = 0;
                _blds.Clear();

                var dist = int.MaxValue;
                var closestBldId = -1;

                for (var k = Points.Count - 1; k >= 0; k--)
                {
                    var d = (Points[k].Pos - p).SMagnitude;
                    if (d < dist)
                    {
                        dist = d;
                        closestBldId = Points[k].Bld;
                    }

                    if (d > distSqr)
                    {
                        Points.RemoveAt(k);
                    }
                    else
                    {
                        IncBld(Points[k].Bld);
                        if (Points[k].Weight > MaxWeight)
                        {
                            MaxWeight = Points[k].Weight;
                        }
                    }
                }

                // If nothing is left, one point at p with weight 1 is added for the closest
                // building. For example, points at squared distances 40 and 90 with distSqr 25
                // leave one point on the building at 40. With no points at all, the building id is
                // -1.
                if (Points.Count == 0)
                {
                    Add(closestBldId, p, 1);
                }
            }

            public override string ToString()
            {
                return string.Join(", ", (from p in Points select p.Pos.ToString()).ToArray());
            }
        }
    }
}
