/*
 * Animates a wheel-and-plunger mechanism. Each frame the Wheel turns about Axis, Plunger is
 * carried around a circle centred on the wheel's local position, and both Plunger and Forcer are
 * turned to point along the line from the plunger to the forcer's starting position. The turning
 * rate comes from the inherited _speed. When RotateOnlyWhenVisible is set, the animation runs only
 * between OnBecameVisible and OnBecameInvisible.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class PlungerController : UniformExtraSpeedRotateBehaviour, IRotateWhenVisibleBehaviour
    {
        public Transform Wheel;
        public Transform Plunger;
        public Transform Forcer;

        public Vector3 Axis = Vector3.forward;
        public Vector3 PlungerDirection = Vector3.right;

        [SerializeField]
        private bool _rotateOnlyWhenVisible = true;
        private float _angle;
        private Vector3 _plungerOffset;
        private Vector3 _wheelLocalPosition;
        private Vector3 _plungerLocalPosition;
        private Vector3 _forcerLocalPosition;

        public bool RotateOnlyWhenVisible
        {
            get { return _rotateOnlyWhenVisible; }
            set { _rotateOnlyWhenVisible = value; }
        }

        public void Start()
        {
            _wheelLocalPosition = Wheel.localPosition;
            // The plunger's offset from the wheel is recorded once, from the scene layout, and is
            // then rotated each frame. The starting positions of Wheel and Forcer are kept fixed
            // from this point on.
            _plungerOffset = Plunger.localPosition - _wheelLocalPosition;
            _forcerLocalPosition = Forcer.localPosition;

            _angle = Random.Range(-Mathf.PI, Mathf.PI);

            if (RotateOnlyWhenVisible)
            {
                // The component starts disabled and waits for OnBecameVisible to turn it on.
                enabled = false;
            }
        }

        public void Update()
        {
            // The factor 360/60 treats _speed as revolutions per minute. For example, 10 gives 60
            // degrees per second.
            var totalAngle = Time.deltaTime * _speed * (360f / 60f);
            _angle += totalAngle;
            var rot = Quaternion.AngleAxis(_angle, Axis);
            _plungerLocalPosition = (_wheelLocalPosition + rot * _plungerOffset);
            Plunger.localPosition = _plungerLocalPosition;
            Wheel.localRotation = rot;

            var forcer = _forcerLocalPosition - _plungerLocalPosition;
            // FromToRotation turns PlungerDirection onto the plunger-to-forcer vector, so both
            // parts stay aligned along the rod as the wheel turns.
            var rot2 = Quaternion.FromToRotation(PlungerDirection, forcer);
            Plunger.localRotation = rot2;
            Forcer.localRotation = rot2;
        }
        public void OnBecameVisible()
        {
            if (RotateOnlyWhenVisible)
            {
                enabled = true;
            }
        }

        public void OnBecameInvisible()
        {
            if (RotateOnlyWhenVisible)
            {
                enabled = false;
            }
        }
    }
}
