/*
 * Plays a looping hop. Time advances at Speed; the Position curve is added to the starting local Y
 * and the Scale curve sets the Y scale. After Repeats curve units the object rests at the curve's
 * zero pose for IdleDuration seconds, then hops again.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    /// <summary>
    /// анимация подпрыгивания на нескольких интерполяциях
    /// </summary>
    public class AnimJump : MonoBehaviour
    {
        public Transform Target;
        public float Speed = 2.5f;
        public int Repeats = 2;
        public float IdleDuration = 1f;

        public AnimationCurve Position;
        public AnimationCurve Scale;

        private float _time;
        private float _startY;
        private bool _idle;

        public void Start()
        {
            // Evaluate offsets from this Y, which is captured once here.
            _startY = Target.localPosition.y;
        }

        public void Update ()
        {
            var delta = Time.deltaTime;
            // Capping the step at 0.04 seconds keeps a long frame from skipping part of the jump.
            if (delta > 0.04f) {
                delta = 0.04f;
            }
            if (_idle) {
                _time += delta;
                if (_time >= IdleDuration) {
                    _idle = false;
                    _time = 0;
                }
            } else {
                _time += delta*Speed;
                // With Repeats 2 and Speed 2.5, the motion lasts 0.8 seconds. If Repeats is zero
                // or less the component never idles, and time keeps growing past the curves' keys.
                if (Repeats > 0 && _time >= Repeats) {
                    _time = 0;
                    _idle = true;
                }
                Evaluate(_time);
            }            
        }

        public void ResetAnim() {
            _time = 0;
            _idle = false;
            Evaluate(_time);
        }

        private void Evaluate(float t) {
            var tp = Target.localPosition;
            tp.y = _startY + Position.Evaluate(t);
            Target.localPosition = tp;
            var ts = Target.localScale;
            ts.y = Scale.Evaluate(t); 
            Target.localScale = ts;
        }

    }
}
