/*
 * Keeps one instance of a highlight prefab under a parent transform, placed at a PvE cell's view
 * position. Assigning a different Prefab destroys the current instance and creates a new one;
 * assigning null only removes it. Destroy clears both the instance and the prefab.
 */
using Common.Geometry;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveCellHighlighComponent : IDestroyableComponent
    {
        private readonly Transform _parent;
        private GameObject _prefab;

        public PveCellHighlighComponent(Vector position, GameObject prefab, Transform parent)
        {
            // _parent is set first because assigning Prefab below instantiates under it at once.
            _parent = parent;

            Position = position;
            Prefab = prefab;
        }

        public Vector Position { get; private set; }
        public GameObject Model { get; private set; }

        public GameObject Prefab
        {
            get { return _prefab; }
            set
            {
                // Reassigning the same prefab keeps the existing instance.
                if (value != _prefab)
                {
                    Destroy();
                    _prefab = value;
                    if (_prefab != null)
                    {
                        Model = Object.Instantiate(_prefab);
                        // worldPositionStays false keeps the prefab's local transform relative to
                        // the parent, so the cell position set next is local to the parent.
                        Model.transform.SetParent(_parent, false);
                        UpdatePosition();
                    }
                }
            }
        }

        public void Destroy()
        {
            // Clearing the prefab too means a later assignment of the same prefab builds a new
            // instance.
            _prefab = null;
            if (Model != null)
            {
                Object.Destroy(Model);
                Model = null;
            }
        }

        private void UpdatePosition()
        {
            var obj = Model;
            if (obj != null)
            {
                obj.transform.localPosition = ViewPve.CellCenter2View(Position);
            }
        }
    }
}
