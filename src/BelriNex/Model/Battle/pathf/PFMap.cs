/*
 * Holds a grid of int values over a city at doubled resolution plus a border, (2·width+1) by
 * (2·height+1) cells stored row by row, so tile x sits at local column 2x+1 and a raw world
 * coordinate converts with (raw·2+128)>>8. Callers fill regions through the rect and range
 * fillers, which clip to the whole map unless a bound is given. FillFront or FillFront2 then
 * collects boundary cells into a Front. PrevPoint steps to the lowest neighbour, so repeated calls
 * descend the stored values.
 */
using System;
using System.Text;
using Common.Nexus;
using Common.Geometry;
using static Common.Nexus.DebugLog;

namespace BelriNex.Model.Battle.pathf
{
    public class PFMap
    {
        /// <summary>
        /// Local grid width and height; the cell at local (x, y) lives at _map[x + y * W].
        /// </summary>
        internal readonly int        W;
        internal readonly int        H;
        internal readonly int[]      _map;

        public PFMap(FSize citySize)
        {            
            W = citySize.Width.IntValue;
            H = citySize.Height.IntValue;
            // Doubling plus one gives each tile an odd centre column 2x+1 with even columns around
            // it, so a 10 by 8 city becomes a 21 by 17 grid of 357 cells.
            W = W * 2 + 1;
            H = H * 2 + 1;
            _map = new int[W * H];
        }

        /// <summary>
        /// Copies the size and every cell into a new array, so later writes to either map leave the
        /// other unchanged.
        /// </summary>
        public PFMap(PFMap map)
        {
            W = map.W;
            H = map.H;
            _map = new int[W * H];
            Array.Copy(map._map, _map, _map.Length);
        }

        public int Length { get { return W * H; } }

        /// <summary>
        /// Whole map in local cells; the fill methods use it as the clip bound when none is given.
        /// </summary>
        public Rect Rect
        {
            get { return Rect.FromCorners(0, 0, W, H); }
        }

        public void Fill(int value)
        {
            ArrayUtils.Fill(_map, value);
        }

        public int this[int i]
        {
            get { return _map[i]; }
            set { _map[i] = value; }
        }

        /// <summary>
        /// World-position indexer: the vector is rounded to local cells through Coord2Local, with
        /// no bounds check.
        /// </summary>
        public int this[FVector pos]
        {
            get { return _map[Pos2Index(pos)]; }
            set { _map[Pos2Index(pos)] = value; }
        }

        /// <summary>
        /// Tile-coordinate indexer: reads the odd centre cell of tile (x, y).
        /// </summary>
        public int this[int x, int y]
        {
            get { return _map[Pos2Index(x, y)]; }
        }

        public int this[FInt x, FInt y]
        {
            get { return _map[Pos2Index(new FVector(x, y))];}
        }

        /// <summary>
        /// Converts a tile rectangle to local cells: after doubling, only the lower corner moves up
        /// by one, so tiles (2,3)-(4,5) become (5,7)-(8,10).
        /// </summary>
        public static Rect MakeDoublePrecisionRect(Rect rr)
        {
            rr *= 2;
            rr.X1 = rr.X1 + 1;
            rr.Y1 = rr.Y1 + 1;
            return rr;
        }

        /// <summary>
        /// Преобразует прямоугольник из мировых координат в локальный.
        /// </summary>
        public static Rect MakeDoublePrecisionRect(FRect rr)
        {
            // Lower corners are doubled, truncated with IntValue and shifted by one; upper corners
            // are doubled and taken with IntHiValue.
            FInt x1 = rr.X1 * 2;
            return Rect.FromCorners(x1.IntValue + 1,
                (rr.Y1 * 2).IntValue + 1,
                (rr.X2 * 2).IntHiValue,
                (rr.Y2 * 2).IntHiValue);
        }        

