/*
 * Turns an air sweeper turret to the angle of its mode. The first Rotate snaps TurretRoot straight
 * there. Later calls start a spherical interpolation from the current rotation, which Update plays
 * out over RotateDuration seconds.
 */
using BelriNex.Unity.Game.Components.Home;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class AirSweeperControllerUnity : MonoBehaviour {
        public GameObject TurretRoot;

        public float RotateDuration = 0.2f;

        private bool _inited;

        private Quaternion _fromAngle;
        private Quaternion _toAngle;

        private float _startTime;

        public Quaternion MyDirection { get; private set; }

        public void Rotate(int mode) {
            var angle = AirSweeperComponent.GetAirSweeperAngle(mode);
            // MyDirection keeps the mode angle while the model is turned to that angle minus 180.
            // For example, 90 gives MyDirection 90 and a turret yaw of -90.
            MyDirection = Quaternion.Euler(0, angle, 0);
            angle -= 180;
            if (!_inited) {
                _inited = true;
                TurretRoot.transform.rotation = _fromAngle = _toAngle = Quaternion.Euler(0, angle, 0);
            } else {
                _fromAngle = TurretRoot.transform.rotation;
                _toAngle = Quaternion.Euler(0, angle, 0);
                _startTime = Time.time;
            }
        }

        public void Update() {
            // A nonzero _startTime marks a turn in progress. A zero or negative RotateDuration
            // finishes the turn in one frame.
            if (_startTime > 0) {
                var t = RotateDuration <= 0 ? 1 : Mathf.Clamp01((Time.time - _startTime)/RotateDuration);
                if (t >= 1) {
                    _startTime = 0;
                    TurretRoot.transform.rotation = _toAngle;
                } else {
                    TurretRoot.transform.rotation = Quaternion.Slerp(_fromAngle, _toAngle, t);
                }
            }
        }

    }
}
