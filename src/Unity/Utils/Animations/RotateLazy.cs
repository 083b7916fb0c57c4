/*
 * Turns Target about one local Euler axis in discrete steps separated by random pauses. Update
 * alternates between two phases. While _delayToRotate is positive it counts down, and at zero
 * StartRotate picks a new goal and a duration. After that, Update interpolates from _fromAngle to
 * _toAngle and then sets a new pause. A goal is either a random angle in MinAngle..MaxAngle or the
 * angle facing the main camera, and each step is limited to OneStepMinAngle..OneStepMaxAngle.
 */
using System;
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class RotateLazy : MonoBehaviour
    {
        const float Epsilon = 0.001f;

        public Transform Target;

        public RotateAxis Axis;

        public float SpeedRpm = 4f;

        [Header("Углы поворота")]
        public float MinAngle = -180;
        public float MaxAngle = 180;

        [Header("На сколько градусов повернуться за раз")]
        public float OneStepMinAngle = 5f;
        public float OneStepMaxAngle = 45f;

        [Tooltip("Старается смотреть на камеру")]
        public bool LookToCamera;

        [Tooltip("Перед сзади")]
        public bool InverseRotation;

        public bool RandomStartAngle = true;
        public bool SmoothRotate = true;

        [Header("Пауза между поворотами")]
        public float MinPause = 2;
        public float MaxPause = 5;

        [Space]
        public bool RotateOnlyWhenVisible = true;

        /// <summary>
        /// Remaining pause in seconds. Zero or less means a turn is in progress.
        /// </summary>
        private float _delayToRotate;
        private float _fromAngle;
        /// <summary>
        /// Goal angle of the current step. It becomes the starting point of the next step.
        /// </summary>
        private float _toAngle;
        private float _timePassed;
        private float _duration;
        private Transform _cameraTransform;

        public void Start()
        {
            if (Target == null)
            {
                Target = transform;
            }
            _delayToRotate = UnityEngine.Random.Range(MinPause, MaxPause);

            if (LookToCamera)
            {
                _toAngle = GetAngleToCamera();
                SetRotate(_toAngle);
            }
            else if (RandomStartAngle)
            {
                _toAngle = UnityEngine.Random.Range(MinAngle, MaxAngle);
                SetRotate(_toAngle);
            }
            else
            {
                _toAngle = GetCurrentRotate();
            }

            if (RotateOnlyWhenVisible)
            {
                enabled = false;
            }
        }

        public void Update()
        {
            if (_delayToRotate > 0f)
            {
                _delayToRotate -= Time.deltaTime;
                if (_delayToRotate <= 0f)
                {
                    StartRotate();
                }
            }
            else
            {
                _timePassed += Time.deltaTime;
                // A duration that is never zero (see StartRotate) keeps this division finite.
                var t = Mathf.Clamp01(_timePassed/_duration);
                // LerpAngle takes the shorter way around, so goals on either side of ±180 do not
                // cause a full turn.
                var newAngle = Mathf.LerpAngle(_fromAngle, _toAngle, !SmoothRotate ? t : t.EaseInOutQuad());
                SetRotate(newAngle);
                if (t >= 1f)
                {
                    _delayToRotate = UnityEngine.Random.Range(MinPause, MaxPause);
                    // A zero-length pause, possible when both pause limits are zero or less,
                    // starts the next step on the same frame.
                    if (_delayToRotate <= 0f)
                    {
                        StartRotate();
                    }
                }
            }
        }

        public void OnBecameVisible()
        {
            if (RotateOnlyWhenVisible)
            {
                enabled = true;
            }
        }

        public void OnBecameInvisible()
        {
            if (RotateOnlyWhenVisible)
            {
                enabled = false;
            }
        }

        /// <summary>
        /// Only the chosen axis component is overwritten. The other two Euler angles keep their
        /// current values.
        /// </summary>
        private void SetRotate(float angle)
        {
            var r = Target.localEulerAngles;
            if (InverseRotation)
            {
                angle += 180f;
            }
            switch (Axis)
            {
                case RotateAxis.X:
                    r.x = angle;
                    break;
                case RotateAxis.Y:
                    r.y = angle;
                    break;
                case RotateAxis.Z:
                    r.z = angle;
                    break;
            }
            Target.localEulerAngles = r;
        }

        private float GetCurrentRotate()
        {
            var r = GetAxisAngle(Target.localEulerAngles);
            if (InverseRotation)
            {
                r += 180f;
            }
            return r;
        }

        private float GetAxisAngle(Vector3 v)
        {
            switch (Axis)
            {
                case RotateAxis.X:
                    return v.x;
                case RotateAxis.Y:
                    return v.y;
                default:
                    return v.z;
            }
        }

        /// <summary>
        /// Expresses the direction to the camera in the parent's space, takes the LookRotation
        /// Euler angle on the chosen axis, wraps it into -180..180 and clamps it to
        /// MinAngle..MaxAngle. For example, 270 becomes -90. Target must have a parent. Without a
        /// main camera, the current angle is returned.
        /// </summary>
        private float GetAngleToCamera()
        {
            if (_cameraTransform == null)
            {
                if (Camera.main == null)
                {
                    return GetCurrentRotate();
                }
                _cameraTransform = Camera.main.transform;
            }
            var camPos = _cameraTransform.position;
            var targetPos = Target.position;

            var rot = Quaternion.LookRotation(Target.parent.InverseTransformDirection(camPos - targetPos)).eulerAngles;
            var angle = GetAxisAngle(rot);
            while (angle <= -180f)
            {
                angle += 360;
            }
            while (angle > 180f)
            {
                angle -= 360;
            }
            return Mathf.Clamp(angle, MinAngle, MaxAngle);
        }

        /// <summary>
        /// Works out the next step from the current goal. For example, with _toAngle 10, a chosen
        /// 12 gives a delta of 2, which is raised to 5, so the new goal is 15. A chosen 100 gives a
        /// delta of 90, which is clamped to 45, so the new goal is 55. Duration is degrees divided
        /// by 6*SpeedRpm, so 45 degrees at 4 rpm (24 degrees per second) takes 1.875 s.
        /// </summary>
        private void StartRotate()
        {
            _delayToRotate = 0;
            _fromAngle = _toAngle;
            var toAngle = !LookToCamera ? UnityEngine.Random.Range(MinAngle, MaxAngle) : GetAngleToCamera();
            var deltaAngle = Mathf.DeltaAngle(_toAngle, toAngle);
            if( Math.Abs(deltaAngle) < OneStepMinAngle)
            {
                deltaAngle = deltaAngle < 0f ? -OneStepMinAngle : OneStepMinAngle;
            }
            _toAngle += Mathf.Clamp(deltaAngle, -OneStepMaxAngle, OneStepMaxAngle);
            _duration = Math.Abs(Mathf.DeltaAngle(_fromAngle, _toAngle)) / (6f * SpeedRpm);
            if (_duration <= 0)
            {
                // Epsilon is used when the step is zero, so Update never divides by zero.
                _duration = Epsilon;
            }
            _timePassed = 0f;
        }

        public enum RotateAxis
        {
            X,
            Y,
            Z
        }
    }
}
