/*
 * Stores a user's arrangement of city buildings as a list of centre positions and a sparse map of
 * per-building modes, both keyed by the building's index in the city. A slot whose X is negative
 * means the building is not placed; removing a building overwrites its slot instead of deleting
 * it, so later indexes stay aligned with `city.Buildings`. Most placement methods change only
 * buildings that `Moveable` accepts. `RemoveOnObstacles` checks the placed buildings against the
 * map bounds and an obstacle bitmask, and either reports the first failure or clears the failing
 * slots. `Levels` maps an experience total to a level by binary search over an ascending table of
 * thresholds.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    [Dto]
    public class Layout
    {
        /// <summary>
        /// Slot i holds the centre of the building with index i; (-1, -1) marks an unplaced
        /// building.
        /// </summary>
        [Version(1, 0)]
        public IList<FVector> Position;

        /// <summary>
        /// Building index to mode. A missing key means mode 0, so only non-zero modes need to be
        /// stored.
        /// </summary>
        [Version(2, 0)]
        public IDictionary<int, int> Modes;

        public Layout()
        {
            Position = new List<FVector>();
            Modes = new SortedList<int, int>();
        }

        /// <summary>
        /// The fields have no initializers, so they are null here and `CopyFrom` builds new
        /// collections from the source rather than sharing the source's collections.
        /// </summary>
        public Layout(Layout layout)
        {
            CopyFrom(layout);
        }

        public void Reset()
        {
            Position.Clear();
            Modes.Clear();
        }

        /// <summary>
        /// Only the position list is checked, so a layout that still holds modes but no positions
        /// counts as empty.
        /// </summary>
        public bool Empty()
        {
            return Position.Count == 0;
        }

        /// <summary>
        /// Existing collections are cleared and refilled so any outside reference to them sees the
        /// new contents; when they are null (as in the copy constructor), new ones are created
        /// instead.
        /// </summary>
        public void CopyFrom(Layout source)
        {
            if (Position != null)
            {
                Position.Clear();
                ((List<FVector>)Position).AddRange(source.Position);
            }
            else
            {
                Position = new List<FVector>(source.Position);
            }
            if (Modes != null)
            {
                Modes.Clear();
                Modes.AddAll(source.Modes);
            }
            else
            {
                Modes = new SortedList<int, int>(source.Modes);
            }
        }

        /// <summary>
        /// Both comparisons depend on order. Modes are compared in key order when both sides are
        /// sorted lists, as the constructors create them.
        /// </summary>
        public override bool Equals(object obj)
        {
            var layout = obj as Layout;
            return layout != null
                    && layout.Position.SequenceEqual(Position)
                    && layout.Modes.SequenceEqual(Modes);
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() + Modes.GetHashCode();
        }

        /// <summary>
        /// Only built buildings (level above 0) or buildings still under construction can be moved
        /// or removed from the layout; others keep their stored positions.
        /// </summary>
        public bool Moveable(Building bld)
        {
            return bld.Level > 0 || bld.UnderConstruction;
        }

        /// <summary>
        /// `Remove(int)` drops the mode only when the index falls inside the position list; this
        /// second call also clears a mode stored for an index past the end of the list.
        /// </summary>
        public void Remove(Building building)
        {
            Remove(building.Index);
            Modes.Remove(building.Index);
        }

        /// <summary>
        /// The slot is marked as unplaced instead of deleted, so the list keeps its length and
        /// every later index still matches its building. An index past the end is ignored.
        /// </summary>
        public void Remove(int idx)
        {
            if (idx >= Position.Count)
                return;
            Position[idx] = new FVector(-1, -1);
            Modes.Remove(idx);
        }

        public bool Positioned(Building building)
        {
            return Positioned(building.Index);
        }

        /// <summary>
        /// Placed means the slot exists and holds a non-negative X; indexes past the end of the
        /// list count as unplaced.
        /// </summary>
        public bool Positioned(int index)
        {
            return index < Position.Count && Position[index].X >= 0;
        }

        /// <summary>
        /// A null building, or one with no stored mode, gives mode 0.
        /// </summary>
        public int GetMode(Building building)
        {
            return building != null 
                    ? Modes.GetOrDefault(building.Index, 0)
                    : 0;
        }

        /// <summary>
        /// Returns the (-1, -1) unplaced marker for a null building or an index past the end of the
        /// list, so callers can treat both like an unplaced slot.
        /// </summary>
        public FVector GetPosition(Building building)
        {
            if (building != null)
            {
                int idx = building.Index;
                if (idx < Position.Count)
                    return Position[idx];
            }
            return new FVector(-1, -1);
        }

        /// <summary>
        /// Buildings that `Moveable` rejects are silently ignored. For a moveable building whose
        /// index is past the end, the list is first padded with unplaced markers: with Count 3 and
        /// index 5, slots 3, 4 and 5 are added and then slot 5 receives `pos`.
        /// </summary>
        public void SetPosition(Building building, FVector pos)
        {
            if (Moveable(building))
            {
                int idx = building.Index;
                while (idx >= Position.Count)
                    Position.Add(new FVector(-1, -1));
                Position[idx] = pos;
            }
        }

        /// <summary>
        /// Scans slots in index order and returns the first placed building whose rectangle,
        /// centred on its position and sized by the building, contains `p`. Where buildings
        /// overlap, the lower index wins; a point that hits nothing gives null.
        /// </summary>
        public Building At(City city, FVector p)
        {
            for (int i = 0; i != Position.Count; ++i)
                if (Position[i].X >= 0)
                {
                    Building type = city.Buildings[i];
                    FRect r = FRect.FromCenterAndSize(Position[i], type.Size);
                    if (r.Contains(p))
                        return type;
                }
            return null;
        }

        /// <summary>
        /// Unplaces every moveable building; buildings that `Moveable` rejects keep their
        /// positions.
        /// </summary>
        public void Clear(City city)
        {
            for (int i = 0; i != Position.Count; ++i)
            {
                if (Moveable(city.Buildings[i]))
                    Remove(i);
            }
        }

        /// <summary>
        /// Yields the buildings with no placed slot, including those whose index is past the end of
        /// the position list.
        /// </summary>
        public IEnumerable<Building> Left(IList<Building> buildings)
        {
            for (int i = 0; i != buildings.Count; ++i)
                if (i >= Position.Count || Position[i].X < 0)
                    yield return buildings[i];
        }

        /// <summary>
        /// Rebuilds the layout from the city's current state. Positions are appended in enumeration
        /// order, and a mode is added for every tower, including a mode of 0. `SortedList.Add`
        /// throws if the same index is added twice.
        /// </summary>
        public void CopyCity(City city)
        {
            Position.Clear();
            Modes.Clear();
            foreach (Building building in city.Buildings.Buildings)
            {
                Position.Add(building.Position);
                var tower = building as TowerBuilding;
                if (tower != null)
                {
                    Modes.Add(building.Index, tower.Mode);
                }
            }
        }

        /// <summary>
        /// With `doIt` false, this only checks and returns the first failure. Otherwise it unplaces
        /// each failing building and returns the kind of the last failure found, or Success.
        /// </summary>
        public ChangeCityReply RemoveOnObstacles(Config.Config config, City city, bool checkOverlap, bool doIt = true)
        {
            ulong[] buffer = null;
            if (checkOverlap)
            {
                // One `ulong` per row of the city height, filled first with the obstacles, so that
                // buildings can later be added to the same mask.
                buffer = new ulong[config.Building.CitySize.HeightInt];
                city.FillObstaclesMask(buffer);
            }
            var result = ChangeCityReply.Success;
            for (int i = 0; i != Position.Count; ++i)
            {
                FVector p = Position[i];
                if (p.X < 0)
                    continue;
                FSize size = city.Buildings[i].Size;
                // A non-zero result from `CorrectLocation` means the rectangle is not a valid map
                // location. Such a building is skipped before the mask step, so it never takes
                // space in the mask.
                if (CityUtils.CorrectLocation(config.Building, FRect.FromCenterAndSize(p, size)) != 0)
                {
                    result = ChangeCityReply.OutOfMap;
                    if (!doIt)
                        return result;
                    Remove(i);
                    continue;
                }
                // Each accepted building is added to the mask as it passes, so the mask catches
                // overlaps both with obstacles and with earlier layout buildings. When two
                // buildings collide, the one with the lower index keeps its place.
                if (checkOverlap && !CityObjectUtils.AddToMask(CityObjectUtils.ObjectRect(p, size), buffer))
                {
                    result = ChangeCityReply.Overlap;
                    if (!doIt)
                        return result;
                    Remove(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Shifts only placed, moveable buildings by (dx, dy); unplaced markers and fixed buildings
        /// stay where they are.
        /// </summary>
        public void Move(City city, int dx, int dy)
        {
            FVector d = new FVector(dx, dy, false);
            for (int i = 0; i < Position.Count; ++i)
            {
                if (Positioned(i) && Moveable(city.Buildings[i]))
                    Position[i] = Position[i] + d;
            }
        }

        /// <summary>
        /// Mode 0 is stored as a missing key, which keeps `Modes` sparse and matches the default
        /// that `GetMode` returns.
        /// </summary>
        public void ChangeMode(int idx, int mode)
        {
            if (mode == 0)
                Modes.Remove(idx);
            else
                Modes[idx] = mode;
        }
    }

    public static class Levels
    {
        /// <summary>
        /// Ascending thresholds, as `Array.BinarySearch` requires. `Exp2Level` depends on this
        /// order.
        /// </summary>
        public static readonly long[] Bounds = {
            0, 200, 2000, 7600, 20200, 42600, 78400, 131200, 204800, 303200,
            430800, 592000, 791200, 1033000, 1322600, 1664600, 2064200, 2526400, 3056800, 3660400,
            4343000, 5110000, 5967200, 6920200, 7975000, 9137400, 10413600, 11809800, 13331800, 14986000,
            16779000, 18716800, 20806200, 23053800, 25465800, 28049200, 30810800, 33757400, 36895600, 40232600,
            43775200, 47530800, 51506200, 55708800, 60145800, 64824200, 69751800, 74935800, 80383600, 86102600,
            92100600, 98385200, 104964000, 111844800, 119035200, 126543200, 134376400, 142543000, 151050800, 159907800,
            169122200, 178702000, 188655200, 198990200, 209715200, 220838200, 232368000, 244312600, 256680400, 269480200,
            282720000, 296408800, 310554800, 325166600, 340253200, 355823000, 371884800, 388447400, 405519600, 423110200,
            441228200, 459882200, 479081600, 498835000, 519151600, 540040600, 561510800, 583571600, 606232000, 629501200,
            653388800, 677903600, 703055000, 728852600, 755305800, 782423600, 810215800, 838691800, 867861000, 897733200,
            928317600, 959624200, 991662400, 1024442000, 1057972600, 1092264000, 1127326000, 1163168200, 1199800800, 1237233400,
            1275475800, 1314538200, 1354430400, 1395162400, 1436744200, 1479186000, 1522497600, 1566689200, 1611771000, 1657753000,
            1704645600, 1752459000, 1801203400, 1850888800, 1901526000, 1953125000, 2005696000, 2059249800, 2113796600, 2169347000,
            2225911200, 2283499800, 2342123200, 2401792200, 2462517400, 2524309200, 2587178200, 2651135200, 2716190800, 2782355600,
            2849640600, 2918056400, 2987613800, 3058323600, 3130196600, 3203243800, 3277475800, 3352903800, 3429538600, 3507391200,
            3586472600, 3666793600, 3748365600, 3831199400, 3915306000, 4000696800, 4087382800, 4175375000, 4264684800, 4355323400,
            4447301800, 4540631400, 4635323400, 4731389200, 4828840000, 4927687200, 5027942200, 5129616400, 5232721200, 5337268000,
            5443268200, 5550733200, 5659674800, 5770104400, 5882033400, 5995473400, 6110436200, 6226933200, 6344976200, 6464576600,
            6585746400, 6708497200, 6832840400, 6958788200, 7086352200, 7215544000, 7346375800, 7478859000, 7613005600, 7748827600,
            7886337000, 8025545200, 8166464600, 8309107000, 8453484400, 8599608800, 8747492200, 8897146600, 9048584000
        };

        /// <summary>
        /// An exact hit at index i gives level i + 1. A miss gives the insertion point through the
        /// bitwise complement. For example, exp 0 matches index 0 and gives level 1, exp 100 would
        /// be inserted at 1 and gives level 1, and exp 200 matches index 1 and gives level 2.
        /// Negative values give 0, and values above the last threshold give `Bounds.Length`.
        /// </summary>
        public static int Exp2Level(long exp)
        {
            int level = System.Array.BinarySearch(Bounds, exp);
            return level >= 0
                    ? level + 1
                    : ~level;
        }
    }
}
