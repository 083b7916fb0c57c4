/*
 * Fades a CanvasGroup's alpha back and forth between MinAlpha and MaxAlpha while running.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class CanvasGroupBlinker : MonoBehaviour
    {
        public CanvasGroup Target;
        public float MinAlpha;
        public float MaxAlpha = 1;
        public float Speed;

        public bool RunOnStart = true;


        private float _speed;
        private float _currentAlpha;

        private bool _running;


        public void Awake()
        {
            if (Target == null)
            {
                Target = GetComponent<CanvasGroup>();
            }
            // A CanvasGroup must exist by now, assigned or on this object, and fading continues
            // from its current alpha.
            _currentAlpha = Target.alpha;
            _speed = Speed;
        }


        public void Start()
        {
            if (Target == null)
            {
                Target = GetComponent<CanvasGroup>();
            }
            if (RunOnStart)
            {
                _running = true;
            }
        }


        public bool Runnig
        {
            get => _running;
            set => _running = value;
        }


        public void Update()
        {
            if (_running)
            {
                // Speed is alpha per second: from 0 to 1 at Speed 2, each half-cycle takes half a
                // second, and a Speed of 0 leaves alpha unchanged.
                _currentAlpha += _speed * Time.deltaTime;

                // At each limit the value is clamped and the direction flips; the direction is
                // kept while Runnig is false.
                if (_speed > 0 && _currentAlpha >= MaxAlpha)
                {
                    _currentAlpha = MaxAlpha;
                    _speed = -Speed;
                }
                else
                {
                    if (_speed < 0 && _currentAlpha <= MinAlpha)
                    {
                        _currentAlpha = MinAlpha;
                        _speed = Speed;
                    }
                }
                Target.alpha = _currentAlpha;
            }
        }
    }
}