        /// <summary>
        /// Clears the front, then adds every interior zero cell that has a non-zero cell among its
        /// eight neighbours. The outer ring is skipped, so all eight neighbour indices stay inside
        /// the array.
        /// </summary>
        public void FillFront(Front front)
        {
            front.Clear();
            // relBinaryFill2 and y track the column and row of index i.
            int relBinaryFill2 = 1; int y = 1;
            int width = W;
            for (int i = width + 1;
                i < Length - width - 1;
                i++)
            {
                if (_map[i] == 0 && (
                       (_map[i - 1] != 0) || (_map[i + 1] != 0)
                    || (_map[i - 1 - width] != 0) || (_map[i - width] != 0) || (_map[i + 1 - width] != 0)
                    || (_map[i - 1 + width] != 0) || (_map[i + width] != 0) || (_map[i + 1 + width] != 0)))
                {
                    front.Add(relBinaryFill2, y);
                }
                // At column W-1 the row ends: adding 2 plus the loop's own increment moves i from
                // column W-2 of this row to column 1 of the next, skipping both border columns.
                if (++relBinaryFill2 == width - 1)
                {
                    relBinaryFill2 = 1;
                    i += 2;
                    y++;
                }
            }
        }

        /// <summary>
        /// Unlike FillFront, this appends to the front without clearing it. For each interior cell
        /// holding int.MaxValue, it checks every offset pair in NavigatorWave.Ofs[0], read in steps
        /// of three using the first two entries. Neighbours with a positive value other than
        /// MaxValue join the front.
        /// </summary>
        public void FillFront2(Front front)
        {
            int relBinaryFill2 = 1; int y = 1;
            int width = W;
            int[] steps = NavigatorWave.Ofs[0];
            for (int i = width + 1;
                i < Length - width - 1;
                i++)
            {
                if (_map[i] == int.MaxValue)
                {
                    for (int j = 0; j < steps.Length; j += 3)
                    {
                        var ddx = steps[j];
                        var ddy = steps[j + 1];
                        var index = i + ddx + ddy * W;
                        var val = _map[index];
                        // In the default unchecked context int.MaxValue + 1 wraps negative, so
                        // this passes only for values from 1 to int.MaxValue - 1; zero and
                        // negatives fail.
                        if ((val + 1) > 1)
                        {
                            // Negating marks the cell as added, so a second MaxValue neighbour
                            // will not add it again.
                            _map[index] = -val;
                            front.Add(relBinaryFill2 + ddx, y + ddy);
                        }
                    }
                }

                if (++relBinaryFill2 == width - 1)
                {
                    relBinaryFill2 = 1;
                    i += 2;
                    y++;
                }
            }
            
            // Restores the sign of every negative cell, undoing the marks; any cell that was
            // negative before the call also ends positive.
            for (int i = 0;
                i < Length;
                i++)
            {
                var val = _map[i];
                if (val < 0)
                    _map[i] = -val;
            }
        }

        /// <summary>
        /// Same rounding as FillRect, but the upper corners get 127 raw added first: raw 256 gives
        /// local 2 alone but 3 with the extra 127, widening the upper edge.
        /// </summary>
        public Rect FRect2Local(FRect rr)
        {
            return Rect.FromCorners(Coord2Local(rr.X1.RawValue), Coord2Local(rr.Y1.RawValue),
                Coord2Local(rr.X2.RawValue + 127), Coord2Local(rr.Y2.RawValue + 127));
        }

        public void FillRect (FRect rr, int val, Rect? bound = null)
        {
            // World corners are rounded with Coord2Local, clipped to bound or the whole map, and
            // passed to FillInner with val.
            Rect rect = Rect.FromCorners(Coord2Local (rr.X1.RawValue), Coord2Local(rr.Y1.RawValue),
                Coord2Local(rr.X2.RawValue), Coord2Local(rr.Y2.RawValue));
            if (!bound.HasValue)
                bound = Rect;
            rect.Intersection(bound.Value).FillInner(_map, val, W);
        }

        public void FillRectLocal(Rect rr, int val, Rect? bound = null)
        {
            if (!bound.HasValue)
                bound = Rect;
            // Same clip and fill, but rr is already in local cells.
            rr.Intersection(bound.Value).FillInner(_map, val, W);
        }

