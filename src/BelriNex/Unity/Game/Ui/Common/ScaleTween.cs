/*
 * Pulses a transform's x and y scale. Start plays the tween over the given duration; Update then
 * runs a second leg with the inverse flag over the same duration and stops. The caller must call
 * Update every frame while Running, and Start restarts from the first leg.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Common
{
    public class ScaleTween
    {
        public bool Running { get; private set; }

        protected readonly TweenFloat Tween;

        private bool _inverse;
        private float _duration;
        protected Transform Target;

        public ScaleTween(Transform target, float from, float to)
        {
            Tween = new TweenFloat(from, to);
            Target = target;
        }

        public void Reset()
        {
            Tween.Reset();
        }

        public void Start(float duration)
        {
            _duration = duration;
            Tween.StartTween(_duration);
            Running = true;
            _inverse = false;
        }

        public void Update()
        {
            if (Running)
            {
                Tween.Update();
                UpdateValues();
                // When the first leg finishes, the second leg starts; when the second finishes,
                // Running drops to false.
                if (Tween.Finished)
                {
                    if (!_inverse)
                    {
                        _inverse = true;
                        Tween.StartTween(_duration, _inverse);
                    }
                    else
                    {
                        Running = false;
                        _inverse = false;
                    }
                }
            }
        }

        protected virtual void UpdateValues()
        {
            Vector3 scale = Target.localScale;
            scale.x = Tween.Value;
            scale.y = Tween.Value;
            // The z scale is left untouched.
            Target.transform.localScale = scale;
        }
    }
}
