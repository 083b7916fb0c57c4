/*
 * Base for the per-size land placers, which share their LandPlacer's grid and may keep scores in
 * Map. PlaceUnit positions a model, writes it into every footprint cell, records it in the camp's
 * unit info and list, then calls LandPlacer.OnAddLandUnit to notify all size placers. Removal
 * follows the reverse path, and Placed counts only units of the placer's own size.
 */
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal abstract class LandUnitPlacer : UnitPlacer
    {
        protected readonly int[] Map;

        protected readonly int Cols;
        protected readonly int Rows;

        protected const float LandUnitsY = 0.22f;
        protected const float BorderLandUnitsY = 0.3f;

        protected readonly  LandPlacer Placer;

        protected abstract UnitSize Size { get; }

        protected abstract bool IsBorderPlace(int x, int y);

        protected LandUnitPlacer(LandPlacer placer, int cols, int rows, float cellSize, bool initMap = true)
            : base(placer.CampPlacer, cellSize)
        {
            Placer = placer;
            Cols = cols;
            Rows = rows;

            if (initMap)
            {
                // Map stays null when initMap is false.
                Map = new int[cols*rows];
            }
        }

        public int Placed { get; private set; }

        public override bool Reorder(IUnitAtHome model, bool inst)
        {
            // Moving any single unit rebuilds the whole grid through the owner.
            return Placer.ReorderAll(model, inst);
        }

        public override bool RemoveUnit(IUnitAtHome model)
        {
            var id = RemoveUnit(model, Placer.UnitModels);
            if (id >= 0)
            {
                // Reports this placer's Size, so the model must have been routed here by its size.
                Placer.OnRemoveLandUnit(Size, id);
                return true;
            }

            return false;
        }

        internal override bool CanPlace(int type)
        {
            // Capacity is checked only on LandPlacer.
            throw new System.NotSupportedException();
        }

        protected bool IsEmptyPlace(int id)
        {
            int dx, dy;
            ArmyCampUtils.PlaceSize(Size, Placer.Type, out dx, out dy);
            // The anchor must leave room for the whole dx by dy block, because indexes are not
            // range-checked. A block that crosses the right edge reads cells in the next row.
            for (var i = 0; i < dx; i++)
            {
                for (var j = 0; j < dy; j++)
                {
                    if (Placer.UnitModels[id + i + j*Cols] != null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override void PlaceUnit(IUnitAtHome model, int id, bool inst)
        {
            int x, y;
            Placer.IdToCoord(id, out x, out y);

            var yy = IsBorderPlace(x,y) ? BorderLandUnitsY : LandUnitsY;

            int dx, dy;
            ArmyCampUtils.PlaceSize(Size, Placer.Type, out dx, out dy);

            // The position is the centre of the footprint: x = 3 with dx = 2 and CellSize 1.5
            // gives 6.
            var position = new Vector3((x + dx / 2f) * CellSize, yy, (y + dy / 2f) * CellSize);
            model.SetPosition(Camp.Camp, Camp.BottomLeft + position, inst);
            Camp.UnitInfos[model.DescriptionId].Add(id, x, y);
            for (var i = 0; i < dx; i++)
            {
                for (var j = 0; j < dy; j++)
                {
                    Placer.UnitModels[id + i + j*Cols] = model;
                }
            }
            Camp.Units.Add(model);

            // Called last, once the grid, the unit info and the camp list are all updated.
            Placer.OnAddLandUnit(Size, id);
        }

        public virtual void OnAddUnit(UnitSize size, int id)
        {
            if (size != Size)
            {
                return;
            }

            Placed += 1;
        }

        public virtual void OnRemoveUnit(UnitSize size, int id)
        {
            if (size != Size)
            {
                return;
            }

            Placed -= 1;
        }

        public override void Clear()
        {
            Placed = 0;
        }
    }
}