        /// <summary>
        /// Rect is in worldspace
        /// </summary>
        /// <param name="rr"></param>
        /// <param name="val"></param>
        public void FillRect(Rect rr, int val, Rect? bound = null)
        {
            // The tile rectangle is converted to local cells first.
            rr = MakeDoublePrecisionRect(rr);
            if (!bound.HasValue)
                bound = Rect;
            rr.Intersection(bound.Value).FillInner(_map, val, W);
        }

        /// <summary>
        /// Выполняет заполнение карты
        /// двойная точность
        /// map[rect] = baseval
        /// map[rect == baseval] = baseval + inc
        /// </summary>
        /// <param name="rr"></param>
        /// <param name="baseval"></param>
        /// <param name="inc"></param>
        public void AddToRectConditionaly(Rect rr, int baseval, int inc, Rect? bound = null)
        {
            rr = MakeDoublePrecisionRect(rr);
            if (!bound.HasValue)
                bound = Rect;
            // FillInner receives both baseval + inc and baseval; bound defaults to the whole map.
            rr.Intersection(bound.Value).FillInner(_map, baseval + inc, baseval, W);
        }

        public void FillInnerRangeLocal(Rect rr, FInt range, int val, Rect? bound, int[] distmap = null)
        {
            // Delegates to NavigationCellShapes.LoopInner with this map's size and array; bound is
            // passed through as given, so a null bound is not replaced by the whole map here.
            NavigationCellShapes.LoopInner(rr, range, W, H, _map, val, distmap, bound);
        }

        public bool InBounds(int xx, int yy)
        {
            // Tile coordinates: tile x is inside when its centre column 2x+1 is below W, so with W
            // = 21 tiles 0 to 9 pass and 10 fails.
            return xx >= 0 && yy >= 0 && xx * 2 + 1 < W && yy * 2 + 1 < H;
        }

        public bool InBoundsLocal(int xx, int yy)
        {
            return xx >= 0 && yy >= 0 && xx < W && yy < H;
        }

        public bool InBounds(FVector p)
        {
            // Negatives are rejected first because rounding maps a small negative such as raw -64
            // to local 0 ((-128 + 128) >> 8), which would otherwise pass.
            if (p.X < 0 || p.Y < 0)
                return false;
            Vector o = FVector2Local(p.X, p.Y);
            return o.X < W && o.Y < H;
        }

        /// <summary>
        /// Рассчетывает без переинициализации.
        /// </summary>
        public static bool InBounds(FVector p, FSize citySize)
        {
            // Same test without a PFMap instance, taking the limits from the city size.
            if (p.X < 0 || p.Y < 0)
                return false;

            Vector o = FVector2Local(p.X, p.Y);
            return o.X < citySize.WidthInt * 2 + 1 && o.Y < citySize.HeightInt * 2 + 1;
        }

        private int Pos2Index(int x, int y)
        {
            // Tile (3, 0) maps to column 7 on row 1, index 7 + W.
            return ((x << 1) | 1) + (((y << 1) | 1) * W);
        }

        /// <summary>
        /// Rounds each world component with Coord2Local and indexes row by row; out-of-range
        /// positions are not checked.
        /// </summary>
        public int Pos2Index(FVector p) // position на мире -> индекс на мапе
        {
            var xx = Coord2Local(p.X.RawValue);
            var yy = Coord2Local(p.Y.RawValue);
            return xx + yy * W;
        }

        public int Pos2Index(FInt X, FInt Y)
        {
            var xx = Coord2Local(X.RawValue);
            var yy = Coord2Local(Y.RawValue);
            return xx + yy * W;
        }

        /// <summary>
        /// Same as Pos2Index but takes raw fixed-point values directly.
        /// </summary>
        public int Pos2IndexRaw(int xRaw, int yRaw)
        {
            var xx = Coord2Local(xRaw);
            var yy = Coord2Local(yRaw);
            return xx + yy * W;
        }

