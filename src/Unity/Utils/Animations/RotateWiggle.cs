/*
 * Swings transforms back and forth about Axis on a sine wave. The offset is added to each target's
 * starting local Euler angles and subtracted from the inverse targets, so the two sets mirror each
 * other. Start records those starting angles and a phase, and Update advances the phase and
 * rewrites every target's angles from them. With RotateOnlyWhenVisible, the component disables
 * itself in Start and runs only between Unity's visibility callbacks, so the motion pauses while
 * off screen.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class RotateWiggle : MonoBehaviour {
        public Transform[] Targets;
        public Transform[] TargetsInverse;
        public Vector3 Axis = Vector3.up;
        public float MaxAngle = 15;
        public float SpeedRpm = 4;
        public bool RandomStartAngle = true;
        public bool RotateOnlyWhenVisible = true;

        /// <summary>
        /// Indexed in step with Targets. Update adds the swing to these stored values rather than
        /// to the current angles, so the offset never accumulates.
        /// </summary>
        private Vector3[] _startAngle;
        /// <summary>
        /// Stays null when TargetsInverse is null or empty, which tells Update to skip the inverse
        /// loop.
        /// </summary>
        private Vector3[] _startAngleInverse;

        private float _deltaAngleRad;
        private const float Pi2 = Mathf.PI * 2;

        public void Start() {
            if (Targets == null || Targets.Length == 0) {
                Targets = new[] {transform};
            }

            int n = Targets.Length;
            _startAngle = new Vector3[n];
            for (int i = 0; i < n; i++) {
                _startAngle[i] = Targets[i].localEulerAngles;
            }

            if (TargetsInverse != null) {
                n = TargetsInverse.Length;
                if (n > 0) {
                    _startAngleInverse = new Vector3[n];
                    for (int i = 0; i < n; i++) {
                        _startAngleInverse[i] = TargetsInverse[i].localEulerAngles;
                    }
                }
            }

            if (RandomStartAngle) {
                _deltaAngleRad = Random.value * Pi2;
            }

            if (RotateOnlyWhenVisible) {
                enabled = false;
            }
        }

        public void Update() {
            // The phase grows by 2π per revolution, so at 4 rpm one full swing back and forth
            // takes 15 s.
            _deltaAngleRad += Time.deltaTime * SpeedRpm * Pi2 / 60;

            // One correction per frame keeps the phase inside (-2π, 2π) as long as a single frame
            // adds less than a full turn. The second branch wraps negative speeds.
            if (_deltaAngleRad >= Pi2) {
                _deltaAngleRad -= Pi2;
            } else if (_deltaAngleRad <= -Pi2) {
                _deltaAngleRad += Pi2;
            }

            // The offset ranges from -MaxAngle to +MaxAngle along Axis, which is ±15 degrees with
            // the defaults.
            Vector3 angle = Axis * (Mathf.Sin(_deltaAngleRad) * MaxAngle);

            int n = Targets.Length;
            for (int i = 0; i < n; i++) {
                Targets[i].localEulerAngles = _startAngle[i] + angle;
            }
            
            if (_startAngleInverse != null) {
                n = TargetsInverse.Length;
                for (int i = 0; i < n; i++) {
                    TargetsInverse[i].localEulerAngles = _startAngleInverse[i] - angle;
                }
            }
        }

        public void OnBecameVisible() {
            if (RotateOnlyWhenVisible) {
                enabled = true;
            }
        }

        public void OnBecameInvisible() {
            if (RotateOnlyWhenVisible) {
                enabled = false;
            }
        }
    }
}
