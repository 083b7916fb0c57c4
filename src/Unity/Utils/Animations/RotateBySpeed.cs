/*
 * Spins this object about Axis at a rate that follows how fast it moves through the world. The
 * measured speed (distance per frame divided by deltaTime) is smoothed into _lastSpeed, then
 * mapped linearly from 0..MaxMoveSpeed to SpeedRpmMin..SpeedRpmMax. Start applies a random start
 * angle. RotateToAngle sets a budget _left that Update spends, and the component disables itself
 * when it is used up.
 */
using System;
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class RotateBySpeed : MonoBehaviour, ILimitableRotateBehaviour
    {
        public Vector3 Axis = Vector3.up;
        public float SpeedRpmMax = 15;
        public float SpeedRpmMin = 0;
        public float MaxMoveSpeed = 1f;

        private Transform _selfTarget;
        private float _deltaAngle;

        private Vector3 _lastPosition;
        private float _lastSpeed;
        private bool _inited;
        private bool _started;

        private float _startAngle;
        /// <summary>
        /// Degrees still to turn before stopping. Negative or zero means unlimited.
        /// </summary>
        private float _left;
        private float _total;

        /// <summary>
        /// Explicit implementation that forwards the interface's enabled flag to the component's
        /// own enabled.
        /// </summary>
        bool IRotateBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        private void Init()
        {
            _selfTarget = transform;
        }

        public void Start()
        {
            Init();
            _startAngle = UnityEngine.Random.value * 360f;
            _selfTarget.Rotate(Axis, _startAngle);
            _started = true;
        }

        
        public void Update()
        {
            // In the editor, pressing Space starts a stop at angle zero.
            if (Application.isEditor && Input.GetKeyDown(KeyCode.Space))
            {
                RotateToAngle(0f);
                return;
            }
            var pos = _selfTarget.position;
            // The first frame only records the position, so no speed is measured against an unset
            // last position.
            if (!_inited)
            {
                _inited = true;
                _lastPosition = pos;
                return;
            }
            var deltaTime = Time.deltaTime;
            var speed = Vector3.Distance(pos, _lastPosition)/deltaTime;
            // While a stop is pending and the object is nearly still, speed decays from the last
            // value but never drops below 0.5, so the wheel still reaches its stop angle.
            if( _left > 0 && speed < 0.5f)
            {
                // this was hack for updating when reached rotate limit
                speed = Mathf.Max(_lastSpeed*0.9f, 0.5f);
            }
            _lastPosition = pos;
            // Smoothing limits the change to 3*MaxMoveSpeed per second.
            _lastSpeed = Mathf.MoveTowards(_lastSpeed, speed, MaxMoveSpeed * deltaTime * 3f);

            // Lerp clamps its fraction, so speeds above MaxMoveSpeed give SpeedRpmMax. For
            // example, Min 0, Max 15 and half of MaxMoveSpeed give 7.5 rpm, which is 45 degrees
            // per second after the factor of 6.
            var rpm = Mathf.Lerp(SpeedRpmMin, SpeedRpmMax, _lastSpeed / MaxMoveSpeed);
            _deltaAngle += rpm*deltaTime*6f;
            if(Mathf.Abs(_deltaAngle) > 0.1f)
            {
                if (_left > 0f)
                {
                    var dodged = LimitableRotateUtils.RotateToLimit(_selfTarget, Axis, _deltaAngle, _left);
                    _left -= Mathf.Abs(dodged);
                    // _deltaAngle is replaced by the degrees actually turned, so _total counts
                    // only real rotation.
                    _deltaAngle = dodged;
                    if(_left <= 0f)
                    {
                        enabled = false;
                    }
                }
                else
                {
                    _selfTarget.Rotate(Axis, _deltaAngle);
                }
                _total += _deltaAngle;
                _deltaAngle = 0f;
            }
        }

        /// <summary>
        /// Before Start, this turns by angle at once and disables the component. After Start, a
        /// negative angle removes the limit. Otherwise the budget is the distance from the current
        /// angle, _total plus _startAngle, and it is mirrored to 360 minus that value when
        /// SpeedRpmMax is negative.
        /// </summary>
        public void RotateToAngle(float angle)
        {
            if (!_started)
            {
                Init();
                _selfTarget.Rotate(Axis, angle);
                enabled = false;
                return;
            }
            if( angle < 0f )
            {
                _left = -1;
            }
            else
            {
                _left = LimitableRotateUtils.CalcLeftAngle(angle, _total + _startAngle);
                if (SpeedRpmMax < 0f)
                {
                    _left = 360 - _left;
                }
            }
        }
    }
}