        /// <summary>
        /// На мире в центр клетки на мапе.
        /// </summary>
        public FVector Index2Pos(int ind)
        {
            // Inverse of the rounding: the column (held in y) and row (held in x) are each
            // multiplied by 128 raw. With W = 9, index 20 gives column 2, row 2, i.e. raw (256,
            // 256), which Coord2Local maps back to 2.
            int y = ind % W;
            int x = ind / W;
            return new FVector(FInt.FromRaw(y * 128), FInt.FromRaw(x * 128));
        }

		//это удвоенная точность, а не опечатка.
        public static int Coord2Local(int v256)
        {
            // The shift applies after the addition: raw 0 gives 0, 127 gives 1 (382 >> 8), 256
            // gives 2 and 384 gives 3.
            return v256 * 2 + 128 >> 8;
        }
        
        public static Vector FVector2Local(FInt x, FInt y)
        {
            return new Vector(x.RawValue * 2 + 128 >> 8, y.RawValue * 2 + 128 >> 8);
        }

        public static Vector FVector2Local(FVector v)
        {
            return new Vector(v.X.RawValue * 2 + 128 >> 8, v.Y.RawValue * 2 + 128 >> 8);
        }

        public int GetDirect(int x, int y)
        {
            // Reads by local coordinates with no conversion or bounds check.
            return _map[x + y * W];
        }

        public int Debug(int x, int y)
        {
            return _map[x + y * W];
        }

        /// <summary>
        /// Returns the index of the lowest of the eight neighbours of destInd, so repeated calls
        /// descend the stored values. It returns -1 if no in-bounds neighbour is below 10000000.
        /// </summary>
        public int PrevPoint(int destInd, bool skipCorners = true)
        {
            int m = _map[destInd];
            int i = destInd;
            int x = i % W;
            int y = i / W;
            int n = 10000000;
            int r2 = -1;
            int[] offX = Vector.OffsetX;
            int[] offY = Vector.OffsetY;
            for (int mod8 = 0; mod8 < 8; mod8++)
            {
                int ddx = offX[mod8];
                int xx = x + ddx;
                int ddy = offY[mod8];
                int yy = y + ddy;
                if (xx >= 0 && yy >= 0 && xx < W && yy < H)
                {
                    int ind = xx + yy * W;
                    int val = _map[ind];
                    // With corner skipping, a diagonal step is refused when exactly one of the two
                    // orthogonal cells it passes between is more than 30 above the diagonal's
                    // value.
                    if (skipCorners && (ddx * ddy != 0) && (((_map[xx + y * W] - val) > 30) ^ ((_map[x + yy * W] - val) > 30)))
                        continue;
                    if (val < n)
                    {
                        n = val;
                        r2 = ind;
                    }
                }
            }
            // If no allowed neighbour is lower than the current cell, the search runs once more
            // with diagonals allowed; that call cannot recurse again.
            if (n >= m && skipCorners)
                return PrevPoint(destInd, false);
            return r2;
        }

        /// <summary>
        /// Prints the other map as a grid of value(difference) entries, each padded to 12
        /// characters, one row per line. Each cell where the maps differ is also logged with both
        /// values and coordinates and marked in Battle.DebugPoints.
        /// </summary>
        public string DebugLogCompare(PFMap map)
        {
            var sb = new StringBuilder();
            for (int rely = 0; rely < H; rely++)
            {
                for (int relx = 0; relx < W; relx++)
                {
                    int dif = map[relx + rely * W] - _map[relx + rely * W];
                    if (dif != 0)
                    {
                        if (BelriNex.Model.Battle.Battle.DebugPoints.ContainsKey(relx + rely * 89))
                            BelriNex.Model.Battle.Battle.DebugPoints[relx + rely * 89] = 0x0000FF00;
                        else
                            BelriNex.Model.Battle.Battle.DebugPoints[relx + rely * 89] = 0x0000FF00;
                        DebugLog.Log.Info("{0} {1} {2},{3}",  _map[relx + rely * W], map[relx + rely*W], relx, rely);
                    }
                    sb.Append(String.Format("{0}({1})", (map[relx + rely * W]), dif).PadLeft(12));
                }
                sb.Append("\n");
            }
            return sb.ToString();
        }
    }
}
