/*
 * Input state that waits for a lift. When any touch in a batch has Ended, it runs the optional
 * action and returns false; otherwise it returns true. Update does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.GameEngine
{
    public class InputStateOnUp : IInputState
    {
        private readonly Action _action;

        public InputStateOnUp(Action action)
        {
            _action = action;
        }

        public bool OnTouch(IList<Touch> touches)
        {
            if (touches.Any(touch => touch.Phase == TouchPhase.Ended))
            {
                if (_action != null)
                {
                    _action();
                }
                return false;
            }
            return true;
        }

        public void Update()
        {
        }
    }
}
