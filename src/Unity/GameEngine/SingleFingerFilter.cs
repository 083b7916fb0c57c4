/*
 * Reduces a multi-touch stream to one tracked finger and forwards its down, move and up events to
 * an ISingleFingerInput. The first touch that begins, or with GetAnyMovedTouch the first that
 * moves, claims the finger until it ends or is canceled. Other fingers are ignored meanwhile.
 * OnTouch returns true only if every forwarded call returned true, and also when nothing was
 * forwarded.
 */
using System.Collections.Generic;

namespace Unity.GameEngine
{
    public class SingleFingerFilter : IInputState
    {
        private int? _finger;
        private readonly ISingleFingerInput _impl;

        public SingleFingerFilter(ISingleFingerInput impl)
        {
            _impl = impl;
        }

        public bool OnTouch(IList<Touch> touches)
        {
            var result = true;
            foreach (var nexTouch in touches)
            {
                var phase = nexTouch.Phase;
                if (_finger == null)
                {
                    if (phase == UnityEngine.TouchPhase.Began ||
                        (GetAnyMovedTouch && phase == UnityEngine.TouchPhase.Moved))
                    {
                        _finger = nexTouch.Finger;
                        // A touch caught mid-move is treated as a press, so the target sees
                        // TouchDown before any TouchMove.
                        phase = UnityEngine.TouchPhase.Began;
                    }
                }
                // The claim is re-checked per touch, so after a release a later touch in the same
                // list can claim a new finger.
                if (_finger == nexTouch.Finger && _finger != null)
                {
                    switch (phase)
                    {
                        case UnityEngine.TouchPhase.Began:
                            result &= _impl.TouchDown(nexTouch.Position);
                            break;
                        case UnityEngine.TouchPhase.Moved:
                            result &= _impl.TouchMove(nexTouch.Position);
                            break;
                        case UnityEngine.TouchPhase.Stationary:
                            break;
                        // The finger is released on Ended or Canceled, so another finger can be
                        // selected for later touches.
                        case UnityEngine.TouchPhase.Ended:
                        case UnityEngine.TouchPhase.Canceled:
                            result &= _impl.TouchUp(nexTouch.Position);
                            _finger = null;
                            break;
                    }
                }
            }
            return result;
        }

        public void Update()
        {
            _impl.Update();
        }

        /// <summary>
        /// When false, only a Began phase can claim a finger.
        /// </summary>
        public bool GetAnyMovedTouch
        {
            get;
            set;
        }
    }
}
