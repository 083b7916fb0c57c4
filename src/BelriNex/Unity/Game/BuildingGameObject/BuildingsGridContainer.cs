/*
 * Bundles a rect grid with a NeighborsController2 and at most one border object, and drives both
 * from a single Update. When the grid is a GridForBuildings, its moving-selection event asks the
 * neighbors controller to refresh. A border is made once by either CreateBorderHome or
 * CreateBorder; a second call of either throws.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public class BuildingsGridContainer {
        public readonly GridForRects Grid;
        public readonly NeighborsController2 NeighborsController;


        public BuildingsGridContainer(GridForRects grid, IEnumerable<IComponentForCityObject> componentForCityObject) {
            Grid = grid;

            NeighborsController = new NeighborsController2(grid);
            NeighborsController.ComponentForCityObject = componentForCityObject;

            var buildingGrid = Grid as GridForBuildings;
            if (buildingGrid != null) {
                buildingGrid.OnSelectedMovingUpdate += NeighborsController.NeedRefresh;
            }
        }

        public BorderUnderBuildings Border { get; private set; }

        /// <summary>
        /// This is null when no border exists, and also when CreateBorder built a plain
        /// BorderUnderBuildings.
        /// </summary>
        public BorderUnderHomeBuildings BorderHome {
            get {
                return Border as BorderUnderHomeBuildings;
            }
        }

        public void CreateBorderHome(Transform parent, IEnumerable<IMovingObject> allSelectedObjects, bool dontHide = false) {
            if (Border != null) {
                throw new Exception("Duplicate Border=" + Border);
            }

            // The grid is passed through an as-cast, so it arrives as null when the grid is not a
            // GridForBuildings, such as a GridForBattle.
            Border = new BorderUnderHomeBuildings(parent, Grid as GridForBuildings, dontHide, allSelectedObjects);
        }

        public void CreateBorder(Transform parent, Material emptyMat, Material buildingsMat) {
            if (Border != null) {
                throw new Exception("Duplicate Border=" + Border);
            }

            Border = new BorderUnderBuildings(parent, Grid);
            // The empty-cell layer is added before the buildings layer.
            Border.AddLayerEmpty(emptyMat);
            Border.AddLayerBuildings(buildingsMat);
        }

        public void Update() {
            if (Border != null) {
                Border.Update();
            }
            // The neighbors controller updates on every call, even when no border was ever
            // created.
            NeighborsController.Update();
        }
    }
}
