/*
 * Animates one Transform over a fixed duration. Each Update turns elapsed time into a percent,
 * clamped to 1. That percent goes to an optional trajectory delegate for position, an optional
 * rotate delegate and an optional scale delegate, and OnDone fires once the percent reaches 1. The
 * start position is read from the transform at construction, and the SetStart overloads can
 * replace it. The target is either a fixed point from SetTarget(Vector3) or a Transform plus
 * offsets that is re-read on every Update. Space decides whether positions are read and written as
 * local or world coordinates.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class MoverTransform
    {

        /// <summary>
        /// applyTo must be non-null because its position is read here. With no trajectory, Update
        /// never moves the transform and only reads its position back.
        /// </summary>
        public MoverTransform(Transform applyTo, Space space, float duration, MoverTrajectory trajectory = null, MoverRotate rotate = null, MoverTrajectory scale = null)
        {
            ApplyTo = applyTo;
            _space = space;
            Duration = duration;

            _trajectory = trajectory;
            _rotate = rotate;
            _scale = scale;

            // The start is read in the same space the mover writes to, so Self reads
            // localPosition.
            _startPos = _space == Space.Self ? applyTo.localPosition : applyTo.position;

            // The target defaults to the start, so the built-in trajectories stay at the start
            // until SetTarget is called.
            LastPos = _targetPos = _startPos;
        }

        public event Action OnStart;
        public event Action OnDone;

        public Transform ApplyTo { get; private set; }
        /// <summary>
        /// Seconds, in the same time units as the values passed to SetStart and Update.
        /// </summary>
        public float Duration { get; private set; }
        /// <summary>
        /// Position from the previous Update, or the start position. It is passed to the rotate
        /// delegate as lastPos so the delegate can derive a movement direction.
        /// </summary>
        public Vector3 LastPos { get; private set; }
        public bool Done { get; private set; }
        private readonly Space _space;
        private readonly MoverTrajectory _trajectory;
        private readonly MoverRotate _rotate;
        private readonly MoverTrajectory _scale;

        #region Движения по траектории
        /// <summary>
        /// Percent 0 gives startPos and 1 gives targetPos; Vector3.Lerp clamps percent to 0..1.
        /// </summary>
        public static Vector3 TrajectoryLinear(Vector3 startPos, Vector3 targetPos, float percent)
        {
            return Vector3.Lerp(startPos, targetPos, percent);
        }

        /// <summary>
        /// Ease-in on the squared percent: half the time covers a quarter of the distance (0.5 *
        /// 0.5 = 0.25).
        /// </summary>
        public static Vector3 TrajectorySpeedup(Vector3 startPos, Vector3 targetPos, float percent)
        {
            return Vector3.Lerp(startPos, targetPos, percent * percent);
        }

        /// <summary>
        /// Ease-out as 1-(1-p)^2, fast at first and slow near the target: p = 0.5 gives x = 0.5 and
        /// 1 - 0.25 = 0.75 of the distance.
        /// </summary>
        public static Vector3 TrajectorySlowdown(Vector3 startPos, Vector3 targetPos, float percent)
        {
            float x = 1f - percent;
            return Vector3.Lerp(startPos, targetPos, 1f-x*x);
        }
        #endregion

        #region Повороты во время движения
        /// <summary>
        /// Faces along the last step. Steps with squared length up to 1e-5 (about 0.003 units) are
        /// ignored because LookRotation of a near-zero vector gives no usable heading. It sets the
        /// world rotation whatever the mover's Space.
        /// </summary>
        public static void RotateByMove(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo)
        {
            Vector3 lookVec = currentPos - lastPos;
            if (lookVec.sqrMagnitude > 1e-05f)
                applyTo.rotation = Quaternion.LookRotation(lookVec);
        }

        /// <summary>
        /// Like RotateByMove, but turns at most Time.deltaTime * 180 degrees per call. The rate is
        /// 180 degrees per second only when it is called once per frame.
        /// </summary>
        public static void RotateByMoveSmoth(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo)
        {
            Vector3 lookVec = currentPos - lastPos;
            if (lookVec.sqrMagnitude > 1e-05f)
            {
                Quaternion toRotation = Quaternion.LookRotation(lookVec);

                applyTo.rotation = Quaternion.RotateTowards(applyTo.rotation, toRotation, Time.deltaTime*180f);
            }
        }

        /// <summary>
        /// Faces from the current position toward the target rather than along the step, so it
        /// keeps pointing at a moving target. At the target the vector drops under the threshold
        /// and the rotation is kept.
        /// </summary>
        public static void RotateToTarget(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo)
        {
            Vector3 lookVec = targetPos - currentPos;
            if (lookVec.sqrMagnitude > 1e-05f)
                applyTo.rotation = Quaternion.LookRotation(lookVec);
        }

        /// <summary>
        /// Resets the world rotation to identity on every call and ignores all position arguments.
        /// </summary>
        public static void RotateIdentity(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo)
        {
            applyTo.rotation = Quaternion.identity;
        }
        #endregion

        /// <summary>
        /// Maps start, target and a percent in 0..1 to a position. The same delegate type serves
        /// the scale slot, whose result is written to localScale.
        /// </summary>
        public delegate Vector3 MoverTrajectory(Vector3 startPos, Vector3 targetPos, float percent);

        /// <summary>
        /// Called once per Update after the position is set. lastPos and currentPos are in the
        /// mover's Space, and the transform is passed so the delegate can write the rotation
        /// itself.
        /// </summary>
        public delegate void MoverRotate(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo);

        private float _startTime;
        private Vector3 _startPos;
        private Vector3 _targetPos;

        /// <summary>
        /// When set, Update rebuilds the target every call from this transform: the local offset
        /// goes through TransformPoint, then the world offset is added.
        /// </summary>
        private Transform _targetTransform;
        private Vector3 _targetTransformWorldOffset;
        private Vector3 _targetTransformLocalOffset;

        /// <summary>
        /// Marks the mover initialised and clears Done, so a finished mover can run again. _started
        /// is not reset, so OnStart is not raised a second time.
        /// </summary>
        public void SetStart(float startTime)
        {
            _startTime = startTime;
            _inited = true;
            Done = false;
        }


        /// <summary>
        /// Moves the transform to startPos at once and makes it both the interpolation start and
        /// LastPos, so the rotate delegate sees no jump on the first Update.
        /// </summary>
        public void SetStart(float startTime, Vector3 startPos)
        {
            LastPos = _startPos = startPos;
            if (_space == Space.Self)
                ApplyTo.localPosition = _startPos;
            else 
                ApplyTo.position = _startPos;

            SetStart(startTime);
        }

        public void SetStart(float startTime, Vector3 startPos, Quaternion startRotation)
        {
            if (_space == Space.Self)
            {
                ApplyTo.localRotation = startRotation;
            }
            else
            {
                ApplyTo.rotation = startRotation;
            }
            SetStart(startTime, startPos);
        }
        /// <summary>
        /// Scale is always written as localScale, whatever the Space.
        /// </summary>
        public void SetStart(float startTime, Vector3 startPos, Quaternion startRotation, Vector3 startScale)
        {
            ApplyTo.localScale = startScale;
            SetStart(startTime, startPos, startRotation);
        }


        /// <summary>
        /// Used directly as the trajectory end, so in Self space it acts as a local position. A
        /// transform target from the other overload takes precedence, because Update overwrites
        /// _targetPos from it on every call.
        /// </summary>
        public void SetTarget(Vector3 targetWorldPos)
        {
            _targetPos = targetWorldPos;
        }

        /// <summary>
        /// The transform is kept by reference, so the target follows it while it moves. Passing
        /// null stops the refresh and keeps the last computed target.
        /// </summary>
        public void SetTarget(Transform targetTransform, Vector3 targetTransformWorldOffset, Vector3 targetTransformLocalOffset)
        {
            _targetTransform = targetTransform;
            _targetTransformWorldOffset = targetTransformWorldOffset;
            _targetTransformLocalOffset = targetTransformLocalOffset;
        }

        /// <summary>
        /// _inited records that a start time is set; _started records that OnStart has fired.
        /// </summary>
        private bool _inited;
        private bool _started;

        /// <summary>
        /// Движение завершено
        /// </summary>
        public bool Update(float currentTime)
        {
            // Returns true once finished and on every later call. A call before the start time
            // returns false without touching the transform.
            if (Done)
                return true;

            // If SetStart was never called, the time of the first Update becomes the start.
            if (!_inited)
                SetStart(currentTime);

            // Example: start 2.0, duration 0.5 and current time 2.25 give percent 0.5.
            float percent = (currentTime - _startTime) / Duration;
            // Negative when SetStart was given a future time, so the mover waits and OnStart is
            // delayed until then.
            if (percent < 0)
                return false;
            if (!_started)
            {
                _started = true;
                if (OnStart != null)
                    OnStart();
            }

            if (_targetTransform != null)
            {
                // The target is recomputed in world space, then brought into the parent's space when
                // the mover works in Self space.
                _targetPos = _targetTransform.TransformPoint(_targetTransformLocalOffset) + _targetTransformWorldOffset;
                // With no parent, local and world space coincide, so no conversion is needed.
                if (_space == Space.Self && ApplyTo.parent != null)
                    _targetPos = ApplyTo.parent.InverseTransformPoint(_targetPos);
            }

            // Clamping after OnStart and the target refresh means a late first call (percent 3,
            // say) still runs one final step at exactly 1 and finishes.
            if (percent > 1f) percent = 1f;

            Vector3 currentPos;
            if (_trajectory != null)
            {
                currentPos = _trajectory(_startPos, _targetPos, percent);
                if (_space == Space.Self)
                    ApplyTo.localPosition = currentPos;
                else
                    ApplyTo.position = currentPos;
            }
            else
                currentPos = _space == Space.Self? ApplyTo.localPosition: ApplyTo.position;

            if (_rotate != null)
            {
                _rotate(LastPos, currentPos, _targetPos, percent, ApplyTo);
            }

            if (_scale != null)
            {
                // The scale delegate receives the same start and target positions as the
                // trajectory, not scales, and its output goes to localScale.
                ApplyTo.localScale = _scale(_startPos, _targetPos, percent);
            }

            // Set after the rotate delegate so that call still sees the previous position.
            LastPos = currentPos;
            if (percent >= 1f)
            {
                // Done is set before OnDone, so OnDone fires once and later calls return at the
                // top.
                Done = true;
                if(OnDone != null)
                    OnDone();

                return true;
            }
            return false;
        }
    }
}
