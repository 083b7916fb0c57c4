/*
 * Input state that decides whether a single-finger gesture is a click or a move. It records the
 * first Began touch, and a later Ended touch reports a click at the lift position. A Moved touch
 * or a second finger hands control to the move state, replaying the recorded touch first. With a
 * timeout, Update switches to the timeout state once the deadline passes, and after any outcome
 * further touches get false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    public class InputStateSwitcher : IInputState
    {
        private readonly SceneBase _scene;

        private readonly Action<Vector2> _click;

        private readonly IInputState _inputStateMove;

        private Touch _initial;

        private bool _inited;

        private bool _finished;

        private readonly IInputState _timeoutState;

        /// <summary>
        /// Absolute deadline in unscaled time, where 0 means no timeout. Example: a timeout of 0.5
        /// created at time 10 gives a deadline of 10.5.
        /// </summary>
        private readonly float _timeout;

        public InputStateSwitcher(SceneBase scene, Action<Vector2> clickAction, IInputState inputStateMove = null, IInputState inputStateTimeout = null, float timeout = 0)
        {
            _scene = scene;
            _click = clickAction;
            _inputStateMove = inputStateMove;
            if (timeout > 0)
            {
                _timeout = Time.unscaledTime + timeout;
                _timeoutState = inputStateTimeout;
            }
        }

        public bool OnTouch(IList<Touch> touches)
        {
            if(_finished)
            {
                return false;
            }

            // A second finger switches state at once, even before any Began touch was recorded.
            if (touches.Count > 1)
            {
                return SwitchTo(_inputStateMove, touches);
            }
            var t = touches[0];
            if (!_inited)
            {
                if (t.Phase == TouchPhase.Began)
                {
                    _inited = true;
                    _initial = t;
                }
            }
            else
            {
                if (t.Phase == TouchPhase.Ended)
                {
                    Click(t.Position);
                    return false;
                }
                if (t.Phase == TouchPhase.Moved)
                {
                    return SwitchTo(_inputStateMove, touches);
                }
            }
            return true;
        }

        private void Click(Vector2 position)
        {
            if (_click != null)
            {
                _click(position);
            }
            _finished = true;
        }

        public void Update()
        {
            if (_timeout > 0 && _timeout <= Time.unscaledTime)
            {
                SwitchTo(_timeoutState);
            }
        }

        private bool SwitchTo(IInputState inputState)
        {
            _finished = true;
            _scene.SetInputState(inputState);
            if (inputState != null)
            {
                return inputState.OnTouch(new List<Touch> {_initial});
            }
            return false;
        }

        private bool SwitchTo(IInputState inputState, IList<Touch> touches)
        {
            _finished = true;
            _scene.SetInputState(inputState);
            if (inputState != null)
            {
                // A CameraMover receives the same timeout state and deadline.
                if (_timeoutState != null && inputState is CameraMover)
                {
                    ((CameraMover) inputState).SetTimeout(_scene, _timeoutState, _timeout);
                }
                if (_inited)
                {
                    // The stored Began touch is replayed first. The current touches are passed on
                    // only if that call returns true.
                    return inputState.OnTouch(new List<Touch> { _initial }) && inputState.OnTouch(touches);
                }
                return inputState.OnTouch(touches);
            }
            return false;
        }
    }
}
