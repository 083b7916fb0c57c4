/*
 * Turns this object each frame to look at a camera (RotateToCam, or else the main camera) with
 * world up, but only when the camera or the object has moved. With SaveChildsOrientation set, the
 * children's world rotations are captured when the camera is first found and are restored after
 * every turn, so only this object faces the camera.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class RotateToCamera : MonoBehaviour
    {
        public bool SaveChildsOrientation;
        public Camera RotateToCam;

        private Transform _cameraTransform;

        private Transform _transform;

        // для сохранения ориентации детей
        private Quaternion[] _childsRotation;

        private Vector3 _lastCamPos;
        private Vector3 _lastMyPos;

        public virtual void Start()
        {
            _transform = transform;
        }

        public void OnEnable()
        {
            // Resetting the cached camera position makes the next Update turn the object again.
            _lastCamPos.Set(0,0,0);
            // The first OnEnable comes before Start has set _transform, so Update is called only
            // on later enables.
            if (_transform != null)
            {
                Update();
            }
        }

        public void Update()
        {
            if (_cameraTransform == null)
            {
                var cam = RotateToCam != null ? RotateToCam : Camera.main;
                if (cam == null)
                {
                    return;
                }
                _cameraTransform = cam.transform;
                // Rotations are captured once, for the children that exist at that moment, and
                // restoring uses that count.
                if (SaveChildsOrientation)
                {
                    var childCount = _transform.childCount;
                    _childsRotation = new Quaternion[childCount];
                    while (childCount-- > 0)
                    {
                        _childsRotation[childCount] = _transform.GetChild(childCount).rotation;
                    }
                }
            }
            var camPos = _cameraTransform.position;
            var myPos = _transform.position;
            if (camPos != _lastCamPos || _lastMyPos != myPos)
            {
                _lastCamPos = camPos;
                _lastMyPos = myPos;
                _transform.LookAt(camPos, Vector3.up);
                if (SaveChildsOrientation && _childsRotation != null)
                {
                    var childCount = _childsRotation.Length;
                    while (childCount-- > 0)
                    {
                        _transform.GetChild(childCount).rotation = _childsRotation[childCount];
                    }
                }
            }
        } 
    }
}
