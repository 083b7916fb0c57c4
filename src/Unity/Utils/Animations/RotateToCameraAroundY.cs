/*
 * Turns this object about its local Y so that its local forward points at the main camera's
 * position projected onto its local XZ plane.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    // Поворачивает объект к камере по оси Y
    public class RotateToCameraAroundY : MonoBehaviour
    {
        private Transform _cameraTransform;

        private Transform _transform;

        public void Start()
        {
            _transform = transform;
        }

        public void OnEnable()
        {
            if (_transform != null)
            {
                Update();
            }
        }

        public void Update()
        {
            if (_cameraTransform == null)
            {
                _cameraTransform = Camera.main != null ? Camera.main.transform : null;
            }
            if (_cameraTransform == null)
            {
                return;
            }

            var look = _transform.InverseTransformDirection(_cameraTransform.position - _transform.position);
            // Atan2(z, x) is the camera's angle from local x, so 90 minus it is the yaw still
            // needed. A camera straight ahead gives 0, and one directly to the right gives 90.
            var ang = (90 - Mathf.Atan2(look.z, look.x)*Mathf.Rad2Deg);
            // Changes under 0.1 degree are skipped.
            if (Mathf.Abs(ang) > 0.1f)
            {
                var eul = _transform.localRotation.eulerAngles;
                eul.y += ang;
                _transform.localRotation = Quaternion.Euler(eul);
            }
        }
    }
}
