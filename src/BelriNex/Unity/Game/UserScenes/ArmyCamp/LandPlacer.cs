/*
 * Owns one Cols by Rows land grid, UnitModels, shared by three size placers that each keep their
 * own scores. Unit calls are routed by description id to one of those placers; the chosen placer
 * writes the grid and calls back OnAddLandUnit, which updates every placer and the Placed cell
 * count checked against Capacity. ReorderAll and PlaceUnits empty the grid through
 * PrepareToReorder, passing the grouped units in Tmp, and Reorder then puts them back type by
 * type.
 */
using System;
using System.Collections.Generic;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal class LandPlacer : UnitPlacer
    {
        /// <summary>
        /// Shared sentinel stored in cells no unit may use; cells are compared with it by
        /// reference.
        /// </summary>
        private static readonly FakeUnit FakeUnit = new FakeUnit();

        internal readonly IUnitAtHome[] UnitModels;
        /// <summary>
        /// Copy of the grid taken before a reorder, handed to Camp.SwapModels together with the
        /// rebuilt grid.
        /// </summary>
        private readonly IUnitAtHome[] _tmpModels;

        private readonly SmallLandUnitPlacer _smallPlacer;
        private readonly BigLandUnitPlacer _bigPlacer;
        private readonly HugeLandUnitPlacer _hugePlacer;

        internal readonly int Cols;
        internal readonly int Rows;

        private static bool _logged;

        private static readonly int[] ExpandedFilledCoords = {
            36, 37, 38, 39,
            46, 47, 48, 49,
            56, 57, 58, 59,
            66, 67, 68, 69
        };

        private static readonly int[] StandartFilledCoords = {
            21, 22, 23,
            29, 30, 31,
            37, 38, 39,
            45, 46, 47
        };

        private static readonly int[] FirstLevelFilledCoords = {
            0, 1, 2, 3, 4, 5, 6, 7,
            8,
            13, 14, 15, 16,
            21, 22, 23, 24,
            29, 30, 31, 32,
            37, 38, 39, 40,
            45, 46, 47, 48,
            53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63
        };

        internal readonly LandPlacerType Type;

        public LandPlacer(CampPlacer camp, float cellSize, int cols, int rows, LandPlacerType type)
            : base(camp, cellSize)
        {
            Type = type;
            Cols = cols;
            Rows = rows;
            var count = cols*rows;
            UnitModels = new IUnitAtHome[count];
            _tmpModels = new IUnitAtHome[count];

            // Blocked cells must be marked before the size placers are built, because their
            // constructors score the grid and would otherwise treat those cells as free.
            UpdateFilledCoords();

            _smallPlacer = new SmallLandUnitPlacer(this, cols, rows, cellSize);
            _bigPlacer = new BigLandUnitPlacer(this, cols, rows, cellSize);
            _hugePlacer = new HugeLandUnitPlacer(this, cols, rows, cellSize);
        }

        internal CampPlacer CampPlacer
        {
            get { return Camp; }
        }

        internal int Placed { get; private set; }
        internal int Capacity { get; private set; }

        private List<IUnitAtHome> Units
        {
            get { return Camp.Units; }
        }

        private static Dictionary<int, List<IUnitAtHome>> Tmp
        {
            get { return CampPlacer.Tmp; }
        }


        private int[] FilledCoords
        {
            get
            {
                if (Type == LandPlacerType.Tight)
                {
                    return ExpandedFilledCoords;
                }

                return Camp.Camp.Level > 1 ? StandartFilledCoords : FirstLevelFilledCoords;
            }
        }

        internal bool UpdateFilledCoords()
        {
            var fillCoords = FilledCoords;

            // Capacity counts the usable cells, so every entry in the blocked list must lie inside
            // the grid.
            Capacity = Cols * Rows - fillCoords.Length;

            // Old sentinels are cleared first so that a smaller blocked set, after a level change,
            // frees its cells.
            for (var i = 0; i < UnitModels.Length; i++)
            {
                if (UnitModels[i] == FakeUnit)
                {
                    UnitModels[i] = null;
                }
            }

            var res = false;
            for (var i = 0; i < fillCoords.Length; i++)
            {
                var coord = fillCoords[i];
                // Returns true when a newly blocked cell held a model whose DescriptionId is not
                // -1; that model is then overwritten by the sentinel.
                if (UnitModels[coord] != null && UnitModels[coord].DescriptionId != -1)
                {
                    res = true;
                }

                UnitModels[coord] = FakeUnit;
            }

            return res;
        }

        internal int CoordId(int x, int y)
        {
            // Ids are row-major: with Cols = 10, (3, 2) becomes 23, and IdToCoord turns 23 back
            // into (3, 2).
            return y*Cols + x;
        }

        internal void IdToCoord(int id, out int x, out int y)
        {
            y = id/Cols;
            x = id%Cols;
        }

        private int FirstUnusedCoord(bool isSmall)
        {
            // Scans column by column, so it returns the first column that has a free spot, taking
            // the lowest row within that column.
            for (var x = 0; x < Cols; x++)
            {
                for (var y = 0; y < Rows; y++)
                {
                    var id = CoordId(x, y);
                    if (UnitModels[id] != null)
                    {
                        continue;
                    }

                    if (isSmall)
                    {
                        return id;
                    }

                    // A non-small request needs a free 2x2 block starting at this cell.
                    if (x >= Cols - 1 || y >= Rows - 1 || UnitModels[id + 1] != null || UnitModels[id + Cols] != null ||
                        UnitModels[id + Cols + 1] != null)
                    {
                        continue;
                    }

                    return id;
                }
            }

            return -1;
        }

        private int PrepareToReorder(IUnitAtHome model, Dictionary<int, List<IUnitAtHome>> tmp)
        {
            tmp.Clear();
            model.AddToDic(tmp);
            for (var i = 0; i < Units.Count; i++)
            {
                Units[i].AddToDic(tmp);
            }
            // Read before the loop below empties the grid.
            var borderModel = UnitModels[CoordId(Cols - 2, Rows - 1)];

            var unitToReorder = -1;

            if (model != null && model.DescriptionId.IsHuge())
            {
                unitToReorder = model.DescriptionId;
            }

            // Snapshots each cell, then clears every real unit from the grid while leaving the
            // sentinels. The first huge id met is kept unless the new model already set one.
            for (var i = 0; i < UnitModels.Length; i++)
            {
                _tmpModels[i] = UnitModels[i];
                if (UnitModels[i] == null || UnitModels[i] == FakeUnit)
                {
                    continue;
                }

                if (unitToReorder < 0 && UnitModels[i].DescriptionId.IsHuge())
                {
                    unitToReorder = UnitModels[i].DescriptionId;
                }

                UnitModels[i] = null;
            }

            for (var i = 0; i < ArmyCampUtils.Units.Length; i++)
            {
                var unitDescriptionId = ArmyCampUtils.Units[i];
                if (!unitDescriptionId.IsLand())
                {
                    continue;
                }
                Camp.UnitInfos[unitDescriptionId].Clear();
            }

            // Must follow the grid clearing, because each size placer's Clear rebuilds its scores
            // from the now empty grid.
            ClearPlaced();

            // Only land units leave the camp list; PlaceUnit adds them back as Reorder places
            // them.
            for (var i = Units.Count - 1; i >= 0; i--)
            {
                if (!Units[i].DescriptionId.IsLand())
                {
                    continue;
                }
                Units.RemoveAt(i);
            }

            // Picks the first type to place: a huge type if there is one, otherwise a big unit
            // that sat at (Cols - 2, Rows - 1), otherwise whatever GetUnitToReorder chooses.
            if (unitToReorder >= 0)
            {
                return unitToReorder;
            }

            var borderDescriptionId = borderModel == null ? 0 : borderModel.DescriptionId;
            return borderDescriptionId.IsBigLand() ? borderDescriptionId : ArmyCampUtils.GetUnitToReorder(tmp);
        }

        private bool Reorder(bool fillSmall, bool fillBig, bool inst,
            Dictionary<int, List<IUnitAtHome>> tmp, int type)
        {
            // Models of description id 17 are placed together, at ids precomputed by the huge
            // placer, before any other type. If nothing else remains, the reorder ends
            // successfully.
            if (type == 17)
            {
                var models = tmp[type];
                var ids = _hugePlacer.GetPlaceIds(models.Count);
                for (var i = 0; i < models.Count; i++)
                {
                    Camp.SwapModels(type, i, ids[i], UnitModels, _tmpModels, inst);
                    _hugePlacer.PlaceUnit(models[i], ids[i], inst);
                }

                tmp.Remove(type);
                type = ArmyCampUtils.GetUnitToReorder(tmp);
                if (type == 0)
                {
                    return true;
                }
            }

            var res = true;
            // Each pass places all models of one type and then asks GetUnitToReorder for the next
            // type, where 0 ends the loop. Non-land types are only removed from tmp.
            while (tmp.Count > 0)
            {
                if (type.IsLand())
                {
                    var isSmall = type.IsSmall();

                    // The first model of a type opens a new spot. It uses the edge-hugging search
                    // when the fill flag for its size is set, and the highest score otherwise; if
                    // no spot is found, the whole reorder fails.
                    var place = isSmall ? 
                        (fillSmall ? _smallPlacer.GetNewCorneredPlace(type, 3) : _smallPlacer.GetNewPlaceId(type)) :
                        (fillBig ? _bigPlacer.GetNewCorneredPlaceId() : _bigPlacer.GetNewPlaceId(type));

                    if (place < 0)
                    {
                        Debug.LogWarningFormat("cant find new cornered place");
                        return false;
                    }

                    int x, y;
                    IdToCoord(place, out x, out y);

                    Camp.SwapModels(type, 0, place, UnitModels, _tmpModels, inst);
                    var placer = isSmall ? (LandUnitPlacer) _smallPlacer : _bigPlacer;
                    var models = tmp[type];
                    placer.PlaceUnit(models[0], place, inst);
                    for (var i = 1; i < models.Count; i++)
                    {
                        // Later models of the same type cluster around those already down, with
                        // FirstUnusedCoord as the fallback.
                        place = placer.GetPlaceId(type, isSmall ? fillSmall : fillBig);
                        if (place < 0)
                        {
                            place = FirstUnusedCoord(isSmall);
                            if (place < 0)
                            {
                                if (!isSmall)
                                {
                                    // When no 2x2 block is left, a big model goes into a single
                                    // free cell through the small placer; the warning is logged
                                    // once per process.
                                    place = FirstUnusedCoord(true);
                                    if (place >= 0)
                                    {
                                        _smallPlacer.PlaceUnit(models[i], place, inst);

                                        if (!_logged)
                                        {
                                            Debug.LogWarningFormat("Adding big unit as small");
                                            _logged = true;
                                        }

                                        continue;
                                    }
                                }

                                Debug.LogWarningFormat("cant find unused coord");
                                // A model with no cell at all is left out and the result becomes
                                // false, but the remaining models are still tried.
                                res = false;
                                continue;
                            }
                        }

                        Camp.SwapModels(type, i, place, UnitModels, _tmpModels, inst);
                        placer.PlaceUnit(models[i], place, inst);
                    }
                }

                tmp.Remove(type);
                type = ArmyCampUtils.GetUnitToReorder(tmp);
                if (type == 0)
                {
                    return res;
                }
            }

            return res;
        }

        private UnitPlacer Placer(int descId)
        {
            // Huge ids go to the huge placer, small land ids to the small placer, and every other
            // id to the big placer.
            if (descId.IsHuge())
            {
                return _hugePlacer;
            }

            return descId.IsSmallLand() ? _smallPlacer : (UnitPlacer) _bigPlacer;
        }

        public override int GetNewPlaceId(int type)
        {
            return Placer(type).GetNewPlaceId(type);
        }

        public override int GetPlaceId(int type, bool fill)
        {
            return Placer(type).GetPlaceId(type, fill);
        }

        public override void PlaceUnit(IUnitAtHome model, int id, bool inst)
        {
            Placer(model.DescriptionId).PlaceUnit(model, id, inst);
        }

        public override bool RemoveUnit(IUnitAtHome model)
        {
            return Placer(model.DescriptionId).RemoveUnit(model);
        }

        public override bool Reorder(IUnitAtHome model, bool inst)
        {
            return Placer(model.DescriptionId).Reorder(model, inst);
        }

        private void ClearPlaced()
        {
            Placed = 0;

            foreach (var placer in this.LandPlacers())
            {
                placer.Clear();
            }
        }

        public override void Clear()
        {
            ArmyCampUtils.ClearUnitModels(UnitModels);
            ClearPlaced();
        }

        internal bool ReorderAll(IUnitAtHome model, bool inst)
        {
            // The occupied cells are summed before PrepareToReorder removes land units from the
            // list.
            var count = 0;
            for (var i = 0; i < Units.Count; i++)
            {
                var unitSize = Units[i].DescriptionId.Size();
                count += ArmyCampUtils.Places(unitSize, Type);
            }

            var unit = PrepareToReorder(model, Tmp);

            // Example with Capacity 80: more than 56 occupied cells switches small units to edge
            // placement, and more than 32 does so for big units.
            return Reorder(count > Capacity*0.7f, count > Capacity*0.4f, inst, Tmp, unit);
        }

        private IEnumerable<LandUnitPlacer> LandPlacers()
        {
            yield return _smallPlacer;
            yield return _bigPlacer;
            yield return _hugePlacer;
        }

        /// <summary>
        /// Every size placer is notified, not only the one of matching size, because each placer's
        /// scores depend on all occupied cells.
        /// </summary>
        internal void OnAddLandUnit(UnitSize size, int id)
        {
            foreach (var placer in this.LandPlacers())
            {
                placer.OnAddUnit(size, id);
            }
            IncPlaced(size);
        }

        internal void IncPlaced(UnitSize size)
        {
            Placed += ArmyCampUtils.Places(size, Type);
        }

        internal void OnRemoveLandUnit(UnitSize size, int id)
        {
            foreach (var placer in this.LandPlacers())
            {
                placer.OnRemoveUnit(size, id);
            }

            Placed -= ArmyCampUtils.Places(size, Type);
        }

        internal bool CanReorder(int newUnitType)
        {
            var size = newUnitType.Size();

            // A fourth huge unit is refused once the huge placer has placed three.
            if (size == UnitSize.Huge && _hugePlacer.Placed > 2)
            {
                return false;
            }

            // Cell budget for big and huge units together; the limit is lower in the Wide
            // layout.
            var border = Type != LandPlacerType.Wide ? 65 : 48;

            // Example for a non-Wide layout, assuming Places gives 4 cells per big unit and no
            // huge units are placed. With 15 big units placed, a new one gives 64 and passes; with
            // 16 placed it gives 68 and is refused. Small units skip this check.
            if (size != UnitSize.Small && _hugePlacer.Placed*ArmyCampUtils.Places(UnitSize.Huge, Type) +
                _bigPlacer.Placed*ArmyCampUtils.Places(UnitSize.Big, Type) +
                ArmyCampUtils.Places(size, Type) >= border)
            {
                return false;
            }

            return true;
        }

        internal override bool CanPlace(int type)
        {
            if (!CanReorder(type))
            {
                return false;
            }

            // The test is inclusive: with Capacity 84 and Placed 80, a unit needing 4 cells still
            // fits.
            var placesCount = ArmyCampUtils.Places(type.Size(), Type);
            return Placed + placesCount <= Capacity;
        }

        internal bool PlaceUnits(LandPlacer other, IUnitAtHome model, bool inst)
        {
            // Empties the other placer's grid and collects its land units, plus model, into Tmp.
            // They are then placed here with both fill flags set, so every type opens its spot
            // along the edges.
            var unit = other.PrepareToReorder(model, Tmp);
            var res = Reorder(true, true, inst, Tmp, unit);

            // On success the source grid is cleared. On failure this grid is cleared instead,
            // discarding the units already placed here.
            if (res)
            {
                other.Clear();
            }
            else
            {
                Clear();
            }
            return res;
        }
    }
}
