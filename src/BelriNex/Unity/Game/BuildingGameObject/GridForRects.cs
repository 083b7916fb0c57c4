/*
 * Rebuilds a cell mask from sources that a subclass assigns to the protected enumerables, one bit
 * per kind of object. Recreate clears the grid and draws in a fixed order: base border rings,
 * traps, buildings with a border ring, moving buildings, walls with a 3x3 border, moving walls,
 * then obstacles. It compares Hash before and after, raises OnUpdate only when the hash changed or
 * the caller forced it, and returns that same flag. Null sources are skipped.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    /// <summary>
    /// Для отрисовки маски используется битовый грид,
    /// чтобы работать с отрисовкой и приоритетом отрисовки разных объектов
    /// </summary>
    public class GridForRects : BitGrid {
        public const int MaskEmpty = 0;
        public const int MaskOutside = 1 << 0;
        public const int MaskBaseBorder = 1 << 1;
        public const int MaskBuildingBorder = 1 << 2;
        public const int MaskBuilding = 1 << 3;
        public const int MaskMovingBuilding = 1 << 4;
        public const int MaskWall = 1 << 5;
        public const int MaskMovingWall = 1 << 6;
        public const int MaskTrap = 1 << 7;
        public const int MaskObstacle = 1 << 8;
        /// <summary>
        /// Every occupying bit is in this mask, but the outside and border bits are not, so cells
        /// marked only with those are not counted here.
        /// </summary>
        public const int MaskNotFree = MaskBuilding | MaskMovingBuilding | MaskWall | MaskMovingWall | MaskTrap | MaskObstacle;

        protected IEnumerable<FRect> BuildingRects;
        protected IEnumerable<FRect> MovingBuildingsRects;
        protected IEnumerable<FVector> WallsPoints;
        protected IEnumerable<FVector> MovingWallsPoints;
        protected IEnumerable<FVector> TrapPoints;
        protected IEnumerable<FRect> ObstacleRects;

        /// <summary>
        /// This is the number of cells on each side between the grid's edge and the playable area.
        /// </summary>
        private readonly int _borderSize;


        public GridForRects(FSize baseSize, int borderSize) : base(baseSize.WidthInt, baseSize.HeightInt) {
            _borderSize = borderSize;
        }

        public event Action OnUpdate;

        public bool Recreate(bool forceUpdate = false) {
            // The hash is read before Clear so it can be compared with the hash after the full
            // redraw.
            var oldHash = Hash;

            Clear();
            DrawBaseBorder();
            DrawTraps();
            DrawBuildings();
            DrawMovingBuildings();
            DrawWalls();
            DrawMovingWalls();
            DrawObstacles();

            // forceUpdate makes callers get true and OnUpdate even for an identical grid.
            var changed = forceUpdate || oldHash != Hash;
            if (changed && OnUpdate != null) {
                OnUpdate();
            }

            return changed;
        }

        private void DrawObstacles() {
            this.FillRects(ObstacleRects, MaskObstacle);
        }

        private void DrawWalls() {
            if (WallsPoints != null) {
                FVector pv;
                foreach (var item in WallsPoints) {
                    pv = item;
                    var x = pv.X.ToInt();
                    var y = pv.Y.ToInt();
                    Point(x, y, MaskWall);
                    // Each wall sets the wall bit on its own cell and the building-border bit
                    // through a 3x3 Rect centred on it.
                    Rect(x - 1, y - 1, 3, 3, MaskBuildingBorder);
                }
            }
        }

        /// <summary>
        /// This is protected so GridForBuildings can redraw it alone after clearing the moving
        /// bits. Moving walls get no border, unlike static ones.
        /// </summary>
        protected void DrawMovingWalls() {
            if (MovingWallsPoints != null) {
                FVector pv;
                foreach (var item in MovingWallsPoints) {
                    pv = item;
                    var x = pv.X.ToInt();
                    var y = pv.Y.ToInt();
                    Point(x, y, MaskMovingWall);
                }
            }
        }

        private void DrawBuildings() {
            // Unlike moving buildings, static buildings also get a building-border ring one cell
            // outside their rect.
            this.FillRectsWithBorder(BuildingRects, MaskBuilding, MaskBuildingBorder);
        }

        protected void DrawMovingBuildings() {
            this.FillRects(MovingBuildingsRects, MaskMovingBuilding);
        }

        private void DrawTraps() {
            if (TrapPoints != null) {
                FVector pv;
                foreach (var item in TrapPoints) {
                    pv = item;
                    var x = pv.X.ToInt();
                    var y = pv.Y.ToInt();
                    Point(x, y, MaskTrap);
                }
            }
        }

        private void DrawBaseBorder() {
            // With border 2 on a grid 40 wide, width is 36. The base border Rect then starts at 1
            // with size 38, and the outside Rect starts at 0 with size 40, the grid's full extent.
            var width = Width - _borderSize * 2;
            var height = Height - _borderSize * 2;

            Rect(_borderSize - 1, _borderSize - 1, width + 2, height + 2, MaskBaseBorder);
            Rect(_borderSize - 2, _borderSize - 2, width + 4, height + 4, MaskOutside);
        }
    }
}
