/*
 * Common contract for all placers, holding the camp and the cell size. Its helper frees a unit's
 * cells in a grid and reports the unit's anchor. The helper first clears the cells listed in the
 * unit's coordinate info, then sweeps the whole grid for any cell still holding the unit.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal abstract class UnitPlacer
    {
        protected readonly CampPlacer Camp;
        protected readonly float CellSize;

        public abstract int GetNewPlaceId(int type);
        public abstract int GetPlaceId(int type, bool fill);
        public abstract void PlaceUnit(IUnitAtHome model, int id, bool inst);
        internal abstract bool CanPlace(int type);
        public abstract bool RemoveUnit(IUnitAtHome model);
        public abstract bool Reorder(IUnitAtHome model, bool inst);
        public abstract void Clear();

        protected UnitPlacer(CampPlacer camp, float cellSize)
        {
            Camp = camp;
            CellSize = cellSize;
        }

        protected int RemoveUnit(IUnitAtHome unit, IUnitAtHome[] models)
        {
            // The unit leaves the camp list even when its info is missing and -1 is returned.
            Camp.Units.Remove(unit);
            var infos = Camp.UnitInfos[unit.DescriptionId];
            if (infos == null)
            {
                Debug.LogErrorFormat("Unit infos for {0} not found", unit.DescriptionId);
                return -1;
            }

            var big = unit.DescriptionId.IsBigLand();
            var huge = unit.DescriptionId.IsHugeLand();

            var firstCoord = -1;
            var cnt = 0;

            for (var i = 0; i < infos.CoordIds.Count; i++)
            {
                var coord = infos.CoordIds[i];
                if (models[coord] != unit)
                {
                    continue;
                }

                models[coord] = null;
                // The index steps back so that the next entry is not skipped after the removal.
                infos.CoordIds.RemoveAt(i--);
                cnt++;

                if (!huge)
                {
                    if (!big)
                    {
                        return coord;
                    }

                    // A big unit stops after four cells. Because firstCoord is updated after this
                    // check, it holds the lowest of the first three; for example, hits 12, 13, 22
                    // and 23 return min(12, 23) = 12.
                    if (cnt >= 4)
                    {
                        return Mathf.Min(firstCoord, coord);
                    }
                }

                if (firstCoord < 0 || coord < firstCoord)
                {
                    firstCoord = coord;
                }
            }

            for (var i = 0; i < models.Length; i++)
            {
                if (models[i] != unit)
                {
                    continue;
                }
                models[i] = null;
                // A model not classed as big land returns the first cell found here; otherwise the
                // lowest index is kept, and -1 results if no cell held the unit.
                if (!big)
                {
                    return i;
                }
                if (firstCoord < 0 || i < firstCoord)
                {
                    firstCoord = i;
                }
            }

            return firstCoord;
        }
    }
}
