/*
 * Animates a float linearly between From and To, advanced by Update calls against a clock that is
 * Time.time by default or a time the caller supplies. StartTween records the start time and
 * current value and heads for To, or for From when inverse is set. Finished is true when no tween
 * is running.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
    public class TweenFloat
    {
        public readonly float From;
        public readonly float To;

        private float _timeStart;
        private float _timeDuration;
        private float _valueStart;
        private float _valueDelta;

        public TweenFloat(float from = 0f, float to = 1f)
        {
            From = from;
            To = to;
            Value = from;
        }

        public bool Finished
        {
            get
            {
                return _timeDuration <= 0f;
            }
            set
            {
                if (value)
                {
                    // Only false may be assigned: it jumps straight to the destination and stops.
                    // A tween is started only through StartTween.
                    throw new Exception("Use StartTween");
                }
                if (_timeDuration > 0f)
                {
                    Value = _valueStart + _valueDelta;
                    _timeDuration = 0f;
                }
            }
        }

        public float Value { get; private set; }

        public float FinishTime
        {
            get
            {
                return _timeStart + _timeDuration;
            }
        }

        public bool StartTween(float duration, bool inverse = false)
        {
            return StartTween(duration, inverse, Time.time);
        }

        public bool StartTween(float duration, bool inverse, float currentTime)
        {
            _timeStart = currentTime;
            _valueStart = Value;
            float dest = inverse ? From : To;
            _valueDelta = dest - _valueStart;
            // Zero duration, or already being at the destination, snaps Value there and returns
            // false to show that no tween is running.
            if (duration <= 0f || Math.Abs(_valueDelta) < 1e-5f)
            {
                _timeDuration = 0f;
                Value = dest;
                return false;
            }
            // Duration is scaled by the share of the full range left to travel. Example: From 0,
            // To 1, Value 0.25 and duration 2 give a delta of 0.75 and a time of 1.5.
            _timeDuration = duration * Mathf.Abs(_valueDelta / (To - From));
            return true;
        }

        public void Reset()
        {
            // This does not stop a running tween, so the next Update overwrites the value set
            // here.
            Value = From;
        }

        public void Update()
        {
            Update(Time.time);
        }

        public void Update(float currentTime)
        {
            if (_timeDuration > 0f)
            {
                // Progress is clamped to 0..1, and reaching 1 ends the tween so later Updates
                // leave Value unchanged.
                float p = Mathf.Clamp01((currentTime - _timeStart) / _timeDuration);
                Value = _valueStart + _valueDelta * p;
                if (p >= 1f)
                {
                    _timeDuration = 0f;
                }
            }
        }
    }
}
