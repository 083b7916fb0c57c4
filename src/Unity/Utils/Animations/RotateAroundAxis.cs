/*
 * Spins either this object (when Targets is empty) or each transform in Targets about the local
 * Axis, at the inherited _speed in revolutions per minute. It can optionally start from random
 * angles. RotateToAngle can make the spin stop at a given angle: it sets per-target budgets in
 * _lefts and a sum in _totalLeft, which RotateToLimit spends each step, and the component disables
 * itself once the sum reaches zero. _total holds the accumulated rotation, and adding each start
 * angle to it gives that target's current angle.
 */
using System;
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class RotateAroundAxis : UniformExtraSpeedRotateBehaviour, IRotateWhenVisibleBehaviour, ILimitableRotateBehaviour
    {
        public bool RandomStartAngle = true;

        public Vector3 Axis = Vector3.up;
        public Transform[] Targets;
        public bool IgnoreTimeScale;

        /// <summary>
        /// Set only in self mode. A null value is what every method checks to choose the Targets
        /// path.
        /// </summary>
        private Transform _selfTarget;
        private float _deltaAngle;
        /// <summary>
        /// Sum of all steps applied since Start, or since RotateToAngle if it was called before
        /// Start. With a start angle added, it gives the current angle that CalcLeftAngle measures
        /// from.
        /// </summary>
        private float _total;

        [SerializeField]
        private bool _rotateOnlyWhenVisible = true;
        private float[] _startAngles; // for random angle start
        private float[] _lefts;// for limit rotation
        /// <summary>
        /// Negative means no limit. A positive value is the number of degrees still to turn before
        /// stopping.
        /// </summary>
        private float _totalLeft = -1f;// for limit rotation
        /// <summary>
        /// Once true, RotateToAngle switches from turning at once to setting a stop budget.
        /// </summary>
        private bool _started;

        public bool RotateOnlyWhenVisible
        {
            get { return _rotateOnlyWhenVisible; }
            set { _rotateOnlyWhenVisible = value; }
        }

        private void Init()
        {
            if(  Targets == null ||  Targets.Length == 0 )
            {
                _selfTarget = transform;
            }
        }

        public void Start()
        {
            Init();
            if (RandomStartAngle)
            {
                if (_selfTarget != null)
                {
                    // In self mode the budget lives only in _totalLeft, so there is no per-target
                    // array.
                    _lefts = null;
                    var angle = UnityEngine.Random.value*360f;
                    _selfTarget.Rotate(Axis, angle);
                    _startAngles = new [] {angle};
                }
                else
                {
                    _startAngles = new float[Targets.Length];
                    // _lefts is created here, or by RotateToAngle when no random start was made.
                    _lefts = new float[Targets.Length];
                    for (int i = 0; i < Targets.Length; i++)
                    {
                        float angle = UnityEngine.Random.value*360f;
                        Targets[i].Rotate(Axis, angle);
                        _startAngles[i] = angle;
                    }
                }
            }
            if (RotateOnlyWhenVisible)
            {
                enabled = false;
            }
            _started = true;
        }

        /// <summary>
        /// Spends the stop budget for one step. In self mode, _total is corrected by dodged minus
        /// _deltaAngle so that after Update adds _deltaAngle it has grown by only the degrees
        /// actually turned. For example, a 1.5 step with 0.5 dodged moves _total by -1.0 and then
        /// +1.5. In Targets mode, the same correction is applied to each target's start angle
        /// instead, so that _total plus start angle still equals that target's real angle.
        /// </summary>
        private void RotateToLimit()
        {
            if (_selfTarget != null)
            {
                var dodged = LimitableRotateUtils.RotateToLimit(_selfTarget, Axis, _deltaAngle, _totalLeft);
                _totalLeft -= dodged;
                _total += dodged - _deltaAngle;
            }
            else
            {
                if (_startAngles == null)
                {
                    _startAngles = new float[Targets.Length];
                }
                for (int i = 0; i < Targets.Length; i++)
                {
                    var left = _lefts[i];
                    // A target whose budget is used up stays still, and its start angle is reduced
                    // by the step to offset the growth of _total.
                    if (left <= 0f)
                    {
                        _startAngles[i] -= _deltaAngle;
                        continue;
                    }
                    var dodged = LimitableRotateUtils.RotateToLimit(Targets[i], Axis, _deltaAngle, left);
                    _lefts[i] -= dodged;
                    _startAngles[i] += dodged - _deltaAngle;
                    _totalLeft -= dodged;
                }
            }
            // Disabling here ends the spin. A later OnBecameVisible can re-enable it while
            // _totalLeft stays at or below zero, which brings back unlimited spinning.
            if (_totalLeft <= 0f)
            {
                enabled = false;
            }
        }

        public void Update()
        {
            // Degrees accumulate until they pass 0.02 so tiny steps do not call Rotate each frame;
            // e.g. 10 rpm is 60 degrees a second, 1 degree per frame at 60 fps.
            _deltaAngle += (IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)* _speed*6f;
            if (Math.Abs(_deltaAngle) > 0.02f)
            {
                // Only a budget set by RotateToAngle with a non-negative angle makes this
                // positive.
                if (_totalLeft > 0f)
                {
                    RotateToLimit();
                }
                else
                {
                    if (_selfTarget != null)
                    {
                        _selfTarget.Rotate(Axis, _deltaAngle);
                    }
                    else
                    {
                        foreach (var t in Targets)
                        {
                            t.Rotate(Axis, _deltaAngle);
                        }
                    }
                }

                _total += _deltaAngle;
                _deltaAngle = 0f;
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
        /// Before Start, this turns every target by angle at once, turns off the random start so
        /// Start does not add one, and records the turn in _total. After Start, a negative angle
        /// removes any limit. Otherwise the degrees left to reach angle are computed from each
        /// target's current angle, and in Targets mode they are summed into _totalLeft.
        /// </summary>
        public void RotateToAngle(float angle)
        {
            if (!_started)
            {
                RandomStartAngle = false;
                Init();
                if (_selfTarget != null)
                {
                    _selfTarget.Rotate(Axis, angle);
                }
                else
                {
                    foreach (var t in Targets)
                    {
                        t.Rotate(Axis, angle);
                    }
                }
                _total += angle;
                return;
            }
            if (angle < 0)
            {
                _totalLeft = -1;
            }
            else
            {
                if (_selfTarget != null)
                {
                    var startAngle = _startAngles != null ? _startAngles[0] : 0f;
                    _totalLeft = LimitableRotateUtils.CalcLeftAngle(angle, _total + startAngle);
                }
                else
                {
                    _totalLeft = 0f;
                    if (_lefts == null)
                    {
                        _lefts = new float[Targets.Length];
                    }
                    for (int i = 0; i < Targets.Length; i++)
                    {
                        var startAngle = _startAngles != null ? _startAngles[i] : 0f;
                        var left = LimitableRotateUtils.CalcLeftAngle(angle, _total + startAngle);
                        _lefts[i] = left;
                        _totalLeft += left;
                    }
                }
                
            }
        }
    }
}
