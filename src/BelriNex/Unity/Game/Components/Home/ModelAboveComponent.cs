/*
 * Keeps a separate model hovering above an owner transform: every Update places it at the owner's
 * TransformPoint of a local offset. That offset is computed once per owner, after the owner has
 * children, by raising the given offset by the distance from the owner's position up to the top of
 * its bounds. Assigning a different Owner forces that calculation again. Destroy removes the
 * model.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class ModelAboveComponent : IUpdatableComponent, IDestroyableComponent
    {
        private Transform _owner;
        private bool _initedLocalOffset;
        private readonly Vector3 _offset;
        private Vector3 _localOffset;

        public ModelAboveComponent(GameObject model, Transform owner, Vector3 offset)
        {
            _owner = owner;
            Model = model;
            _offset = offset;
            _localOffset = offset;
        }

        public Transform Owner
        {
            get { return _owner; }
            set
            {
                // Re-measures only when the owner actually changes.
                if (value != _owner)
                {
                    _owner = value;
                    _initedLocalOffset = false;
                }
            }
        }

        public GameObject Model { get; private set; }

        public void Update()
        {
            if (Owner == null)
            {
                return;
            }
            if (!_initedLocalOffset && Owner.childCount > 0) //Owner приемлемо инициализирован
            {
                _initedLocalOffset = true;
                CalcLocalOffsetPosition();
            }
            // Until the owner has children, the raw offset is used unchanged.
            Model.transform.position = Owner.TransformPoint(_localOffset);
        }

        public void Destroy()
        {
            if (Model != null)
            {
                Object.Destroy(Model);
                Model = null;
            }
        }

        protected virtual void CalcLocalOffsetPosition()
        {
            // Example: an offset of (0,0.5,0), an owner at y=1 and a bounds top at y=3 give a
            // local y of 0.5 + 2 = 2.5.
            Bounds bounds = Utils.CalcBounds(Owner.gameObject);
            Vector3 deltaFromOwnerPosition = bounds.max - Owner.position;
            _localOffset = _offset;
            _localOffset.y += deltaFromOwnerPosition.y;
        }
    }

}
