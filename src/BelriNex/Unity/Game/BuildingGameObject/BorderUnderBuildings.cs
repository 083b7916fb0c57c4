/*
 * Builds a stack of mesh layers that outline building cells on a shared GridForRects and fades
 * them in and out together. All layers live under one container GameObject. A rect update or a
 * newly added layer only sets NeedFullUpdate, and the next Update call rebuilds every layer's
 * mesh. A TweenFloat supplies an alpha scale that Update pushes into each layer's material while
 * the tween runs. ShowThenHideAnim schedules a hide tween to start a set wait after the show tween
 * ends. A layer's GameObject is active only when it is marked visible, has vertices and its alpha
 * is above zero.
 */
using Common.Nexus;
using UnityEngine;
using Common.Geometry;
using Unity.Bundles;
using Unity.Utils;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BorderUnderBuildings
    {
        /// <summary>
        /// Tween lengths used by the show and hide helpers; DisplayGridDuration is the pause
        /// between the show tween ending and the hide tween starting.
        /// </summary>
        private const float EnableGridDuration = 0.3f;
        private const float EnableHomeGridDuration = 1f;
        private const float HideGridDuration = 1f;
        private const float DisplayGridDuration = 5f;

        /// <summary>
        /// Default local Y of the container, which places the grid just below the parent's origin.
        /// </summary>
        public const float YPos = -0.3f;

        protected const string LayerNameEmpty = "Empty";
        protected const string LayerNameBuildingsborder = "BuildingsBorder";

        protected readonly GameObject Container;
        internal readonly GridForRects Rects;
        protected readonly List<GridLayer> Layers;

        protected readonly TweenFloat Anim;
        /// <summary>
        /// Set by AddLayer and by rect updates, and cleared when Update rebuilds the layers, so
        /// several changes in one frame cost a single rebuild.
        /// </summary>
        protected bool NeedFullUpdate;

        /// <summary>
        /// Time.time at which the scheduled hide tween starts; 0 means no hide is pending.
        /// </summary>
        private float _hideAfter;
        private float _hideAfterShowDuration;

        public BorderUnderBuildings(Transform parent, GridForRects rects, float yPos)
        {
            Rects = rects;
            // Rect changes only mark the grid dirty; the meshes are rebuilt later in Update.
            Rects.OnUpdate += RectsUpdated;

            Layers = new List<GridLayer>(4);

            Anim = new TweenFloat(0, 1);
            // A zero-length, non-hiding tween gives the animation a defined starting state.
            Anim.StartTween(0, false);

            Container = new GameObject("GridUnderBuildings");
            Container.transform.SetParent(parent, false);
            Container.transform.localPosition = new Vector3(0, yPos, 0);
        }

        public BorderUnderBuildings(Transform parent, GridForRects rects)
            : this(parent, rects, YPos)
        {
        }

        public bool Visible
        {
            get { return Container.activeSelf; }
            set { Container.SetActive(value); }
        }

        public void AddLayerEmpty(Material material)
        {
            AddLayer(new SolidGridLayer(Rects, 0, 0, LayerNameEmpty, Container.transform, material));
        }

        public void AddLayerBuildings(Material material)
        {
            // The three numbers are passed on to BitGridMesh.CreateBorder as the border mask, the
            // building mask and the margin.
            AddLayer(new BuildingsGridLayer(Rects,
                6,
                41,
                -1,
                LayerNameBuildingsborder,
                Container.transform, material));
        }

        public virtual void Recreate()
        {
            // The flag is cleared before the rebuild, so the work is not repeated on the next
            // Update.
            NeedFullUpdate = false;

            foreach (var layer in Layers)
                layer.Recreate();
        }

        public virtual void Update()
        {
            if (NeedFullUpdate)
            {
                NeedFullUpdate = false;
                Recreate();
            }

            // The scheduled hide is checked only after the current tween has finished, so a
            // pending hide never cuts the show tween short.
            if (!Anim.Finished)
            {
                Anim.Update();
                UpdateAnimMaterials();
            }
            else if (_hideAfter > 0 && _hideAfter <= Time.time)
            {
                // The schedule is cleared first so that the hide fires only once.
                _hideAfter = 0;
                ShowHideAnim(true, _hideAfterShowDuration);
            }
        }

        public void ShowHideAnim(bool hide)
        {
            // With no explicit duration, hiding uses HideGridDuration and showing uses
            // EnableGridDuration.
            ShowHideAnim(hide, hide ? HideGridDuration : EnableGridDuration);
        }

        public void ShowHideAnim(bool hide, float duration)
        {
            // Any explicit show or hide cancels a pending scheduled hide.
            _hideAfter = 0;
            // When StartTween returns false, the current alpha is applied to the layers here at
            // once instead of waiting for Update.
            if (! Anim.StartTween(duration, hide))
                UpdateAnimMaterials();
        }

        public void ShowThenHideAnim(float showDuration, float wait, float hideDuration)
        {
            ShowHideAnim(false, showDuration);
            // This must follow ShowHideAnim, which resets _hideAfter. For example, if FinishTime
            // is 10.3 and wait is 5, the hide starts on the first Update with Time.time at or
            // after 15.3.
            _hideAfter = Anim.FinishTime + wait;
            _hideAfterShowDuration = hideDuration;
        }

        public void ShowThenHideForBattle()
        {
            ShowThenHideAnim(EnableGridDuration, DisplayGridDuration, HideGridDuration);
        }

        public void ShowThenHideForHome()
        {
            ShowThenHideAnim(EnableHomeGridDuration, DisplayGridDuration, HideGridDuration);
        }

        protected void AddLayer(GridLayer layer)
        {
            Layers.Add(layer);
            // The new layer's mesh is built on the next Update, not here.
            NeedFullUpdate = true;
        }

        protected GridLayer GetLayer(string name)
        {
            // Linear search that returns the first layer with a matching name, or null if none
            // matches.
            foreach (var layer in Layers)
            {
                if (layer.Name == name)
                    return layer;
            }

            return null;
        }

        private void RectsUpdated()
        {
            NeedFullUpdate = true;
        }

        protected void UpdateAnimMaterials()
        {
            foreach (var layer in Layers)
                layer.SetAlpha(Anim.Value);
        }

        /// <summary>
        /// Base for one grid layer. It owns a child GameObject with a MeshFilter and a
        /// MeshRenderer. Subclasses fill Mesh in RecreateMesh, and the base class then decides from
        /// the result whether the object is active.
        /// </summary>
        protected abstract class GridLayer
        {
            public readonly GameObject Layer;
            public readonly Mesh Mesh;
            public readonly Material Mat;

            private readonly float _alphaOriginal;
            /// <summary>
            /// True once the scaled alpha has dropped to zero or below; the object then stays
            /// inactive until the alpha rises again.
            /// </summary>
            private bool _absTransparent;


            public string Name { get; private set; }

            public bool HasTriangles { get; private set; }

            private bool _visible = true;
            public bool Visible
            {
                get { return _visible; }
                set
                {
                    _visible = value;
                    UpdateVisible();
                }
            }

            protected GridLayer(string name, Transform parent, Material material)
            {
                Name = name;

                Layer = new GameObject(name);
                Layer.transform.SetParent(parent, false);

                Mesh = new Mesh();

                var filter = Layer.AddComponent<MeshFilter>();
                filter.mesh = Mesh;

                var renderer = Layer.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = material;

                // Reading renderer.material gives this renderer its own material instance, so the
                // alpha changes below do not touch the shared material. The alpha read here
                // becomes the full-opacity value for SetAlpha.
                Mat = renderer.material;
                _alphaOriginal = Mat.color.a;
            }

            public void Recreate()
            {
                RecreateMesh();

                // An empty mesh, for example when no cell matches, keeps the layer's object
                // inactive.
                HasTriangles = Mesh.vertexCount > 0;

                UpdateVisible();
            }

            protected abstract void RecreateMesh();

            public void SetAlpha(float alphaScale)
            {
                var color = Mat.color;

                // Scales against the material's original alpha, not the current one. For example,
                // an original alpha of 0.6 and a scale of 0.5 give 0.3.
                color.a = _alphaOriginal * alphaScale;

                Mat.color = color;

                var newAbsTransparent = color.a <= 0;

                // The active state is refreshed only when the alpha crosses zero, not on every
                // call.
                if (newAbsTransparent != _absTransparent)
                {
                    _absTransparent = newAbsTransparent;
                    UpdateVisible();
                }
            }

            protected void UpdateVisible()
            {
                // All three conditions must hold for the layer's object to be active.
                Layer.SetActive(Visible && HasTriangles && !_absTransparent);
            }
        }

        protected abstract class GridLayerWithRects : GridLayer
        {
            protected GridForRects Rects { get; private set; }

            protected GridLayerWithRects(GridForRects rects, string name, Transform parent, Material material)
                : base(name, parent, material)
            {
                Rects = rects;
            }
        }

        /// <summary>
        /// Layer whose mesh BitGridMesh.CreateSolidGrid builds from the rect grid, using the value
        /// and mask given at construction.
        /// </summary>
        protected class SolidGridLayer : GridLayerWithRects
        {
            private readonly int _value;
            private readonly int _mask;

            public SolidGridLayer(GridForRects rects, int value, int mask, string name, Transform parent, Material material)
                : base(rects, name, parent, material)
            {
                _mask = mask;
                _value = value;
            }

            protected override void RecreateMesh()
            {
                BitGridMesh.CreateSolidGrid(Rects, Mesh, _value, _mask);
            }
        }
        
        /// <summary>
        /// Layer whose mesh BitGridMesh.CreateBorder builds from the rect grid, using the border
        /// mask, building mask and margin given at construction.
        /// </summary>
        protected class BuildingsGridLayer : GridLayerWithRects
        {
            private readonly int _borderMask;
            private readonly int _buildingMask;
            private readonly int _margin;

            public BuildingsGridLayer(GridForRects rects, int borderMask, int buildingMask, int margin, string name, Transform parent, Material material)
                : base(rects, name, parent, material)
            {
                _borderMask = borderMask;
                _buildingMask = buildingMask;
                _margin = margin;
            }

            protected override void RecreateMesh()
            {
                BitGridMesh.CreateBorder(Rects, Mesh, _borderMask, _buildingMask, _margin);
            }
        }
    }
}
