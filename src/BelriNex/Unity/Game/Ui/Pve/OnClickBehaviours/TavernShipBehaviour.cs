/*
 * A click moves Target out toward its start position plus Offset and back again, then disables the
 * component. Update advances _angle from 0 to PI at Speed radians per second and places Target by
 * sin squared of that angle. The full out-and-back takes PI / Speed seconds, about 1.57 s at Speed
 * 2.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class TavernShipBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public GameObject Target;
        public float Speed;
        public Vector3 Offset;

        private Vector3 _defPosition;
        private Vector3 _targetPosition;

        private float _angle;
        #endregion

        public void Start()
        {
            // World position captured once in Start; every motion starts and ends here.
            _defPosition = Target.transform.position;
            _targetPosition = _defPosition + Offset;
        }

        public void Update()
        {
            _angle = Mathf.MoveTowards(_angle, Mathf.PI, Speed * Time.deltaTime);
            if (_angle >= Mathf.PI)
            {
                Target.transform.position = _defPosition;
                _angle = 0.0f;
                // Target is put back exactly at its start, which hides any rounding in the
                // interpolation.
                enabled = false;
            }
            else
            {
                var sin = Mathf.Sin(_angle);
                // Sin squared runs 0 to 1 to 0: at _angle PI/2 Target is at full Offset, and at
                // PI/6 it is a quarter of the way.
                Target.transform.position = Vector3.Lerp(_defPosition, _targetPosition, sin * sin);
            }
        }

        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void Run(Collider targetCollider = null)
        {
            // Clicks during a motion are ignored.
            if (!enabled)
            {
                _angle = 0f;
                enabled = true;
            }
        }
    }
}
