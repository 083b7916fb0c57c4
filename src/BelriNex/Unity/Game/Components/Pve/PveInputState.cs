/*
 * Input state for a single-finger PvE gesture that ends as a click, a draw, or a hand-off to the
 * camera-move state. It keeps the touch that began the gesture. On the first move, the start-draw
 * check decides between drawing with every later move and switching to the move state. A second
 * finger switches at once, and lifting within the click area reports a click. Once finished, it
 * rejects all further touches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.GameEngine;
using Unity.Utils;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Components.Pve
{
  public class PveInputState : IInputState
  {
    public delegate bool CheckInputStartDraw(Touch touch);

    public delegate void InputDraw(Touch touch);

    private readonly SceneBase _scene;
    private readonly CheckInputStartDraw _checkInputStartDraw;
    private readonly InputDraw _inputDraw;
    private readonly IInputState _inputStateMove;
    private readonly Action<Vector2> _onCLick;

    private Touch _initial;
    private bool _inited;
    private bool _moved;
    private bool _finished;

    public PveInputState(SceneBase scene, CheckInputStartDraw checkInputStartDraw, InputDraw inputDraw, 
                         IInputState inputStateMove, Action<Vector2> onCLick)
    {
      _scene = scene;
      _checkInputStartDraw = checkInputStartDraw;
      _inputDraw = inputDraw;
      _inputStateMove = inputStateMove;
      _onCLick = onCLick;
    }

    public bool OnTouch(IList<Touch> touches)
    {
      if (_finished)
      {
        return false;
      }

      if (touches.Count > 1) // простое тапание двумя пальцами быстрее чем в MoveInputState
      {
        return SwitchTo(_inputStateMove, touches);
      }

      var touch = touches[0];
      if (!_inited)
      {
        // Touches before a Began are ignored but still reported as handled.
        if (touch.Phase == TouchPhase.Began)
        {
          _inited = true;
          _initial = touch;
        }
      }
      else
      {
        if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
        {
          var d2 = UiEngine.ClickArea();
          if (_onCLick != null)
          {
            // E.g. with a click area of 10, a release 8 units from the start (64 < 100) counts as
            // a click, even after drawing.
            if ((_initial.Position - touch.Position).sqrMagnitude < d2 * d2)
            {
              _onCLick(touch.Position);
            }
          }
          _finished = true;
          return false;
        }
        if (touch.Phase == TouchPhase.Moved)
        {
          if (!_moved)
          {
            _moved = true;
            // Asked only once per gesture, with the starting touch.
            if (!_checkInputStartDraw(_initial))
            {
              return SwitchTo(_inputStateMove, touches);
            }              
          }
          _inputDraw(touch);
        }
      }

      return true;
    }
    
    public void Update()
    {
    }

    private bool SwitchTo(IInputState inputState, IList<Touch> current)
    {
      // Marked finished first so this state ignores touches after the hand-off.
      _finished = true;
      _scene.SetInputState(inputState);
      if (inputState != null)
      {
        if (_inited)
        {
          // The new state first sees the starting touch, then the current ones; if it rejects the
          // first, the current touches are not passed on.
          return inputState.OnTouch(new List<Touch> { _initial }) && inputState.OnTouch(current); // because cell under Init is Other
        }
        return inputState.OnTouch(current);
      }
      return false;
    }
  }
}
