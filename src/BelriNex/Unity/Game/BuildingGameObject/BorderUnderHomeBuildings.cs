/*
 * Specialises the under-building grid for the home base. It adds layers for the base border,
 * obstacles, the cells of the selected objects and wrong positions, and switches them by selection
 * mode and move state. When a move starts, the selected objects are handed to GridForBuildings as
 * SkipObjects and the grid is rebuilt. During the move, UpdateMoving redraws either the selected
 * layer or the wrong-position layer from the cells the selected objects cover. Unless DontHide is
 * set, each change of state also starts a show, hide or show-then-hide tween.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.User;
using UnityEngine;
using Unity.Bundles;
using Unity;
using System;
using Unity.Utils;
using Common.Nexus;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BorderUnderHomeBuildings : BorderUnderBuildings
    {
        /// <summary>
        /// Local Y given to the selected and wrong-position layers, which raises them above the
        /// other layers.
        /// </summary>
        public const float SelectedLayerYPos = 0.35f;

        private const string LayerNameBaseborder = "BaseBorder";
        private const string LayerNameObstacles = "Obstacles";
        private const string LayerNameSelected = "Selected";
        private const string LayerNameWrongPositions = "WrongPositions";
        private const string LayerNameSpecial = "Special";

        public enum SelectMode
        {
            None,
            Building,
            Obstacle,
        }

        private bool _movingOn;

        private SelectMode _selected;

        /// <summary>
        /// Looked up by name in the constructor, so they depend on the matching AddLayer calls
        /// having run first.
        /// </summary>
        private readonly GridLayer _layerBuildingsborder;
        private readonly GridLayer _layerBaseborder;
        private readonly GridLayer _layerSelected;
        private readonly GridLayer _layerWrongPositions;

        /// <summary>
        /// Null until AddSpecialObjects is called; SetSpecial does nothing before then.
        /// </summary>
        private GridLayer _layerSpecial;

        public BorderUnderHomeBuildings(
            Transform parent, 
            GridForBuildings rects,
            bool dontHide,
            IEnumerable<IMovingObject> allSelectedObjects)
            : base(parent, rects)
        {
            // This must be set before the layers are created. SelectedPoints reads
            // AllSelectedObjects every time it is enumerated, so assigning the property later also
            // changes what the selected layers draw.
            AllSelectedObjects = allSelectedObjects;
            DontHide = dontHide;

            AddLayerEmpty(Share.PrefabLinks.GridHomeEmpty);
            AddLayerBuildings(Share.PrefabLinks.GridHomeBorder);
            AddLayerBaseBorder(Share.PrefabLinks.GridHomeBorder);
            AddLayerObstacles(Share.PrefabLinks.GridHomeObastacleBorder);
            AddLayerSelected(Share.PrefabLinks.GridHomeSelected);
            AddLayerWrongPositions(Share.PrefabLinks.GridHomeError);

            _layerBuildingsborder = GetLayer(LayerNameBuildingsborder);
            _layerBaseborder = GetLayer(LayerNameBaseborder);
            _layerSelected = GetLayer(LayerNameSelected);
            _layerWrongPositions = GetLayer(LayerNameWrongPositions);

            ChangeYPos(_layerSelected, SelectedLayerYPos);
            ChangeYPos(_layerWrongPositions, SelectedLayerYPos);

            // A zero-length tween that starts the grid hidden unless dontHide is set; the alpha is
            // applied at once so the first frame already shows the right state.
            Anim.StartTween(0, !dontHide);
            UpdateAnimMaterials();
        }

        public bool MovingOn
        {
            get { return _movingOn; }
            set
            {
                // MovingStart and MovingStop run only when the value actually changes.
                if (value != _movingOn)
                {
                    _movingOn = value;

                    if (_movingOn)
                        MovingStart();
                    else
                        MovingStop();
                }
            }
        }

        public SelectMode Selected
        {
            get { return _selected; }
            set
            {
                // The handler runs even when the mode is unchanged. An unknown value throws before
                // _selected is stored.
                switch (value)
                {
                    case SelectMode.None:
                        OnSelectedNone();
                        break;
                    case SelectMode.Building:
                        OnSelectedBuilding();
                        break;
                    case SelectMode.Obstacle:
                        OnSelectedObstacle();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, null);
                }

                _selected = value;
            }
        }

        public IEnumerable<IMovingObject> AllSelectedObjects { get; set; }

        public bool DontHide { get; set; }

        public bool ShowBuildingsBorderWhenSelectedObstacle { get; set; }

        /// <summary>
        /// Adds a layer of extra cells given as (x, y) pairs. A yPos of zero leaves the layer at
        /// the container's height.
        /// </summary>
        public void AddSpecialObjects(IEnumerable<KeyValuePair<int, int>> specialObjects, Material material, float yPos = 0)
        {
            _layerSpecial = new SelectedGridLayer(specialObjects, LayerNameSpecial, Container.transform, material);
            AddLayer(_layerSpecial);

            if (!yPos.IsZero())
                ChangeYPos(_layerSpecial, yPos);
        }

        public void SetSpecial(bool visible, bool recreate)
        {
            if (_layerSpecial != null)
            {
                _layerSpecial.Visible = visible;
                
                // Passing recreate rebuilds the mesh at once instead of waiting for the next full
                // update.
                if (recreate)
                    _layerSpecial.Recreate();
            }
        }

        /// <summary>
        /// Called while a move is in progress; outside a move it returns at once. Only the layer
        /// that matches hasWrongPosition is made visible and rebuilt, which avoids building both
        /// meshes.
        /// </summary>
        public void UpdateMoving(bool hasWrongPosition)
        {
            if (!MovingOn)
                return;

            ((GridForBuildings)Rects).UpdateOnlyMoving();

            _layerSelected.Visible = ! hasWrongPosition;
            _layerWrongPositions.Visible = hasWrongPosition;

            if (hasWrongPosition)
                _layerWrongPositions.Recreate();
            else
                _layerSelected.Recreate();
        }

        /// <summary>
        /// The skip list is a snapshot taken when the move starts. Setting NeedFullUpdate makes the
        /// next Update rebuild every layer from the regenerated grid.
        /// </summary>
        private void MovingStart()
        {
            ((GridForBuildings)Rects).SkipObjects = GetSelectedObjects();
            Rects.Recreate(false);
            NeedFullUpdate = true;

            _layerSelected.Visible = true;
            _layerWrongPositions.Visible = false;

            if (! DontHide)
                ShowHideAnim(false);
        }

        /// <summary>
        /// Clears the skip list so the grid includes all objects again, hides both move layers and,
        /// unless DontHide is set, shows the grid briefly.
        /// </summary>
        private void MovingStop()
        {
            ((GridForBuildings)Rects).SkipObjects = null;
            Rects.Recreate(false);
            NeedFullUpdate = true;

            _layerSelected.Visible = false;
            _layerWrongPositions.Visible = false;

            if (!DontHide)
                ShowThenHideForHome();
        }

        private void OnSelectedObstacle()
        {
            // Exactly one of the two borders is shown, depending on
            // ShowBuildingsBorderWhenSelectedObstacle.
            _layerBuildingsborder.Visible = ShowBuildingsBorderWhenSelectedObstacle;
            _layerBaseborder.Visible = ! ShowBuildingsBorderWhenSelectedObstacle;

            if (!DontHide)
                ShowThenHideForHome();
        }

        private void OnSelectedBuilding()
        {
            _layerBuildingsborder.Visible = true;

            _layerBaseborder.Visible = false;

            if (!DontHide)
                ShowThenHideForHome();
        }

        private void OnSelectedNone()
        {
            // Clearing the selection also ends any move in progress through the MovingOn setter.
            MovingOn = false;

            if (!DontHide)
                ShowHideAnim(true);
        }

        private void AddLayerBaseBorder(Material material)
        {
            // Uses BaseBorderGridLayer, so this border's mesh stays as it was after its first
            // non-empty build.
            AddLayer(new BaseBorderGridLayer(Rects,
               2,
               1,
                -1,
                LayerNameBaseborder,
                Container.transform, material));
        }

        private void AddLayerObstacles(Material material)
        {
            AddLayer(new SolidGridLayer(Rects, 0, 256, LayerNameObstacles, Container.transform, material));
        }

        private void AddLayerSelected(Material material)
        {
            var layer = new SelectedGridLayer(SelectedPoints, LayerNameSelected, Container.transform, material);
            // Starts hidden; MovingStart makes it visible.
            layer.Visible = false;
            AddLayer(layer);
        }

        private void AddLayerWrongPositions(Material material)
        {
            var layer = new SelectedGridLayer(SelectedPoints, LayerNameWrongPositions, Container.transform, material);
            layer.Visible = false;
            AddLayer(layer);
        }

        /// <summary>
        /// Changes only the local Y of the layer object and leaves X and Z as they are.
        /// </summary>
        private void ChangeYPos(GridLayer layer, float y)
        {
            var pos = layer.Layer.transform.localPosition;
            pos.y = y;
            layer.Layer.transform.localPosition = pos;
        }

        /// <summary>
        /// Lazy sequence of the integer cells covered by each selected object, with the upper
        /// bounds excluded. For example, a rect with X1=4, X2=6, Y1=4 and Y2=6 yields (4,4), (5,4),
        /// (4,5) and (5,5). It yields nothing when AllSelectedObjects is null.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> SelectedPoints
        {
            get
            {
                if (AllSelectedObjects != null)
                {
                    foreach (var obj in AllSelectedObjects)
                    {
                        var rect = FRect.FromCenterAndSize(obj.Position, obj.Size);

                        var x1 = rect.X1.ToInt();
                        var y1 = rect.Y1.ToInt();
                        var x2 = rect.X2.ToInt();
                        var y2 = rect.Y2.ToInt();

                        for (var y = y1; y < y2; y++)
                            for (var x = x1; x < x2; x++)
                                yield return new KeyValuePair<int, int>(x, y);
                    }
                }   
            }
        }

        /// <summary>
        /// Copies the current selection into a new list, which is empty when AllSelectedObjects is
        /// null, so later changes to the selection do not alter the skip list.
        /// </summary>
        private IList<ICityObject> GetSelectedObjects()
        {
            var list = new List<ICityObject>(8);

            if (AllSelectedObjects != null)
            {
                foreach (var obj in AllSelectedObjects)
                    list.Add(obj);
            }

            return list;
        }

        /// <summary>
        /// Layer built from an enumerable of cells rather than from the rect grid. The enumerable
        /// is read again on every Recreate, so each rebuild reflects the current points.
        /// </summary>
        protected class SelectedGridLayer : GridLayer
        {
            private readonly IEnumerable<KeyValuePair<int, int>> _points;

            public SelectedGridLayer(IEnumerable<KeyValuePair<int, int>> points, string name, Transform parent, Material material)
                : base(name, parent, material)
            {
                _points = points;
            }

            protected override void RecreateMesh()
            {
                BitGridMesh.CreateSolidPoints(_points, Mesh);
            }
        }

        protected class BaseBorderGridLayer : BuildingsGridLayer
        {
            public BaseBorderGridLayer(GridForRects rects, int borderMask, int buildingMask, int margin, string name, Transform parent, Material material)
                : base(rects, borderMask, buildingMask, margin, name, parent, material)
            {
            }

            /// <summary>
            /// The mesh is built once. After a build that produced vertices, later Recreate calls
            /// keep the existing mesh; an empty first build is retried on the next Recreate.
            /// </summary>
            protected override void RecreateMesh()
            {
                if (! HasTriangles)
                    base.RecreateMesh();
            }
        }
    }
}
