   /*
    * Builds cost fields over the battle's cell grid and turns them into waypoint routes for units.
    * Wall placement writes building ids, pass weights and starting values into parallel PFMap
    * layers. The wave methods then spread costs outward, and MakePath runs a narrow search
    * downhill over Map from a unit's cell until it reaches zero-valued cells, keeping accumulated
    * cost in PathMap. MakeBackWay walks PathMap back from the chosen cell, cuts the route at the
    * wall nearest the start, and thins waypoints wherever IsBadLine finds a clear straight
    * segment. The wave loops share Front and _tempFront as a swapped pair, _dirs to limit which
    * neighbours a cell expands, and IterationsMap stamped with IterationCounter; InitFronts and
    * seeding Front must come before any wave call.
    */
   using Common.Geometry;
using Common.Nexus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelriNex.Model.Battle.pathf {
    public class NavigatorWave {
        /// <summary>
        /// Per-cell direction code 0..8 stored when a wave reaches the cell. It selects the row of
        /// Ofs or Ofs2 that the cell expands with next. Code 0, used by the start and by any cell
        /// since the last reset, expands in every allowed direction.
        /// </summary>
        private int[] _dirs;
        /// <summary>
        /// Second frontier buffer. Each wave pass swaps it with Front, reads the previous pass's
        /// cells from it and fills Front with the next ones.
        /// </summary>
        private Front _tempFront;
        /// <summary>
        /// Scratch list of building ids for AppendNear. It is created on first use and cleared on
        /// later calls.
        /// </summary>
        private List<int> tempList;
        /// <summary>
        /// Per-cell IterationCounter value from the pass in which the cell was last queued. A cell
        /// improved several times in one pass therefore enters the next front once.
        /// </summary>
        protected readonly int[] IterationsMap;
        protected readonly Battle Battle;
        protected Rect _bound;
        /// <summary>
        /// Per-cell building id written by PutWallData, with zero for no building. MakeBackWay
        /// reports negative ids as their absolute value.
        /// </summary>
        internal readonly PFMap BldIds;
        protected List<int> _bldPoints;
        protected Front Front;
        /// <summary>
        /// Grows by one per wave pass and is not reset by these methods, so a stamp from an earlier
        /// pass cannot match the current one.
        /// </summary>
        protected int IterationCounter;
        /// <summary>
        /// _firstTarget and _firstTargetW hold the building id and PathMap cost of the cheapest
        /// zero cell found by the current path search. The values -1 and int.MaxValue mean none has
        /// been found yet.
        /// </summary>
        private int _firstTarget;
        private int _firstTargetW;
        /// <summary>
        /// Cost accumulated from the unit's start cell during MakePath. int.MaxValue marks
        /// unreached cells and 0 marks the start, which is where MakeBackWay stops.
        /// </summary>
        protected PFMap PathMap;
        /// <summary>
        /// Per-cell pass weight written for wall cells. Any nonzero value blocks straight segments
        /// in IsBadLine, adds cost in the init and kamikaze waves, and affects diagonal moves.
        /// </summary>
        internal readonly PFMap Weights;
        private int _pathLimit;
        /// <summary>
        /// Distance-style field in which zero cells are goals. MakePath only steps to neighbours
        /// with a strictly smaller value.
        /// </summary>
        public PFMap Map;
        /// <summary>
        /// Per-cell id copied from the source cell in MakeMapInit, so each cell keeps the id of the
        /// wave that last lowered its value.
        /// </summary>
        public PFMap WaveIds;

        /// <summary>
        /// Eight neighbour offsets, paired by index with Ofsy and ordered row by row from top-left
        /// to bottom-right. Ofsx2 and Ofsy2 hold the four orthogonal ones.
        /// </summary>
        internal static readonly int[]  Ofsx =
                                     new int[]
                                     {-1, 0, 1, -1, 1, -1, 0, 1};

        internal static readonly int[]  Ofsy =
                                     new int[]
                                     {-1, -1, -1, 0, 0, 1, 1, 1};

        internal static readonly int[]  Ofsx2 = new int[] {0, -1, 1, 0};

        internal static readonly int[]  Ofsy2 = new int[] {-1, 0, 0, 1};

        /// <summary>
        /// Neighbour tables stored as flat triples (dx, dy, direction code). Codes 1..8 number the
        /// neighbours row by row, from (-1,-1)=1 to (1,1)=8. Row 0 lists all eight, and row k lists
        /// the five neighbours on the side of the move that reached the cell with code k. For
        /// example, row 2 (moved up) gives the three cells above plus left and right, so a wave
        /// never turns back on itself.
        /// </summary>
        internal static readonly int[][]  Ofs = new int[9][]
                                   {
                                       new int[] {-1, -1, 1, 0, -1, 2, 1, -1, 3, -1, 0, 4, 1, 0, 5, -1, 1, 6, 0, 1, 7, 1, 1, 8},
                                       new int[] {-1, -1, 1, 0, -1, 2, 1, -1, 3, -1, 0, 4, -1, 1, 6},
                                       new int[] {-1, -1, 1, 0, -1, 2, 1, -1, 3, -1, 0, 4, 1, 0, 5},
                                       new int[] {-1, -1, 1, 0, -1, 2, 1, -1, 3, 1, 0, 5, 1, 1, 8},
                                       new int[] {-1, -1, 1, 0, -1, 2, -1, 0, 4, -1, 1, 6, 0, 1, 7},
                                       new int[] {0, -1, 2, 1, -1, 3, 1, 0, 5, 0, 1, 7, 1, 1, 8},
                                       new int[] {-1, -1, 1, -1, 0, 4, -1, 1, 6, 0, 1, 7, 1, 1, 8},
                                       new int[] {-1, 0, 4, 1, 0, 5, -1, 1, 6, 0, 1, 7, 1, 1, 8},
                                       new int[] {1, -1, 3, 1, 0, 5, -1, 1, 6, 0, 1, 7, 1, 1, 8}
                                   };
        /// <summary>
        /// Orthogonal-only form of Ofs using the same codes. Row 0 gives all four neighbours, and
        /// straight moves keep forward plus both sides. Diagonal codes keep only the two orthogonal
        /// components, so row 1 (moved up-left) gives up and left.
        /// </summary>
        internal static readonly int[][] Ofs2 = new int[][]
                                         {
                                             new int[] {0, -1, 2, -1, 0, 4, 1, 0, 5, 0, 1, 7},
                                             new int[] {0, -1, 2, -1, 0, 4},
                                             new int[] {0, -1, 2, -1, 0, 4, 1, 0, 5},
                                             new int[] {0, -1, 2, 1, 0, 5},
                                             new int[] {0, -1, 2, -1, 0, 4, 0, 1, 7},
                                             new int[] {0, -1, 2, 1, 0, 5, 0, 1, 7},
                                             new int[] {-1, 0, 4, 0, 1, 7},
                                             new int[] {-1, 0, 4, 1, 0, 5, 0, 1, 7},
                                             new int[] {1, 0, 5, 0, 1, 7}
                                         };
        /// <summary>
        /// Indices of zero-valued Map cells reached by the current path search, at most five per
        /// building as counted in _bldZeroPoints.
        /// </summary>
        protected List<int> Zeroes = new List<int>();
        private Dictionary<int, int> _bldZeroPoints = new Dictionary<int, int>();
        /// <summary>
        /// Allocates every layer at the configured city size. _bound covers the whole map, so bound
        /// checks only reject cells beyond the map edge.
        /// </summary>
        protected NavigatorWave(Battle battle) {
            Battle = battle;
            Map = new PFMap(Battle.Config.Building.CitySize);
            WaveIds = new PFMap(Battle.Config.Building.CitySize);
            PathMap = new PFMap(Battle.Config.Building.CitySize);
            BldIds = new PFMap(Battle.Config.Building.CitySize);
            Weights = new PFMap(Battle.Config.Building.CitySize);
            _bound = Rect.FromCorners(0, 0, Map.W, Map.H);
            IterationsMap = new int[Map.Length];
            _dirs = new int[Map.Length];
        }

        /// <summary>
        /// Marks the cell at pos as a wall of building id with weight ww. When a wall stands two
        /// cells to the right or two rows below, it also fills the cell between them so spaced
        /// pieces join up. With fatUnit each side is also thickened: right and down when a wall
        /// lies two away or when that cell and its two flanking cells are weightless with no wall
        /// near the flanks; left and up only in the weightless case. A bound limits writes to cells
        /// whose local coordinates it contains.
        /// </summary>
        protected void FillWall(FVector pos, int ww, int mapadd, int id, Rect? bound = null, bool fatUnit = false) {
            var realW = Map.W;
            var tbo = Battle.Objs;
            if (bound != null) {
                var bldInd = BldIds.Pos2Index(pos);
                // ind follows each candidate cell so that bound is tested on the cell actually
                // written. The += and -= steps below move it right, down, left and up in turn.
                var ind = PFMap.FVector2Local(pos.X, pos.Y);
                if (bound.Value.Contains(ind))
                    PutWallData(bldInd, ww, mapadd, id);
                if (fatUnit) {
                    ind.X += 1;
                    {
                        // p2 is two cells to the right, and the cell written is the one between.
                        var p2 = bldInd + 1 + 1;
                        if (bound.Value.Contains(ind)) {
                            if (tbo.HasWall(p2) || (Weights[p2] == 0 && Weights[p2 - realW] == 0 && Weights[p2 + realW] == 0 && !tbo.HadWallNear(p2 - realW) && !tbo.HadWallNear(p2 + realW)))
                                PutWallData(bldInd + 1, ww, mapadd, id);
                        }
                    }
                    ind.X -= 1;
                    ind.Y += 1;
                    {
                        var p2 = bldInd + realW + realW;
                        if (bound.Value.Contains(ind)) {
                            if (tbo.HasWall(p2) || (Weights[p2] == 0 && Weights[p2 - 1] == 0 && Weights[p2 + 1] == 0 && !tbo.HadWallNear(p2 - 1) && !tbo.HadWallNear(p2 + 1)))
                                PutWallData(bldInd + realW, ww, mapadd, id);
                        }
                    }
                    ind.Y -= 1;
                    ind.X -= 1;
                    {
                        var p2 = bldInd - 1 - 1;
                        // Unlike right and down, the left and up sides are filled only when no
                        // wall stands two cells away and the free-space test passes.
                        if (!tbo.HasWall(p2) && bound.Value.Contains(ind) && (Weights[p2] == 0 && Weights[p2 - realW] == 0 && Weights[p2 + realW] == 0 && !tbo.HadWallNear(p2 - realW) && !tbo.HadWallNear(p2 + realW)))
                            PutWallData(bldInd - 1, ww, mapadd, id);
                    }
                    ind.X += 1;
                    ind.Y -= 1;
                    {
                        var p2 = bldInd - realW - realW;
                        if (!tbo.HasWall(p2) && bound.Value.Contains(ind) && (Weights[p2] == 0 && Weights[p2 - 1] == 0 && Weights[p2 + 1] == 0 && !tbo.HadWallNear(p2 - 1) && !tbo.HadWallNear(p2 + 1)))
                            PutWallData(bldInd - realW, ww, mapadd, id);
                    }
                } else {
                    // Without fatUnit only the right and down gaps are bridged, so a pair of
                    // pieces two apart is joined from the upper-left piece.
                    ind.X += 1;
                    if (tbo.HasWall(bldInd + 1 + 1) && bound.Value.Contains(ind))
                        PutWallData(bldInd + 1, ww, mapadd, id);
                    ind.X -= 1;
                    ind.Y += 1;
                    if (tbo.HasWall(bldInd + realW + realW) && bound.Value.Contains(ind))
                        PutWallData(bldInd + realW, ww, mapadd, id);
                }
            } else {
                // Same writes as the bounded branch, without any bound test.
                var bldInd = BldIds.Pos2Index(pos);
                PutWallData(bldInd, ww, mapadd, id);
                if (fatUnit) {
                    var p2 = bldInd + 1 + 1;
                    if (tbo.HasWall(p2) || (Weights[p2] == 0 && Weights[p2 - realW] == 0 && Weights[p2 + realW] == 0 && !tbo.HadWallNear(p2 - realW) && !tbo.HadWallNear(p2 + realW)))
                        PutWallData(bldInd + 1, ww, mapadd, id);
                    p2 = bldInd + realW + realW;
                    if (tbo.HasWall(p2) || (Weights[p2] == 0 && Weights[p2 - 1] == 0 && Weights[p2 + 1] == 0 && !tbo.HadWallNear(p2 - 1) && !tbo.HadWallNear(p2 + 1)))
                        PutWallData(bldInd + realW, ww, mapadd, id);

                    p2 = bldInd - 1 - 1;
                    if (!tbo.HasWall(p2) && (Weights[p2] == 0 && Weights[p2 - realW] == 0 && Weights[p2 + realW] == 0 && !tbo.HadWallNear(p2 - realW) && !tbo.HadWallNear(p2 + realW)))
                        PutWallData(bldInd - 1, ww, mapadd, id);
                    p2 = bldInd - realW - realW;
                    if (!tbo.HasWall(p2) && (Weights[p2] == 0 && Weights[p2 - 1] == 0 && Weights[p2 + 1] == 0 && !tbo.HadWallNear(p2 - 1) && !tbo.HadWallNear(p2 + 1)))
                        PutWallData(bldInd - realW, ww, mapadd, id);
                } else {
                    if (tbo.HasWall(bldInd + 1 + 1))
                        PutWallData(bldInd + 1, ww, mapadd, id);
                    if (tbo.HasWall(bldInd + realW + realW))
                        PutWallData(bldInd + realW, ww, mapadd, id);

                }
            }
        }

        /// <summary>
        /// Building id and weight are always overwritten. Map is seeded with ww + mapadd only when
        /// the cell holds zero, so a cell that already has a value keeps it. Example: ww 30 and
        /// mapadd 5 on a zero cell give Map 35.
        /// </summary>
        private void PutWallData(int ind, int ww, int mapadd, int id) {
            BldIds[ind] = id;
            Weights[ind] = ww;
            if (Map[ind] == 0)
                Map[ind] = ww + mapadd;
        }

        /// <summary>
        /// Read-only views of Map, WaveIds and PathMap through PFMap.Debug.
        /// </summary>
        public int DebugMapValue(int x, int y) {
            return Map.Debug(x, y);
        }

        public int DebugMapValue2(int x, int y) {
            return WaveIds.Debug(x, y);
        }

        public int DebugMapValue3(int x, int y) {
            return PathMap.Debug(x, y);
        }

        /// <summary>
        /// Fills result with waypoints from the start toward a zero cell of Map, and returns false
        /// only when the per-tick budget is spent and force is off. targetId is the building the
        /// route ends at, which is a wall met on the way if there is one. mainTargetId is the
        /// building owning the chosen zero cell, and targetZero is that cell's position. A true
        /// result with an empty list means no zero cell was reached within the limit.
        /// </summary>
        public bool MakePath(bool melee, bool first, FVector from, List<FVector> result, out int targetId,
                             out int mainTargetId, ref FVector targetZero, ref int pathMod, bool force) {
            // An out-of-range start only logs a warning, and the method carries on.
            var ind = Map.Pos2Index(from);
            if (ind < 0 || ind >= Map.Length)
                Battle.Log.Warn("ind out of bounds ind={0}, from={1}, id={2}", ind, from);
            mainTargetId = 0;
            targetZero = new FVector();
            targetId = 0;
            // The start is already on a zero cell: the route is the start point alone, the target
            // is the building under it, and no budget is used.
            if (Map[from] == 0) {
                result.Clear();
                result.Add(@from);
                targetZero = @from;
                targetId = BldIds[@from];
                mainTargetId = targetId;

                pathMod = Battle.Nav.Mod;
                return true;
            }
            // The check runs before the increment, so counts 0 through 10 still proceed, allowing
            // eleven unforced searches per tick. Forced searches neither wait nor count.
            if (Battle.Nav.PathsThisTick > 10 && !force)
                return false;
            pathMod = Battle.Nav.Mod;
            if (!force)
                Battle.Nav.PathsThisTick++;
            result.Clear();
            var fp = PFMap.FVector2Local(from.X, from.Y);
            var tz = PFMap.FVector2Local(targetZero.X, targetZero.Y);
            Zeroes.Clear();

            // Fronts must be set up before seeding. The wave starts from the single start cell
            // with PathMap 0 and every other cell at int.MaxValue.
            InitFronts();
            // make weights
            Front.Add(fp.X, fp.Y);
            PathMap.Fill(int.MaxValue);
            PathMap[from] = 0;
            // Allows a detour of up to 180 cost units: a neighbour is skipped once its accumulated
            // cost plus its own Map value reaches Map[from] + 180. Example: Map[from] 300 gives a
            // limit of 480, so a cell with Map 200 is accepted only while its PathMap cost stays
            // below 280.
            _pathLimit = Map[@from] + 180;
            _firstTarget = -1;
            _firstTargetW = int.MaxValue;
            _bldZeroPoints.Clear();
            // A first search keeps the front at 2 entries per pass and later searches at 10.
            MakeMapPath(first ? 2 : 10);

            if (Zeroes.Count == 0)
                return true;
            // When first is set or the cheapest zero cost is below 4, only zero cells of the
            // cheapest building stay candidates.
            if (first || _firstTargetW < 4) {
                Zeroes.RemoveAll(p => BldIds[p] != _firstTarget);
            }
            // Uses the cell at tz if it is among the candidates, otherwise a random candidate
            // drawn from the battle's random source.
            var ii = tz.X + tz.Y * Map.W;
            if (!Zeroes.Contains(ii))
                ii = Zeroes[Battle.Random.Next(Zeroes.Count)];

            targetZero = Map.Index2Pos(ii);
            mainTargetId = BldIds[ii];
            FVector? realDestPoint = null;
            // Melee units aim at the closest point of the target object to a spot jittered around
            // the zero cell. That point becomes the last waypoint unless the route is cut at a
            // wall.
            if (melee) {
                var dObj = Battle.Objs.Find(mainTargetId);
                realDestPoint = TargetingBehaviour.GetClosestPoint(targetZero.Rand(FInt.FromRaw(80), Battle.Random), dObj, true);
            }

            // MakeBackWay returns the route in start-to-end order, and its first waypoint is then
            // overwritten with the exact start position.
            MakeBackWay(ii, realDestPoint, PathMap, out targetId, result);
            result[0] = @from;
            return true;
        }

        /// <summary>
        /// Fetches both frontier buffers with room for four entries per map cell.
        /// </summary>
        protected void InitFronts() {
            Front = Model.Battle.pathf.Front.Get(Map.Length * 4);
            _tempFront = Model.Battle.pathf.Front.GetTemp(Map.Length * 4);
        }

        /// <summary>
        /// Walks map from finalInd back toward the start through PrevPoint, collecting cell
        /// positions end first, and stops when map is no longer positive. Each time it passes a
        /// cell with positive map and nonzero weight, it drops everything collected so far and
        /// retargets to that cell's building. The finished route therefore runs from the start only
        /// as far as the wall closest to it. Points are thinned in groups of seven with IsBadLine
        /// and then reversed.
        /// </summary>
        protected List<FVector> MakeBackWay(int finalInd, FVector? realDestPoint, PFMap map, out int targetId, List<FVector> result) {
            var ind = finalInd;
            targetId = BldIds[ind];
            if (realDestPoint != null)
                result.Add(realDestPoint.Value);
            result.Add(map.Index2Pos(ind));
            var start = 0;
            var iter = 0;
            do {
                // Stops after 10001 steps so a cycle in the predecessor chain cannot run forever;
                // it logs, notifies OnErrorCallback and keeps the partial route.
                if (iter++ > 10000) {                    
                    DebugLog.Log.Error("possible endless loop in battle {0}", Battle.Id);
                    if (Battle.OnErrorCallback != null)
                        Battle.OnErrorCallback();
                    break;
                }
                ind = map.PrevPoint(ind, true);
                // A negative PrevPoint result means there is no predecessor, and the walk ends
                // with what it has.
                if (ind < 0) {
                    DebugLog.Log.Error("no prev point in battle {0}", Battle.Id);

                    break;
                }
                if (map[ind] > 0 && Weights[ind] > 0) {
                    result.Clear();
                    targetId = BldIds[ind];
                }
                var pos = map.Index2Pos(ind);
                result.Add(pos);
                // Every seven points after start, the code tries to replace the run with straight
                // segments. Example: P0..P6 with a clear line from P0 to P6 shrink to P0 and P6.
                // If that line is blocked, P4 and P5 go when P3 to P6 is clear, and P1 and P2 go
                // when P0 to P3 is clear. The later removal runs first so the lower indices stay
                // valid.
                if (result.Count - start == 7) {
                    var prevPos = result[start];
                    if (IsBadLine(prevPos.X, prevPos.Y, pos.X, pos.Y, FInt.FromRaw(64))) {
                        var prevPos2 = result[start + 3];
                        if (!IsBadLine(prevPos2.X, prevPos2.Y, pos.X, pos.Y, FInt.FromRaw(64)))
                            result.RemoveRange(start + 4, 2);
                        if (!IsBadLine(prevPos.X, prevPos.Y, prevPos2.X, prevPos2.Y, FInt.FromRaw(64)))
                            result.RemoveRange(start + 1, 2);
                    } else {
                        result.RemoveRange(start + 1, 5);
                    }
                    // The last kept point starts the next group, so neighbouring groups share an
                    // end point.
                    start = result.Count - 1;
                }
                // More than 500 points is treated as a runaway walk: the code logs the whole list,
                // notifies OnErrorCallback and stops.
                if (result.Count > 500) {
                    DebugLog.Log.Error("too long way searching in battle {0} {1}, full list {2}, fin ind {3}, realDP {4}"
                      , Battle.Id, result[result.Count - 1], string.Join(", ", result.Select(v => v.ToString()).ToArray()), finalInd, realDestPoint != null ? realDestPoint.ToString() : "null");
                    if (Battle.OnErrorCallback != null)
                        Battle.OnErrorCallback();
                    break;
                }
            } while (map[ind] > 0);
            // The last partial group, if it has at least one middle point, collapses to its two
            // ends when the line between them is clear.
            if (result.Count - start > 2) {
                var startPos = result[start];
                var endPos = result[result.Count - 1];
                if (!IsBadLine(startPos.X, startPos.Y, endPos.X, endPos.Y, FInt.FromRaw(64))) {
                    result.RemoveRange(start + 1, result.Count - 1 - start - 1);
                }
            }
            result.ReverseList();
            // Negative stored ids are returned as their absolute value.
            if (targetId < 0)
                targetId = -targetId;
            return result;
        }

        /// <summary>
        /// Callback for each neighbour step. p and np are the source and neighbour indices, nx and
        /// ny the neighbour's coordinates, a the step cost, and dir the direction code to store for
        /// np.
        /// </summary>
        protected delegate void MakeMapInnerFunc(int p, int np, int nx, int ny, int a, int dir);

        /// <summary>
        /// Generic wave loop that walks neighbours like the specialised loops below and passes each
        /// allowed step to innerFunc, which decides whether to update and queue the cell. The front
        /// is trimmed only when the smaller of sortLimit and frontLimit is below 10.
        /// </summary>
        protected void MakeMap(MakeMapInnerFunc innerFunc, int frontLimit, int sortLimit = 10000) {
            ArrayUtils.Fill(IterationsMap, 0);
            ArrayUtils.Fill(_dirs, 0);
            var w = Map.W;
            var limit = Math.Min(sortLimit, frontLimit);
            var minLen = -1;
            var iters = 0;
            var xs = 0;
            var xl = _bound.X1;
            var xr = _bound.X2;
            var yt = _bound.Y1;
            var yb = _bound.Y2;
            var ww = Weights._map;
            // Each pass swaps the buffers, so _tempFront holds the cells queued in the last pass
            // and Front collects the next. The loop ends when a pass queues nothing.
            while (Front.Size() > 0) {
                var tf = _tempFront;
                _tempFront = Front;
                Front = tf;
                Front.Clear();

                iters++;
                IterationCounter++;
                var adata = _tempFront._data;
                var apos = _tempFront._pos;
                for (var i = 0; i < apos; i++) {
                    var vec = adata[i];
                    // Cells are packed with x in the low eight bits and y above them, so this
                    // decoding needs x to stay below 256.
                    var x = vec & 0xff;
                    var y = vec >> 8;
                    var p = x + y * w;
                    var rotm = _dirs[p];
                    // Only cells on the bound's edge need neighbour range checks, because interior
                    // cells cannot step outside it.
                    var left = x == xl || y == yt || x == xr - 1 || y == yb - 1;
                    int[] ofs;
                    // Cells near a wall expand in eight directions, and other cells expand only
                    // orthogonally.
                    if (Battle.Objs.HadWallNear(p))
                        ofs = Ofs[rotm];
                    else
                        ofs = Ofs2[rotm];
                    var cnt = ofs.Length;
                    for (var j = 0; j < cnt; j += 3) {
                        var xo = ofs[j];
                        var yo = ofs[j+1];
                        var rotm2 = ofs[j+2];
                        var nx = x + xo;
                        var ny = y + yo;
                        if (left && (xl > nx || yt > ny || xr <= nx || yb <= ny))
                            continue;
                        var yofs = yo * w;
                        int a;
                        // A diagonal step is skipped when exactly one of the two orthogonal cells
                        // it passes has a weight. It costs 14 when both are free, close to 10
                        // times the square root of two, and 20 when both are weighted. Straight
                        // steps cost 10.
                        if (xo * yo != 0) {
                            var na = ww[p + xo] == 0;
                            if (na ^ ww[p + yofs] == 0) 
                                continue;
                            a = na ? 14 : 20;
                        } else
                            a = 10;
                        var np = p + xo + yofs;
                        innerFunc(p, np, nx, ny, a, rotm2);
                        xs++;
                    }

                }
                if (limit < 10 && Front.Size() > limit) {
                    Front.Sort();
                    Front.Trim(limit);
                }
                if (minLen < 0)
                    minLen = Front.Size();
            }
        }

        /// <summary>
        /// Relaxes Map outward from the seeded front by adding the step cost and the neighbour's
        /// weight to the source value. A neighbour whose new value reaches 10000 is lowered but
        /// never queued, so the wave stops at heavily weighted cells; if that value is also under
        /// 100000, its index is added to _bldPoints. Example: a cell at 40 with an orthogonal
        /// neighbour of weight 9990 gives 10040, which is recorded but not expanded.
        /// </summary>
        protected void MakeMapKamikadzee() {
            ArrayUtils.Fill(IterationsMap, 0);
            ArrayUtils.Fill(_dirs, 0);
            var w = Map.W;
            var iters = 0;
            var xs = 0;
            var xl = _bound.X1;
            var xr = _bound.X2;
            var yt = _bound.Y1;
            var yb = _bound.Y2;
            var ww = Weights._map;
            var wm = Map._map;
            const int b1 = 10000;
            const int b2 = 100000;

            while (Front.Size() > 0) {
                var tf = _tempFront;
                _tempFront = Front;
                Front = tf;
                Front.Clear();


                iters++;
                IterationCounter++;
                var adata = _tempFront._data;
                var apos = _tempFront._pos;
                for (var i = 0; i < apos; i++) {
                    var vec = adata[i];
                    var x = vec & 0xff;
                    var y = vec >> 8;
                    var p = x + y * w;
                    var rotm = _dirs[p];
                    var left = x == xl || y == yt || x == xr - 1 || y == yb - 1;
                    var path = wm[p];
                    int[] ofs;
                    if (Battle.Objs.HadWallNear(p))
                        ofs = Ofs[rotm];
                    else
                        ofs = Ofs2[rotm];
                    var cnt = ofs.Length;
                    for (var j = 0; j < cnt; j += 3) {
                        var xo = ofs[j];
                        var yo = ofs[j + 1];
                        var rotm2 = ofs[j + 2];
                        var nx = x + xo;
                        var ny = y + yo;
                        if (left && (xl > nx || yt > ny || xr <= nx || yb <= ny))
                            continue;
                        var yofs = yo * w;
                        int a;
                        if (xo * yo != 0) {
                            var na = ww[p + xo] == 0;
                            if (na ^ ww[p + yofs] == 0)
                                continue;
                            a = na ? 14 : 20;
                        } else
                            a = 10;
                        var np = p + xo + yofs;
                        var al = path + a + ww[np];
                        if (al >= b1) {
                            if (wm[np] > al) {
                                if (al < b2) { //hadn't propagated into kamicadze mode in past
                                    _bldPoints.Add(np);
                                }
                                wm[np] = al;
                            }
                        } else if (wm[np] > al) {
                            wm[np] = al;
                            _dirs[np] = rotm2;
                            if (IterationsMap[np] != IterationCounter) {
                                Front.Add(nx, ny);
                                IterationsMap[np] = IterationCounter;
                            }
                        }
                        xs++;
                    }
                }
            }
        }

        /// <summary>
        /// Same relaxation as the inner loop of MakeMapKamikadzee, written one step at a time
        /// against the PFMap indexers.
        /// </summary>
        private void MapMakerKamikadzee(int p, int np, int nx, int ny, int a, int dir, int id) {
            var al = Map[p] + a + Weights[np];
            if (al >= 10000) {
                if (Map[np] > al) {
                    if (al < 100000) { //hadn't propagated into kamicadze mode in past
                        _bldPoints.Add(nx + ny * Map.W);
                    }
                    Map[np] = al;
                }
            } else if (Map[np] > al) {
                Map[np] = al;
                _dirs[np] = dir;
                if (IterationsMap[np] != IterationCounter) {
                    Front.Add(nx, ny);
                    IterationsMap[np] = IterationCounter;
                }
            }

        }

        /// <summary>
        /// Narrow search from the seeded start that only moves downhill in Map while accumulating
        /// cost in PathMap. A step costs the larger of the drop in Map and the geometric step cost,
        /// so the search follows Map's slope but never pays less than the distance walked. Zero
        /// cells reached for the first time become candidate ends and are not expanded. After each
        /// pass the front, whose entries carry their Map value, is sorted and cut to frontLimit
        /// entries.
        /// </summary>
        protected void MakeMapPath(int frontLimit) {
            ArrayUtils.Fill(IterationsMap, 0);
            ArrayUtils.Fill(_dirs, 0);
            var w = Map.W;
            var iters = 0;
            var xl = _bound.X1;
            var xr = _bound.X2;
            var yt = _bound.Y1;
            var yb = _bound.Y2;
            var ww = Weights._map;
            var wm = Map._map;

            var pi = PathMap._map;
            while (Front.Size() > 0) {
                var tf = _tempFront;
                _tempFront = Front;
                Front = tf;
                Front.Clear();

                iters++;
                IterationCounter++;
                var adata = _tempFront._data;
                var apos = _tempFront._pos;
                for (var i = 0; i < apos; i++) {
                    var vec = adata[i];
                    var x = vec & 0xff;
                    var y = vec >> 8;
                    var p = x + y * w;
                    var rotm = _dirs[p];
                    var left = x == xl || y == yt || x == xr - 1 || y == yb - 1;
                    var path = pi[p];
                    var wml = wm[p];
                    int[] ofs;
                    // Eight-way moves are also allowed where Map is below 50, not only near walls.
                    if (wml < 50 || Battle.Objs.HadWallNear(p))
                        ofs = Ofs[rotm];
                    else
                        ofs = Ofs2[rotm];
                    var cnt = ofs.Length;
                    for (var j = 0; j < cnt; j += 3) {
                        var xo = ofs[j];
                        var yo = ofs[j + 1];
                        var nx = x + xo;
                        var ny = y + yo;
                        if (left && (xl > nx || yt > ny || xr <= nx || yb <= ny))
                            continue;
                        var yofs = yo * w;
                        int a;
                        if (xo * yo != 0) {
                            var na = ww[p + xo] == 0;
                            if (na ^ ww[p + yofs] == 0)
                                continue;
                            a = na ? 14 : 20;
                        } else
                            a = 10;
                        var np = p + xo + yofs;


                        // Example: with Map[p] at 100, an orthogonal neighbour at 60 drops by 40
                        // and costs 40, while a diagonal neighbour at 95 drops by 5 but costs 14.
                        // Neighbours that are not lower are skipped, so the search cannot climb.
                        var al = wm[np];
                        var dal = wml - al;
                        if (dal <= 0)
                            continue;
                        var ndal = Math.Max(dal, a);
                        var adal = path + ndal;
                        var apnp = pi[np];
                        // The neighbour must get a cheaper cost, and that cost plus its remaining
                        // Map value must stay under _pathLimit.
                        if (adal >= apnp || adal >= _pathLimit - al)
                            continue;

                        var wz = al == 0;
                        // A zero cell is recorded the first time it is reached, while its
                        // building's counter from Increase is at most 5. The cheapest recorded
                        // cell is remembered for MakePath.
                        if (wz && apnp == int.MaxValue) {
                            var id = BldIds[np];
                            if (_bldZeroPoints.Increase(id, 1) <= 5) {
                                Zeroes.Add(np);
                                if (_firstTargetW > adal) {
                                    _firstTarget = id;
                                    _firstTargetW = adal;
                                }
                            }
                        }
                        // PathMap and the direction are stored for zero cells too, so MakeBackWay
                        // can walk back from them.
                        pi[np] = adal;

                        _dirs[np] = ofs[j + 2];
                        // Zero cells are ends and are never expanded. Other cells are queued once
                        // per pass with their Map value as priority.
                        if (wz || IterationsMap[np] == IterationCounter)
                            continue;

                        Front.Add(nx, ny, al);
                        IterationsMap[np] = IterationCounter;

                    }

                }
                if (Front.Size() > frontLimit) {
                    Front.Sort();
                    Front.Trim(frontLimit);
                }
            }
        }
        /// <summary>
        /// Spreads Map outward from the seeded front for at most limit passes. A neighbour takes
        /// the source value plus the step cost plus its own positive weight, but only if that is
        /// lower than its current value. WaveIds copies the source's id at the same time. Improved
        /// cells are queued again, so values keep falling until a pass changes nothing or the limit
        /// is reached. Example: a source at 30 with an orthogonal neighbour of weight 5 gives 45.
        /// </summary>
        protected void MakeMapInit(int limit = int.MaxValue) {
            ArrayUtils.Fill(IterationsMap, 0);
            ArrayUtils.Fill(_dirs, 0);
            var w = Map.W;
            var iters = 0;
            var xs = 0;
            var xl = _bound.X1;
            var xr = _bound.X2;
            var yt = _bound.Y1;
            var yb = _bound.Y2;
            var ww = Weights._map;
            var wm = Map._map;
            var wi = WaveIds._map;
            while (Front.Size() > 0 && iters < limit) {
                var tf = _tempFront;
                _tempFront = Front;
                Front = tf;
                Front.Clear();
                
                iters++;
                IterationCounter++;
                var adata = _tempFront._data;
                var apos = _tempFront._pos;
                for (var i = 0; i < apos; i++) {
                    var vec = adata[i];
                    var x = vec & 0xff;
                    var y = vec >> 8;
                    var p = x + y * w;
                    var rotm = _dirs[p];
                    var left = x == xl || y == yt || x == xr - 1 || y == yb - 1;
                    var pe = wi[p];
                    var pe2 = wm[p];
                    int[] ofs;
                    if (Battle.Objs.HadWallNear(p))
                        ofs = Ofs[rotm];
                    else
                        ofs = Ofs2[rotm];
                    var cnt = ofs.Length;
                    for (var j = 0; j < cnt; j += 3) {
                        var xo = ofs[j];
                        var yo = ofs[j + 1];
                        var nx = x + xo;
                        var ny = y + yo;
                        if (left && (xl > nx || yt > ny || xr <= nx || yb <= ny))
                            continue;
                        var yofs = yo * w;
                        int a;
                        if (xo * yo != 0) {
                            var na = ww[p + xo] == 0;
                            if (na ^ ww[p + yofs] == 0)
                                continue;
                            a = na ? 14 : 20;
                        } else
                            a = 10;
                        var np = p + xo + yofs;
                        var wwp = ww[np];
                        if (wwp > 0)
                            a += wwp;
                        a += pe2;
                        var apnp = wm[np];
                        if (apnp <= a) 
                            continue;
                        wm[np] = a;
                        wi[np] = pe;
                        _dirs[np] = ofs[j + 2];
                        if (IterationsMap[np] != IterationCounter) {
                            Front.Add(nx, ny);
                            IterationsMap[np] = IterationCounter;
                        }
                        xs++;
                    }
                }
            }
        }

        /// <summary>
        /// One-step form of MakeMapInit's relaxation against the PFMap indexers, without the
        /// WaveIds copy.
        /// </summary>
        private void MapInitFunc(int p, int np, int nx, int ny, int a, int dir, int id) {
            var wwp = Weights[np];
            if (wwp > 0)
                a += wwp;
            var al = Map[p] + a;
            var apnp = Map[np];
            if (apnp <= al)
                return;
            Map[np] = al;
            _dirs[np] = dir;
            if (IterationsMap[np] != IterationCounter) {
                Front.Add(nx, ny);
                IterationsMap[np] = IterationCounter;
            }
        }

        /// <summary>
        /// One-step form of MakeMapPath's inner rules. It differs by adding Battle.Random.Next(0,
        /// 20) to the queued cell's priority, which varies the order among cells with close Map
        /// values.
        /// </summary>
        private void PathFunc(int p, int np, int nx, int ny, int a, int dir) {
            var al = Map[np];
            var dal = Map[p] - al;
            if (dal <= 0)
                return;
            var ndal = Math.Max(dal, a);
            var adal = PathMap[p] + ndal;
            var apnp = PathMap[np];
            if (adal >= apnp || adal >= _pathLimit - al)
                return;
            var wz = al == 0;
            if (wz && apnp == int.MaxValue) {
                var id = BldIds[np];
                if (_bldZeroPoints.Increase(id, 1) <= 5) {
                    Zeroes.Add(np);
                    if (_firstTargetW > adal) {
                        _firstTarget = id;
                        _firstTargetW = adal;
                    }
                }
            }
            PathMap[np] = adal;
            
            _dirs[np] = dir;
            if (wz || IterationsMap[np] == IterationCounter)
                return;            
            Front.Add(nx, ny, Map[np] + Battle.Random.Next(0, 20));
            IterationsMap[np] = IterationCounter;
        }

        private bool do_isBadLineSplit(FInt x1, FInt y1, FInt x2, FInt y2, FInt botr, bool swapxy) {
            return do_isBadLine(x1, y1, x2, y2, swapxy);
        }
        
        /// <summary>
        /// Steps along the major axis from x1 to x2 in raw steps of 128 and returns true at the
        /// first touched cell with nonzero weight. It expects x1 to be at most x2 and a slope
        /// magnitude of at most one, as IsBadLine arranges. With swapxy the first coordinate of
        /// each pair is really y, so the pairs are swapped back for the index lookup.
        /// </summary>
        private bool do_isBadLine(FInt x1, FInt y1, FInt x2, FInt y2, bool swapxy) {
	        // After IsBadLine's ordering, equal major coordinates mean equal points, so there is
	        // nothing to test.
	        if (x2 == x1)
		        return false;

            int a = ((y2 - y1) / (x2 - x1)).RawValue;
	        int x1a = x1.RawValue;
	        int x2a = x2.RawValue;
	        int y1a = y1.RawValue;
            const int multiplier = 64* 2; // 128
            const int c = 64;
	        int prevy = y1a;

            var ww = Weights._map;
            if (swapxy) {
                // Example: x1 0 and x2 384 test positions 128, 256 and 384. The minor coordinate
                // is put in a 128-unit band by adding 64 and dividing by 128. When the band
                // changes, the new point's cell, the cell one step back on the major axis and the
                // cell at the previous minor coordinate are all tested, so the line cannot pass
                // diagonally between two weighted cells.
                for (var iii = multiplier + x1a; iii < x2a + multiplier; iii += multiplier) {
                    var next = y1a + a * (iii - x1a) / 256;
                    var pry = (prevy + c) / multiplier;
                    var nry = (next + c) / multiplier;
                    if (pry == nry) {
                        if (ww[Weights.Pos2IndexRaw(next ,iii ) ] != 0)
                            return true;
                    } else {
                        if (ww[Weights.Pos2IndexRaw(next, iii)] != 0)
                            return true;
                        if (ww[Weights.Pos2IndexRaw(next, iii - multiplier)] != 0)
                            return true;
                        if (ww[Weights.Pos2IndexRaw(prevy, iii)] != 0)
                            return true;
                        prevy = next;
                    }
                }
            } else {
                for (var iii = multiplier + x1a; iii < x2a + multiplier; iii += multiplier) {
                    int next = y1a + a * (iii - x1a) / 256;
                    var pry = (prevy + c) / multiplier;
                    var nry = (next + c) / multiplier;
                    if (pry == nry) {
                        if (ww[Weights.Pos2IndexRaw(iii, next)] != 0)
                            return true;
                    } else {
                        if (ww[Weights.Pos2IndexRaw(iii, next)] != 0)
                            return true;
                        if (ww[Weights.Pos2IndexRaw(iii - multiplier, next)] != 0)
                            return true;
                        if (ww[Weights.Pos2IndexRaw(iii, prevy)] != 0)
                            return true;
                        prevy = next;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when a straight walk between the two points touches any weighted cell. It
        /// takes the axis with the larger change as the major axis and orders the endpoints so the
        /// walk moves upward along it, keeping the slope within -1..1.
        /// </summary>
        protected bool IsBadLine(FInt x1, FInt y1, FInt x2, FInt y2, FInt botr) {
            if (FInt.Abs(y2 - y1) > FInt.Abs(x2 - x1)) {
                return y2 < y1 ? do_isBadLineSplit(y2, x2, y1, x1, botr, true) : do_isBadLineSplit(y1, x1, y2, x2, botr, true);
            }
            return x2 < x1 ? do_isBadLineSplit(x2, y2, x1, y1, botr, false) : do_isBadLineSplit(x1, y1, x2, y2, botr, false);
        }


        /// <summary>
        /// Appends to result each distinct object whose building id lies in a cell of
        /// NavigationCellShapes.Inner around pos, with range widened by two. Ids that
        /// Battle.Objs.Find does not resolve are skipped, and result is not cleared first.
        /// </summary>
        public void AppendNear(List<BattleObject> result, FVector pos, FInt range) {
            if (tempList == null)
                tempList = new List<int>();
            else
                tempList.Clear();
            //extra tiles
            range += 2;
            var tfo = PFMap.FVector2Local(pos.X, pos.Y);
            var tb = BldIds._map;
            // Zero ids mark empty cells, and repeated ids are filtered with a linear Contains.
            foreach (int index in NavigationCellShapes.Inner(Rect.FromCenterAndSize(tfo, new Size(1, 1)), range, BldIds.W,
                BldIds.H)) {
                var id = tb[index];
                if (id != 0 && !tempList.Contains(id))
                    tempList.Add(id);
            }
            for (var i = 0; i < tempList.Count; i++) {
                var obj = Battle.Objs.Find(tempList[i]);
                if (obj != null)
                    result.Add(obj);
            }
        }
    }
}
