/*
 * Plays a TransformAnimationCurves asset on a transform's local position, scale and Euler
 * rotation. Playback runs in batches of Repeats curve units, separated by idle pauses. Start
 * captures the starting pose unless AbsoluteValues is set. Update then advances time and calls
 * Evaluate, which writes each component that has a curve. ResetAnim rewinds the time and pose, and
 * OnEnable calls it only after Start has run.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TransformAnimation : MonoBehaviour {
        public TransformAnimationCurves Curves;
        public Transform Target;

        public float Speed = 1;
        public int Repeats = 1;
        public float IdleDuration = 1;

        public float StartAfter;
        public bool AbsoluteValues;
        public bool ResetOnEnable;
        
        [Header("Component multipliers")]
        [Space(2)] public Vector3 PositionMul = Vector3.one;
        public Vector3 ScaleMul = Vector3.one;
        public Vector3 RotationMul = Vector3.one;

        /// <summary>
        /// Counts curve time during a batch but plain seconds while idle, and _idle decides which.
        /// </summary>
        private float _time;
        private bool _idle;
        /// <summary>
        /// Zero means no pending delay. Any other value is a realtimeSinceStartup deadline, so the
        /// delay ignores time scale.
        /// </summary>
        private float _startTime;

        private Vector3 _startPosition;
        private Vector3 _startScale;
        private Vector3 _startRotation;

        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so this flag stops ResetAnim from
        /// restoring start values that have not been captured yet.
        /// </summary>
        private bool _inited;

        public void Start() {
            if (Target == null) {
                Target = GetComponent<Transform>();
            }

            // In absolute mode the start fields stay zero, so Evaluate writes the curve values
            // directly rather than as offsets.
            if (!AbsoluteValues) {
                _startPosition = Target.localPosition;
                _startScale = Target.localScale;
                _startRotation = Target.localRotation.eulerAngles;
            }

            _inited = true;
            InitStartTime();
        }

        public void OnEnable() {
            if (ResetOnEnable && _inited) {
                ResetAnim();
            }
        }

        public void Update() {
            if (_startTime > 0 && _startTime > Time.realtimeSinceStartup) {
                return;
            }
            
            float dt = Time.deltaTime;
            if (dt > 0.04f) {
                dt = 0.04f;
            }
            
            // Idle time counts in plain seconds and is not scaled by Speed.
            if (_idle) {
                _time += dt;
                if (_time >= IdleDuration) {
                    _idle = false;
                    _time = 0;
                }
            } else {
                // With Speed 2 and Repeats 1, the curve runs from 0 to 1 in 0.5 s and then idles
                // for IdleDuration seconds.
                _time += dt * Speed;
                // When Repeats is zero or less the animation never idles. Time keeps growing, and
                // the curves' own wrap settings decide what plays.
                if (Repeats > 0 && _time >= Repeats) {
                    _time = 0;
                    _idle = true;
                }
                // When a batch ends, _time has already been reset to 0, so this call snaps the
                // pose to the curves' start values before the pause.
                Evaluate(_time);
            }
        }

        public void ResetAnim() {
            _time = 0;
            _idle = false;
            InitStartTime();
            
            if(AbsoluteValues) {
                Evaluate(_time);
            } else {
                Target.localPosition = _startPosition;
                Target.localScale = _startScale;
                Target.localRotation = Quaternion.Euler(_startRotation);
            }
        }

        private void InitStartTime() {
            _startTime = StartAfter > 0 ? Time.realtimeSinceStartup + StartAfter : 0;
        }

        private void Evaluate(float t) {
            if (Target == null|| Curves == null) {
                return;
            }

            if (Curves.HasPositionCurve) {
                // A component whose curve is null keeps its current value.
                Vector3 pos = Target.localPosition;
                if (Curves.PositionX != null) {
                    pos.x = _startPosition.x + Curves.PositionX.Evaluate(t) * PositionMul.x;
                }
                if (Curves.PositionY != null) {
                    pos.y = _startPosition.y + Curves.PositionY.Evaluate(t) * PositionMul.y;
                }
                if (Curves.PositionZ != null) {
                    pos.z = _startPosition.z + Curves.PositionZ.Evaluate(t) * PositionMul.z;
                }
                Target.localPosition = pos;
            }

            if (Curves.HasScaleCurve) {
                Vector3 scale = Target.localScale;
                if (Curves.ScaleX != null) {
                    scale.x = _startScale.x + Curves.ScaleX.Evaluate(t) * ScaleMul.x;
                }
                if (Curves.ScaleY != null) {
                    scale.y = _startScale.y + Curves.ScaleY.Evaluate(t) * ScaleMul.y;
                }
                if (Curves.ScaleZ != null) {
                    scale.z = _startScale.z + Curves.ScaleZ.Evaluate(t) * ScaleMul.z;
                }
                Target.localScale = scale;
            }

            if (Curves.HasRotationCurve) {
                // Axes without a curve keep the Euler value read back from the current rotation.
                Vector3 angle = Target.localRotation.eulerAngles;
                if (Curves.RotationX != null) {
                    angle.x = _startRotation.x + Curves.RotationX.Evaluate(t) * RotationMul.x;
                }
                if (Curves.RotationY != null) {
                    angle.y = _startRotation.y + Curves.RotationY.Evaluate(t) * RotationMul.y;
                }
                if (Curves.RotationZ != null) {
                    angle.z = _startRotation.z + Curves.RotationZ.Evaluate(t) * RotationMul.z;
                }
                Target.localRotation = Quaternion.Euler(angle);
            }
        }
    }
}
