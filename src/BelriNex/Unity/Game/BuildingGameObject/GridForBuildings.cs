/*
 * Fills the bit grid from a city's buildings and obstacles, keeping selected objects apart. Set
 * stores the sources and redraws everything. The constructor wires six lazy iterators into the
 * base class, which reads them again on each Recreate. Buildings that match an entry in
 * SkipObjects are left out of the static building, wall and trap layers. Building and wall entries
 * of SkipObjects are drawn into the moving layers at the entries' own positions instead.
 * UpdateOnlyMoving redraws just those moving layers and then raises OnSelectedMovingUpdate.
 * Obstacles are never filtered by the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class GridForBuildings : GridForRects {
        private IEnumerable<IBuilding> _buildings;
        private IEnumerable<Obstacle> _obstacles;


        /// <summary>
        /// The default border of 2 cells leaves room for the base border and outside rings, which
        /// GridForRects draws at _borderSize - 1 and _borderSize - 2.
        /// </summary>
        public GridForBuildings(FSize baseSize, int borderSize = 2) : base(baseSize, borderSize) {
            BuildingRects = BuildingRectsFromBuildings;
            MovingBuildingsRects = MovingBuildings;
            WallsPoints = WallRectsFromBuildings;
            MovingWallsPoints = MovingWalls;
            TrapPoints = TrapRectsFromBuildings;
            ObstacleRects = ObstacleRectsFromBuildings;
        }

        public event Action OnSelectedMovingUpdate;

        /// <summary>
        /// Changes here take effect only at the next Recreate or UpdateOnlyMoving, since the
        /// iterators read the list while drawing.
        /// </summary>
        public IList<ICityObject> SkipObjects { get; set; }

        public void Set(City city) {
            // Cast is deferred, so later changes to city.Buildings appear on the next redraw.
            _buildings = city.Buildings.Cast<IBuilding>();
            _obstacles = city.Obstacles;
            Recreate(true);
        }

        public void Set(IEnumerable<IBuilding> buildings, IEnumerable<Obstacle> obstacles) {
            _buildings = buildings;
            _obstacles = obstacles;
            Recreate(true);
        }

        public void UpdateOnlyMoving() {
            // Only the two moving bits are cleared, so the static layers stay. This path raises
            // OnSelectedMovingUpdate but not OnUpdate.
            ClearMask(MaskMovingBuilding | MaskMovingWall);
            DrawMovingWalls();
            DrawMovingBuildings();
            if (OnSelectedMovingUpdate != null) {
                OnSelectedMovingUpdate();
            }
        }

        private IEnumerable<FRect> BuildingRectsFromBuildings {
            get {
                if (_buildings != null) {
                    foreach (var item in _buildings) {
                        var type = item.Description.SpecialType;
                        if (type != SpecialBuilding.Trap && type != SpecialBuilding.Wall && type != SpecialBuilding.TurretTesla) {
                            // A level 0 building is drawn only while under construction.
                            if (item.Level != 0 || item.UnderConstruction) {
                                if (!IsSelected(item)) {
                                    yield return item.Rect();
                                }
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<FVector> WallRectsFromBuildings {
            get {
                if (_buildings != null) {
                    foreach (var item in _buildings) {
                        // Walls here are matched by SpecialType, unlike GridForBattle, which uses
                        // IsWall.
                        if (item.Description.SpecialType == SpecialBuilding.Wall && !IsSelected(item)) {
                            yield return item.Position;
                        }
                    }
                }
            }
        }

        private IEnumerable<FVector> MovingWalls {
            get {
                if (SkipObjects != null) {
                    for (int i = 0; i < SkipObjects.Count; i++) {
                        // Each entry is resolved to its original object to learn its type, but the
                        // point yielded comes from the entry itself.
                        var b = MovingObjectUtils.OriginalObject(SkipObjects[i]) as IBuilding;
                        if (b != null && b.Description.SpecialType == SpecialBuilding.Wall) {
                            yield return SkipObjects[i].Position;
                        }
                    }
                }
            }
        }

        private IEnumerable<FRect> MovingBuildings {
            get {
                if (SkipObjects != null) {
                    for (int i = 0; i < SkipObjects.Count; i++) {
                        // Traps, walls and tesla turrets are excluded here just as in the static
                        // building layer. The rect drawn is the entry's own, so a selected
                        // building shows where it now sits.
                        var b = MovingObjectUtils.OriginalObject(SkipObjects[i]) as IBuilding;
                        if (b != null) {
                            var type = b.Description.SpecialType;
                            if (type != SpecialBuilding.Wall && type != SpecialBuilding.Trap && type != SpecialBuilding.TurretTesla) {
                                yield return SkipObjects[i].Rect();
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<FVector> TrapRectsFromBuildings {
            get {
                if (_buildings != null) {
                    foreach (var item in _buildings) {
                        var type = item.Description.SpecialType;
                        if (type == SpecialBuilding.Trap || type == SpecialBuilding.TurretTesla) {
                            if (!IsSelected(item)) {
                                // Only the width is tested. Width 1 gives the single Position
                                // cell, and anything wider yields every tile of RectTiles. For
                                // example, X1=4, X2=6, Y1=7, Y2=9 gives (4,7), (4,8), (5,7),
                                // (5,8).
                                if (item.Description.Width.IntValue == 1) {
                                    yield return item.Position;
                                } else {
                                    var r = item.RectTiles();
                                    for (int x = r.X1; x < r.X2; x++) {
                                        for (int y = r.Y1; y < r.Y2; y++) {
                                            yield return new FVector(x, y);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<FRect> ObstacleRectsFromBuildings {
            get {
                if (_obstacles != null) {
                    foreach (var item in _obstacles) {
                        // Flying obstacles take up no cells in this grid.
                        if (!ObstacleUtils.IsFlyingObstacle(item)) {
                            yield return item.Rect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An object counts as selected if it is a SkipObjects entry itself or shares an original
        /// object with one. So a building matches an entry whose OriginalObject is that building,
        /// and the reverse also holds.
        /// </summary>
        private bool IsSelected(ICityObject obj) {
            if (SkipObjects != null) {
                var originalObj = MovingObjectUtils.OriginalObject(obj);
                for (int i = 0; i < SkipObjects.Count; i++) {
                    var skip = SkipObjects[i];
                    if (obj == skip || originalObj == MovingObjectUtils.OriginalObject(skip)) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
