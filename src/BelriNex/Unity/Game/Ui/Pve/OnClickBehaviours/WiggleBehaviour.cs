/*
 * Rocks Target about Axis in a damped sine wave. Run starts the motion at full amplitude, or,
 * while it is already running, sets the growth factor to Acceleration. Each Update scales the
 * amplitude by (acceleration + Friction - 2) per second, caps it at 1 and advances the phase at
 * SpeedRpm turns per minute. The motion stops once the amplitude falls to 0.01 or below.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class WiggleBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public Transform Target;
        public float StartAngle;

        public Vector3 Axis = Vector3.forward;
        public float MaxAngle = 15.0f;

        public float SpeedRpm = 4.0f;
        public bool OnlyNonZeroAxis;

        public float Friction = 0.99f;
        public float Acceleration = 1.1f;
        /// <summary>
        /// Amplitude multiplier for MaxAngle, kept at 1 or below by the cap in Update.
        /// </summary>
        private float _amp = 1f;
        private float _acceleration = 1f;

        private float _currentAngle;
        private const float Pi2 = Mathf.PI * 2f;

        private Vector3 _defaulEulerAngles;

        public void Start()
        {
            // Records the rest pose of Target, or of this transform when Target is unset.
            _defaulEulerAngles = (Target != null ? Target : transform).localEulerAngles;
        }
        #endregion

        #region Pve logic
        public void Run(Collider targetCollider = null)
        {
            if (Target == null)
            {
                Target = transform;
            }

            if (!enabled)
            {
                // фиксируем угол в исходном положении
                _amp = 1f;
                _acceleration = 1f;
                _currentAngle = 0f;
            }
            else
            {
                // A boost during motion lasts only until the amplitude climbs back to 1, where
                // Update resets the factor to 1.
                _acceleration = Acceleration;
            }
            enabled = true;
        }

        public void Update()
        {
            if (_amp >= 1f)
            {
                _acceleration = 1f;
                _amp = 1f;
            }
            // With factor 1 and Friction 0.99 the rate is -0.01 per second, so the amplitude falls
            // from 1 to 0.01 in about 460 s; Acceleration 1.1 gives +0.09 per second.
            _amp += _amp * (_acceleration + Friction - 2.0f) * Time.deltaTime;
            // At 4 rpm the phase advances about 0.419 rad per second, one full swing every 15 s.
            _currentAngle += Time.deltaTime * SpeedRpm * Pi2 / 60f;
            // Keeps the phase within one turn in either direction, which also covers a negative
            // SpeedRpm.
            if (_currentAngle >= Pi2)
            {
                _currentAngle -= Pi2;
            }
            else if (_currentAngle <= -Pi2)
            {
                _currentAngle += Pi2;
            }
            if (_amp <= 0.01f)
            {
                // A zero phase makes this final frame write exactly StartAngle.
                _currentAngle = 0f;
                enabled = false;
            }

            var angle = _defaulEulerAngles;

            // Result in degrees; at full amplitude and a quarter phase it is MaxAngle +
            // StartAngle, for example 15 + StartAngle.
            var value = Mathf.Sin(_currentAngle) * _amp * MaxAngle + StartAngle;
            // With OnlyNonZeroAxis, only the axes set in Axis change and the others keep the rest
            // pose; otherwise the whole angle becomes Axis * value and the other axes are zeroed.
            if (OnlyNonZeroAxis)
            {
                if (Axis.x != 0f)
                {
                    angle.x = Axis.x * value;
                }
                if (Axis.y != 0f)
                {
                    angle.y = Axis.y * value;
                }
                if (Axis.z != 0f)
                {
                    angle.z = Axis.z * value;
                }
            }
            else
            {
                angle = Axis * value;
            }

            Target.localEulerAngles = angle;
        }
        #endregion

        #region Impement IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
