/*
 * Chooses single cells for small land units using scores in Map. Each free cell gets a base score
 * favouring lower rows and higher columns, plus bonuses from nearby free cells; occupied cells sit
 * far below zero. OnAddUnit and OnRemoveUnit patch the scores around any unit's footprint, and
 * GetNewPlaceId takes the best one. GetNewCorneredPlace walks the grid edges, and GetPlaceId
 * clusters units of one type by scoring each candidate's eight neighbours.
 */
using System;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal class SmallLandUnitPlacer : LandUnitPlacer
    {
        private const int K = 10000;
        private const int DyCoef = -20;
        private const int DxCoef = 1;
        private const int BorderCoef = -100;
        private const int SameSideCoef = 10;
        private const int SameCornerCoef = 4;
        private const int EmptySideCoef = 5;
        private const int EmptyCornerCoef = 2;
        private const int NullSideCoef = 5;
        private const int NullCornerCoef = 3;
        private const int FilledSideCoef = -8;
        private const int FilledCornerCoef = -3;


        /// <summary>
        /// Adjustments by distance: index 0 is for the four side cells, 1 for the four diagonals,
        /// and 2 for cells two steps away in a straight line.
        /// </summary>
        private static readonly int[] EmptyCoefs = new[] { 200, 50, 10 };
        private static readonly int[] FillCoefs = new[] { -300, -100, -60 };
        /// <summary>
        /// Each inverse value equals the empty bonus minus the fill penalty (500 = 200 + 300, 150 =
        /// 50 + 100, 70 = 10 + 60). Removing a unit therefore undoes the penalty and restores the
        /// bonus.
        /// </summary>
        private static readonly int[] InverseCoefs = new[] { 500, 150, 70 };
        public SmallLandUnitPlacer(LandPlacer placer, int cols, int rows, float cellSize)
            : base(placer, cols, rows, cellSize)
        {
            InitMap();
        }

        protected override UnitSize Size
        {
            get { return UnitSize.Small; }
        }

        private void InitMap()
        {
            var count = Placer.UnitModels.Length;
            // Bonuses from free cells reach a neighbour both before and after that neighbour is
            // visited, so the base score is added with +=.
            for (var i = 0; i < count; i++)
            {
                if (Placer.UnitModels[i] == null)
                {
                    // Example with Cols = 10: free cell (4, 2) gets 10000 - 40 + 4 = 9964 on top
                    // of its bonuses. The bonus total is at most 1040, so a cell set to -10000
                    // stays negative.
                    UpdateCoefs(i, EmptyCoefs);

                    int x, y;
                    Placer.IdToCoord(i, out x, out y);
                    Map[i] += K + DyCoef*y + x;
                    // This border is the real grid edge, unlike IsBorderPlace, which only sets the
                    // unit's height.
                    var isBorderPlace = x == 0 || x == Cols - 1 || y == 0 || y == Rows - 1;
                    if (isBorderPlace)
                    {
                        Map[i] += BorderCoef;
                    }
                }
                else
                {
                    Map[i] = -10000;
                }
            }
        }

        private void UpdateCoefs(int id, int[] coefs)
        {
            int x, y;
            Placer.IdToCoord(id, out x, out y);

            // The bounds checks keep each neighbour in the grid and in the same row or column;
            // each diagonal is reached once, through the left or right branch.
            if (x > 0)
            {
                Map[id - 1] += coefs[0];
                if (y > 0)
                {
                    Map[id - Cols - 1] += coefs[1];
                }
                if (y < Rows - 1)
                {
                    Map[id + Cols - 1] += coefs[1];
                }
                if (x > 1)
                {
                    Map[id - 2] += coefs[2];
                }
            }
            if (x < Cols - 1)
            {
                Map[id + 1] += coefs[0];
                if (y > 0)
                {
                    Map[id - Cols + 1] += coefs[1];
                }
                if (y < Rows - 1)
                {
                    Map[id + Cols + 1] += coefs[1];
                }
                if (x < Cols - 2)
                {
                    Map[id + 2] += coefs[2];
                }
            }
            if (y > 0)
            {
                Map[id - Cols] += coefs[0];
                if (y > 1)
                {
                    Map[id - 2*Cols] += coefs[2];
                }
            }
            if (y < Rows - 1)
            {
                Map[id + Cols] += coefs[0];
                if (y < Rows - 2)
                {
                    Map[id + 2*Cols] += coefs[2];
                }
            }
        }

        private void UpdateCoefs(UnitSize size, int id, int k, int[] coefs)
        {
            int dx, dy;
            ArmyCampUtils.PlaceSize(size, Placer.Type, out dx, out dy);
            // If the far corner of the footprint lies past the end of the table, the whole table
            // is rebuilt instead of patched.
            if (id + Cols*(dy - 1) + dx - 1 >= Map.Length)
            {
                Clear();
                return;
            }
            for (var x = 0; x < dx; x++)
            {
                for (var y = 0; y < dy; y++)
                {
                    var newId = id + x + Cols*y;
                    Map[newId] = k;

                    UpdateCoefs(newId, coefs);
                }
            }
        }

        public override void OnAddUnit(UnitSize size, int id)
        {
            base.OnAddUnit(size, id);
            // Occupied footprint cells drop to -10000, and nearby cells lose 300, 100 or 60
            // depending on distance.
            UpdateCoefs(size, id, -10000, FillCoefs);
        }

        public override void OnRemoveUnit(UnitSize size, int id)
        {
            base.OnRemoveUnit(size, id);
            int x, y;
            Placer.IdToCoord(id, out x, out y);
            // Every freed cell is reset to one score, built only from the removed unit's anchor x
            // and y.
            UpdateCoefs(size, id, K + DyCoef*y + x, InverseCoefs);
        }

        public override int GetNewPlaceId(int type)
        {
            var placeId = -1;
            // Only positive scores qualify, so occupied cells are never returned; -1 means none,
            // and ties keep the lowest index.
            var max = 0;
            for (var i = 0; i < Map.Length; i++)
            {
                if (Map[i] <= max)
                {
                    continue;
                }
                placeId = i;
                max = Map[i];
            }

            return placeId;
        }

        private bool IsEmpty(int x, int y)
        {
            // Cells outside the grid count as empty, as do models whose DescriptionId is -1.
            if (x < 0 || x >= Cols || y < 0 || y >= Rows)
            {
                return true;
            }
            var model = Placer.UnitModels[Placer.CoordId(x, y)];
            return model == null || model.DescriptionId == -1;
        }

        private int CountNeighbors(int x, int y)
        {
            var res = 0;
            // Counts the occupied cells among the eight around (x, y). Off-grid cells never count,
            // so an edge cell can see at most five.
            for (var i = x - 1; i <= x + 1; i++)
            {
                if (!IsEmpty(i, y - 1))
                {
                    res++;
                }
                if (!IsEmpty(i, y + 1))
                {
                    res++;
                }
            }

            if (!IsEmpty(x - 1, y))
            {
                res++;
            }

            if (!IsEmpty(x + 1, y))
            {
                res++;
            }

            return res;
        }

        public int GetNewCorneredPlace(int type, int maxNeighbors)
        {
            // Walks row 0 from the right, then column 0 upward from row 1, then the last row
            // rightward from column 1. The first free cell with fewer than maxNeighbors occupied
            // neighbours wins; the highest score is the fallback.
            for (var x = Cols - 1; x >= 0; x--)
            {
                var id = Placer.CoordId(x, 0);
                if (Placer.UnitModels[id] != null)
                {
                    continue;
                }
                if (CountNeighbors(x, 0) < maxNeighbors)
                {
                    return id;
                }
            }

            for (var y = 1; y <= Rows - 1; y++)
            {
                var id = Placer.CoordId(0, y);
                if (Placer.UnitModels[id] != null)
                {
                    continue;
                }
                if (CountNeighbors(0, y) < maxNeighbors)
                {
                    return id;
                }
            }

            for (var x = 1; x <= Cols - 1; x++)
            {
                var id = Placer.CoordId(x, Rows - 1);
                if (Placer.UnitModels[id] != null)
                {
                    continue;
                }
                if (CountNeighbors(x, Rows - 1) < maxNeighbors)
                {
                    return id;
                }
            }
            return GetNewPlaceId(type);
        }

        private int PlacedUnit(int x, int y)
        {
            if (x < 0 || x >= Cols || y < 0 || y >= Rows)
            {
                // -1 marks a cell off the grid and 0 a free cell; any other value is the
                // occupant's DescriptionId.
                return -1;
            }
            var model = Placer.UnitModels[Placer.CoordId(x, y)];
            return model != null ? model.DescriptionId : 0;
        }


        private bool AddSideCoef(int x, int y, bool fill, int unit, ref int res)
        {
            // A side cell of the same type earns 10 and reports adjacency. An off-grid or free
            // side earns 5, and another occupant costs 8 unless fill is set.
            var placed = PlacedUnit(x, y);
            if (placed ==  unit)
            {
                res += SameSideCoef;
                return true;
            }

            if (placed == -1)
            {
                res += EmptySideCoef;
            }
            else if (placed == 0)
            {
                res += EmptySideCoef;
            }
            else if (!fill)
            {
                res += FilledSideCoef;
            }
            return false;
        }

        private void AddCornerCoef(int x, int y, bool fill, int unit, ref int res)
        {
            // Corner weights are 4 for the same type, 3 for off-grid, 2 for free, and -3 for
            // another occupant unless fill is set.
            var placed = PlacedUnit(x, y);
            if (placed ==  unit)
            {
                res += SameCornerCoef;
            }
            else if (placed == -1)
            {
                res += NullCornerCoef;
            }
            else if (placed == 0)
            {
                res += EmptyCornerCoef;
            }
            else if (!fill)
            {
                res += FilledCornerCoef;
            }
        }

        private int CalcCoordCoef(int id, bool fill, int unit, bool cornered)
        {
            if (Placer.UnitModels[id] != null)
            {
                return -1;
            }
            int x, y;
            Placer.IdToCoord(id, out x, out y);

            var res = 1000;
            // The non-short-circuit & lets all four sides add their weights. A cell with no side
            // touching the same type returns -1, which keeps each type's units touching one
            // another.
            if (!AddSideCoef(x - 1, y, fill, unit, ref res) &
                !AddSideCoef(x, y + 1, fill, unit, ref res) &
                !AddSideCoef(x + 1, y, fill, unit, ref res) &
                !AddSideCoef(x, y - 1, fill, unit, ref res))
            {
                return -1;
            }

            AddCornerCoef(x - 1, y + 1, fill, unit, ref res);
            AddCornerCoef(x + 1, y + 1, fill, unit, ref res);
            AddCornerCoef(x + 1, y - 1, fill, unit, ref res);
            AddCornerCoef(x - 1, y - 1, fill, unit, ref res);

            // Example: a non-cornered cell (2, 1) with one same-type side, three free sides and
            // four free corners scores 1000 + 25 + 8 + 2 - 10 = 1025. In cornered mode, each row
            // costs 15 when filling and 2 otherwise.
            if (!cornered)
            {
                if (x == 0 || x == Cols - 1)
                {
                    res -= 70;
                }
                else if (y == 0 || y == Rows - 1)
                {
                    res -= 80;
                }
                res += x - y*SameSideCoef;
            }
            else
            {
                if (fill)
                {
                    res += x - y*15;
                }
                else
                {
                    res += x - y*2;
                }
            }

            return res;
        }

        public override int GetPlaceId(int unit, bool fill)
        {
            var res = -1;
            var maxCoef = 0;
            var info = (CampSmallUnitsInfo) Camp.UnitInfos[unit];
            // Only free cells in the type's extended rectangle are scored; the highest positive
            // score wins, otherwise the result is -1.
            foreach (var coord in info.ExtendedRectEmptyIds())
            {
                if (Placer.UnitModels[coord] != null)
                {
                    continue;
                }
                var coef = CalcCoordCoef(coord, fill, unit, info.Cornered);
                if (coef <= maxCoef)
                {
                    continue;
                }
                maxCoef = coef;
                res = coord;
            }

            return res;
        }

        protected override bool IsBorderPlace(int x, int y)
        {
            return Placer.Type == LandPlacerType.Wide
                ? (((x == 0  || x == 7) && (y != 3 && y != 4))
                || ((y == 0 || y == 7) && (x != 3 && x != 4)))
                : (((x == 0  || x == 9) && (y != 3 && y != 4 && y != 5 && y != 6))
                || ((y == 0 || y == 9) && (x != 3 && x != 4 && x != 5 && x != 6)));
        }

        public override void Clear()
        {
            base.Clear();
            // InitMap adds to existing values, so the table is zeroed first.
            for (var i = 0; i < Map.Length; i++)
            {
                Map[i] = 0;
            }
            InitMap();
        }
    }
}
