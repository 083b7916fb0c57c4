/*
 * Scores each grid cell as the lower-left anchor of a big unit and keeps those scores in Map.
 * InitMap builds them from the shared LandPlacer grid, and OnAddUnit and OnRemoveUnit patch them
 * as units of any size come and go. GetNewPlaceId returns the best-scoring anchor, while
 * GetNewCorneredPlaceId and GetPlaceId look for a free footprint directly.
 */
using System;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal class BigLandUnitPlacer : LandUnitPlacer
    {
        private const int K = 10000;
        private const int DyCoef = 10;
        private const int DxCoef = -1;
        private const int BorderCoef = -50;
        private const int EmptyCoef = 200;
        private const int FilledCoef = -25;

        public BigLandUnitPlacer(LandPlacer placer, int cols, int rows, float cellSize)
            : base(placer, cols, rows, cellSize)
        {
            InitMap();
        }

        protected override UnitSize Size
        {
            get { return UnitSize.Big; }
        }

        private void InitMap()
        {
            var count = Cols*Rows;
            // Each valid anchor adds EmptyCoef to the anchors two cells away on each side, which
            // favours placements spaced one block apart. Some of those anchors receive the bonus
            // before their own visit, so their base score is added with += rather than assigned.
            for (var i = count - 1; i >= 0; i--)
            {
                var rem = i%Cols;
                var div = i/Cols;

                var id = Placer.CoordId(rem, div);
                // Anchors whose 2x2 block would leave the grid or touch an occupied cell are
                // blocked. At most four 200 bonuses can reach them afterwards, so they stay
                // negative.
                if (rem >= Cols - 1 || div >= Rows - 1 || Placer.UnitModels[id] != null ||
                    Placer.UnitModels[id + 1] != null || Placer.UnitModels[id + Cols] != null ||
                    Placer.UnitModels[id + Cols + 1] != null)
                {
                    Map[i] = -10000;
                    continue;
                }
                // Example with Cols = 8: cell 10 (column 2, row 1) scores 10000 + 10 - 2 = 10008,
                // so higher rows win first and lower columns break ties.
                Map[i] += K + DyCoef*div + DxCoef*rem;
                var isBorderPlace = rem == 0 || rem == Cols - 2 || div == 0 || div == Rows - 2;
                if (isBorderPlace)
                {
                    Map[i] += BorderCoef;
                }

                if (rem < Cols - 3)
                {
                    Map[i + 2] += EmptyCoef;
                }

                if (div < Rows - 3)
                {
                    Map[i + 2*Cols] += EmptyCoef;
                }

                if (rem > 1)
                {
                    Map[i - 2] += EmptyCoef;
                }

                if (div > 1)
                {
                    Map[i - 2*Cols] += EmptyCoef;
                }
            }
        }

        /// <summary>
        /// Clamps the inclusive rectangle to the grid, then adds coef to each cell in it, or
        /// assigns coef when reset is set.
        /// </summary>
        private void AddCoefs(int x1, int x2, int y1, int y2, int coef, bool reset = false)
        {
            x1 = Math.Max(x1, 0);
            x2 = Math.Min(x2, Cols - 1);

            y1 = Math.Max(y1, 0);
            y2 = Math.Min(y2, Rows - 1);

            for (var x = x1; x <= x2; x++)
            {
                for (var y = y1; y <= y2; y++)
                {
                    if (reset)
                    {
                        Map[y*Cols + x] = coef;
                    }
                    else
                    {
                        Map[y*Cols + x] += coef;
                    }
                }
            }
        }

        private void UpdateCoefs(UnitSize size, int x, int y, int k, int coef)
        {
            int dx, dy;
            ArmyCampUtils.PlaceSize(size, Placer.Type, out dx, out dy);

            // Anchors whose block would overlap the footprint are set to k, and the two-cell bands
            // just outside them get coef. For a 2x2 footprint at (3, 2), the anchors with x 2..4
            // and y 1..3 are set.
            AddCoefs(x - 1, x + dx - 1, y - 1, y + dy - 1, k, true);
            AddCoefs(x - 3, x - 2, y - 1, y + dy - 1, coef);
            AddCoefs(x - 1, x + dx - 1, y + dy, y + dy + 1, coef);
            AddCoefs(x + dx , x + dx + 1, y - 1, y + dy - 1, coef);
            AddCoefs(x - 1, x + dx - 1, y - 3, y - 2, coef);
        }

        public override void OnAddUnit(UnitSize size, int id)
        {
            base.OnAddUnit(size, id);

            int x, y;
            Placer.IdToCoord(id, out x, out y);

            UpdateCoefs(size, x, y, -10000, FilledCoef);
        }

        public override void OnRemoveUnit(UnitSize size, int id)
        {
            base.OnRemoveUnit(size, id);
            int x, y;
            Placer.IdToCoord(id, out x, out y);
            // The band change of 225 undoes the -25 applied by OnAddUnit and restores the 200
            // empty bonus. Every reset anchor gets the same score, computed from the removed
            // unit's own x and y.
            UpdateCoefs(size, x, y, K + DyCoef*y + DxCoef*x, 225);
        }

        public override int GetNewPlaceId(int type)
        {
            var placeId = -1;
            // Only positive scores qualify, so blocked anchors are never returned; ties keep the
            // lowest index.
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

            if (placeId >= 0)
            {
                var rem = placeId % Cols;
                var div = placeId / Cols;
                return Placer.CoordId(rem, div);
            }

            return placeId;
        }

        public int GetNewCorneredPlaceId()
        {
            // Checks the second-to-last anchor row from right to left, then every anchor row
            // downward, each from left to right. The first free footprint wins, otherwise the
            // result is -1.
            for (var x = Cols - 2; x >= 0; x--)
            {
                var id = Placer.CoordId(x, Rows - 2);
                if (!IsEmptyPlace(id))
                {
                    continue;
                }
                return id;
            }
            for (var y = Rows - 2; y >= 0; y--)
            {
                for (var x = 0; x < Cols - 1; x++)
                {
                    var id = Placer.CoordId(x, y);
                    if (!IsEmptyPlace(id))
                    {
                        continue;
                    }
                    return id;
                }
            }
            return -1;
        }

        public override int GetPlaceId(int unit, bool fill)
        {
            var res = -1;
            var info = (CampBigUnitsInfo)Camp.UnitInfos[unit];
            // Polls BestCoord until it gives a free footprint or a negative id; fill is not used
            // here.
            var id = info.BestCoord();

            while (id >= 0)
            {
                if (IsEmptyPlace(id))
                {
                    return id;
                }

                id = info.BestCoord();
            }

            return res;
        }

        protected override bool IsBorderPlace(int x, int y)
        {
            // Marks raised-height cells: the outer grid lines minus a middle gap whose position
            // depends on the layout.
            return Placer.Type == LandPlacerType.Wide
                ? (((x == 0 || x == 6) && (y != 3))
                ||  ((y == 0 || y == 6) && (x != 3)))
                : (((x == 0 || x == 8) && (y != 3 && y != 4 && y != 5))
                ||  ((y == 0 || y == 8) && (x != 3 && x != 4 && x != 5)));
        }

        public override void Clear()
        {
            base.Clear();
            // InitMap accumulates into Map, so the table is zeroed first.
            for (var i = 0; i < Map.Length; i++)
            {
                Map[i] = 0;
            }
            InitMap();
        }
    }
}
