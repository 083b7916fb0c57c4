/*
 * Spins UI RectTransforms about Axis at a speed in revolutions per minute, and can raise that
 * speed after a delay. OnEnable copies the inherited SpeedRpm into a private working speed and
 * records the start time. Start picks the listed Targets, or this object's own RectTransform when
 * none are listed. Update then turns that choice by the angle for the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils.Animations {
    public class RotateUi : UniformRotateBehaviour {
        public RectTransform[] Targets;
        public float AccelerationCoeff = 1;
        public float AccelerateAfterDelay = 2;
        public bool RandomStartAngle = true;
        public Vector3 Axis = Vector3.forward;
        public bool IgnoreTimeScale;

        private RectTransform _selfTarget;
        /// <summary>
        /// Holds the rotation for the current frame and is reset to zero after it is applied, so
        /// each Update turns the targets only by that frame's share.
        /// </summary>
        private float _deltaAngle;


        private float _speedRpm;
        private float _startTime;

        public void OnEnable() {
            Restart();
        }
        
        public void Restart() {
            _speedRpm = SpeedRpm;
            _startTime = Time.time;
        }

        public void Start() {
            // Once _selfTarget is set here, Update uses it ahead of Targets, so Targets assigned
            // later are ignored.
            if (Targets == null || Targets.Length == 0) {
                _selfTarget = Utils.RectTransform(gameObject);
            }

            if (RandomStartAngle) {
                if (_selfTarget != null) {
                    _selfTarget.Rotate(Axis, Random.value * 360);
                } else {
                    foreach (var target in Targets) {
                        target.Rotate(Axis, Random.value * 360);
                    }
                }
            }
        }

        public void Update() {
            float dt = Time.deltaTime;
            // Caps the step at 0.04 s so one long frame cannot jump the rotation far ahead.
            if (dt > 0.04f) {
                dt = 0.04f;
            }

            // Multiplies once per frame after the delay, so growth depends on frame rate: a
            // coefficient of 1.01 over 100 frames gives roughly 2.7 times the starting speed.
            if (AccelerationCoeff != 1 && Time.time > _startTime + AccelerateAfterDelay) {
                _speedRpm *= AccelerationCoeff;
            }
            
            // Rotation is computed as dt * rpm * 6 here (360 degrees per 60 s). With the unscaled path, the 0.04 s cap
            // is bypassed.
            _deltaAngle += (IgnoreTimeScale ? Time.unscaledDeltaTime : dt) * _speedRpm * 6;
            
            if (_selfTarget != null) {
                _selfTarget.Rotate(Axis, _deltaAngle);
            } else {
                foreach (var target in Targets) {
                    target.Rotate(Axis, _deltaAngle);
                }
            }
            _deltaAngle = 0;
        }
    }
}
