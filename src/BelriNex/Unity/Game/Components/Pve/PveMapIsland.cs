/*
 * Holds the scene data for one island prefab. That data is a list of map cells, each with the
 * objects drawn on it, plus objects shown regardless of fog, plus a factory that can be normal or
 * destroyed. Both the revealed state of the cells and the factory state feed UpdateObjects, which
 * turns each object on or off and reports whether anything toggled. Init lazily builds cached cell
 * vectors and visibility flags from Position on the first use of PVectors, HasCoord, UpdateVisible
 * or UpdateFactoryState. Each PveCell works out in advance which of its objects represent the cell
 * on an icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Pve;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMapIsland : MonoBehaviour
    {
        public GameObject[] IslandDown;
        public GameObject[] Smokes;
        public GameObject[] SpecialColliders;
        public GameObject[] FactoryNormalState;
        public GameObject[] FactoryDestroyedState;
        public PveFactoryType FactoryId;
        public Vector3 FactoryPos, FactoryScale;

        [Header("-= Заполняется автоматически =-")]
        public PveCell[] Position;

        public PveObjectAbove[] AllwayVisible;

        // ---

        private bool _inited;
        /// <summary>
        /// Cell coordinates copied from Position by Init, in the same order and with the length
        /// Position had at that time.
        /// </summary>
        private global::Common.Geometry.Vector[] _position;
        /// <summary>
        /// Per-cell revealed flags written by UpdateVisible; they are all false right after Init,
        /// so cell objects stay hidden until the first visibility pass.
        /// </summary>
        private bool[] _visible;
        private bool _destroyed;

        public bool Destroyed
        {
            get { return _destroyed; }
            // Only an actual change reaches UpdateFactoryState, which also re-applies object
            // activity.
            set { if (_destroyed != value) UpdateFactoryState(value); }
        }

        public global::Common.Geometry.Vector[] PVectors
        {
            get
            {
                if (!_inited) Init();
                return _position;
            }
        }

        public bool HasCoord(global::Common.Geometry.Vector pos)
        {
            if (!_inited) Init();
            return _position.Contains(pos);
        }

        public GameObject GetObjectForIcon(global::Common.Geometry.Vector pos)
        {
            // Scans Position directly without calling Init. Returns the first active icon
            // candidate of the matching cell, or null if no cell matches or none of its candidates
            // is active.
            for (int i = 0; i < Position.Length; i++)
            {
                var item = Position[i];
                if (item.X == pos.X && item.Y == pos.Y && item.ObjectsForIcon != null)
                {
                    for (int j = 0, n = item.ObjectsForIcon.Length; j < n; j++)
                    {
                        var obj = item.ObjectsForIcon[j];
                        if (obj != null && obj.activeSelf)
                            return obj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A cell counts as visible when the map reports it revealed. fullVisible ends true only if
        /// every cell is revealed, and it stays true when there are no cells. partiallyVisible is
        /// true if at least one cell is revealed. The return value says whether any object changed
        /// its active state.
        /// </summary>
        public bool UpdateVisible(PveMap map, out bool partiallyVisible, out bool fullVisible)
        {
            if (!_inited) Init();
            fullVisible = true;
            partiallyVisible = false;
            for (int i = 0; i < Position.Length; i++)
            {
                var cell = Position[i];
                var visible = map.Revealed(cell.X, cell.Y);
                _visible[i] = visible;
                if (visible)
                    partiallyVisible = true;
                else
                    fullVisible = false;
            }
            return UpdateObjects();
        }

        public void UpdateFactoryState(bool destroyed)
        {
            if (!_inited) Init();
            _destroyed = destroyed;
            UpdateObjects();
        }

        //-------------------------------------------------------------------------

        private bool UpdateObjects()
        {
            var result = false;
            for (int i = 0; i < Position.Length; i++)
            {
                var cell = Position[i];
                // Cells beyond the cached flag array, that is, cells added to Position after Init,
                // are treated as visible.
                var visible = i < _visible.Length ? _visible[i] : true;
                var arr = cell.Objects;
                for (int j = 0, n = arr.Length; j < n; j++)
                {
                    var obj = arr[j];
                    if (obj == null || obj.Object == null)
                    {
                        if (Application.isEditor)
                            Debug.LogWarningFormat("cell name: {0}, x {1}, y {2} has null object", cell.Name, cell.X, cell.Y);
                        continue;
                    }
                    // An object is shown only when its cell is visible and its state flag matches.
                    // OnlyNormalState hides it once the factory is destroyed, and
                    // OnlyDestroyedState hides it until then. With neither flag set, the object
                    // follows visibility alone.
                    var active = visible && ((!obj.OnlyNormalState || !_destroyed) && (!obj.OnlyDestroyedState || _destroyed));
                    if (obj.Object.activeSelf != active)
                    {
                        result = true;
                        obj.Object.SetActive(active);
                    }
                }
            }
            // These objects ignore fog and follow only the factory state.
            var arr2 = AllwayVisible;
            for (int j = 0, n = arr2.Length; j < n; j++)
            {
                var obj = arr2[j];
                var active = (!obj.OnlyNormalState || !_destroyed) && (!obj.OnlyDestroyedState || _destroyed);
                if (obj.Object.activeSelf != active)
                {
                    result = true;
                    obj.Object.SetActive(active);
                }
            }
            return result;
        }

        private void Init()
        {
            // The flag is set first, and Init runs once even if Position later changes length.
            _inited = true;
            _visible = new bool[Position.Length];
            _position = new global::Common.Geometry.Vector[Position.Length];
            for (int i = 0; i < Position.Length; i++)
            {
                _position[i] = (global::Common.Geometry.Vector)Position[i];
                _visible[i] = false;
            }
        }

        // ---

        [Serializable()]
        public class PveCell
        {
            public string Name;
            public int X;
            public int Y;
            public PveObjectAbove[] Objects;
            public GameObject[] ObjectsForIcon; // <= 3 (одно здание состоянии Normal, Destroyed и AllwayVisible)

            public PveCell(int x, int y, PveObjectAbove[] objects)
            {
                Name = ViewPve.CoordXToString(x, false) + ViewPve.CoordYToString(y, false);
                X = x;
                Y = y;
                Objects = objects;
                if (objects != null)
                    ObjectsForIcon = FindBigObjects(objects);
            }

            /// <summary>
            /// Keeps the heaviest object in each of three groups: normal-only, destroyed-only and
            /// unflagged. Weight is three times the top height of the mesh bounds plus the squared
            /// horizontal extents. For example, center y 1 with extents (2, 1, 1) gives (1 + 1) * 3
            /// + 4 + 1 = 11. The result lists normal, then destroyed, then unflagged, skipping
            /// empty groups.
            /// </summary>
            private GameObject[] FindBigObjects(PveObjectAbove[] objects)
            {
                GameObject big = null;
                GameObject bigNormal = null;
                GameObject bigDestroy = null;
                var bigSize = 0f;
                var bigNormalSize = 0f;
                var bigDestroySize = 0f;
                foreach (var obj in objects)
                {
                    if (obj.Object == null) continue;
                    var bounds = Utils.CalcBigBoundOnlyMeshRender(obj.Object);
                    var extents = bounds.extents;
                    var weight = (bounds.center.y + extents.y) * 3 + extents.x * extents.x + extents.z * extents.z;
                    if (obj.OnlyNormalState)
                    {
                        if (bigNormal == null || bigNormalSize < weight)
                        {
                            bigNormalSize = weight;
                            bigNormal = obj.Object;
                        }
                    }
                    else if (obj.OnlyDestroyedState)
                    {
                        if (bigDestroy == null || bigDestroySize < weight)
                        {
                            bigDestroySize = weight;
                            bigDestroy = obj.Object;
                        }
                    }
                    else if (big == null || bigSize < weight)
                    {
                        bigSize = weight;
                        big = obj.Object;
                    }
                }
                var result = new List<GameObject>(3);
                if (bigNormal != null) result.Add(bigNormal);
                if (bigDestroy != null) result.Add(bigDestroy);
                if (big != null) result.Add(big);
                return result.ToArray();
            }

            public static explicit operator global::Common.Geometry.Vector(PveCell src)
            {
                return new global::Common.Geometry.Vector(src.X, src.Y);
            }
        }

        [Serializable()]
        public class PveObjectAbove
        {
            public GameObject Object;
            public bool OnlyNormalState;
            public bool OnlyDestroyedState;
        }

        public enum PveFactoryType
        {
            None,
            TypeA,
            TypeB,
            TypeC,
            TypeCastle,
            TypePirate,
            TypeD,
            TypeBrender,
        }
    }
}
