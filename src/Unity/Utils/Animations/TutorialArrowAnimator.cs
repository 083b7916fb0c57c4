/*
 * Drives a UI element's anchored y from a curve using its own clock. SpeedUp makes the clock run
 * faster for a while, and it returns to normal speed when that time runs out or the component is
 * disabled.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TutorialArrowAnimator : MonoBehaviour {
        public AnimationCurve Curve;

        public RectTransform TargetTransform;

        private float _time;
        private float _speed = 1;
        private float _accelerationDuration;

        private Vector2 _position;

        public void Start() {
            // The clock starts at real time since startup but then advances by scaled frame time.
            _time = Time.realtimeSinceStartup;
        }

        public void OnDisable() {
            SetDefaultSpeed();
        }

        public void Update() {
            if (_accelerationDuration > 0) {
                _accelerationDuration -= Time.deltaTime;
                if (_accelerationDuration <= 0) {
                    SetDefaultSpeed();
                }
            }

            _time += Time.deltaTime * _speed;
            _position.y = Curve.Evaluate(_time);

            TargetTransform.anchoredPosition = _position;
        }

        /// <summary>
        /// Calls with a zero or negative duration are ignored. For example, SpeedUp(3, 0.5) runs
        /// the curve three times faster for half a second.
        /// </summary>
        public void SpeedUp(float speedCoeff, float duration) {
            if (duration > 0) {
                _accelerationDuration = duration;
                _speed = speedCoeff;
            }
        }

        private void SetDefaultSpeed() {
            _accelerationDuration = 0;
            _speed = 1;
        }
    }
}
