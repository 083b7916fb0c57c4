/*
 * Input state that drags a straight wall line out from an existing wall. Touches from the finger
 * that began the drag are converted to model coordinates, locked to one axis from the start point
 * and rounded. Each time the end cell changes, the builder delegate is called with the previous
 * result so that it can replace it. When the finger lifts, Done passes the starting wall and the
 * last array to onDone, and OnTouch returns false.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.User;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class InputWallLineBuilder : IInputState
    {
        /// <summary>
        /// Receives the previous result, which is null on the first call, and returns the new line.
        /// </summary>
        public delegate Building[] WallLineBuilder(Building firstWall, FVector pos, Building[] lastWalls);

        private readonly Building _fromWall;
        private readonly WallLineBuilder _createWallLine;
        private readonly Action<Building, Building[]> _onDone;

        private readonly int _initialFinger;
        private readonly FVector _startPos;
        private FVector _endPos;

        private Building[] _newWalls;

        public InputWallLineBuilder(Touch initial, FVector position, Building fromWall, WallLineBuilder createWallLine, Action<Building, Building[]> onDone)
        {
            _initialFinger = initial.Finger;
            _fromWall = fromWall;
            _startPos = position;
            _createWallLine = createWallLine;
            _onDone = onDone;
            // Seeds a one-cell line in the dominant direction of the initial touch. For example, a
            // touch at start + (0.3, -2) gives start + (0, -1).
            Move(_startPos + RoundTo1(Share.Graphics.Camera3D.ScreenToModel(initial.Position) - _startPos));
        }

        public void Done()
        {
            if (_onDone != null) _onDone.Invoke(_fromWall, _newWalls);
        }

        public bool OnTouch(IList<Touch> touches)
        {
            foreach (Touch touch in touches)
            {
                // Touches from any other finger are ignored.
                if (touch.Finger != _initialFinger) continue;
                if (touch.Phase == UnityEngine.TouchPhase.Ended)
                {
                    Done();
                    return false;
                }
                
                if (touch.Phase == UnityEngine.TouchPhase.Moved)
                {
                    Move(Share.Graphics.Camera3D.ScreenToModel(touch.Position));
                }
            }
            return true;
        }

        private void Move(FVector pos)
        {
            FVector delta = pos - _startPos;

            // The larger absolute component wins, and ties go to Y. For example, a delta of (2.6,
            // 1.1) keeps only X, which is then rounded.
            if (UnityEngine.Mathf.Abs(delta.X.RawValue) > UnityEngine.Mathf.Abs(delta.Y.RawValue))
            {
                delta.Y = 0;
                delta.X = delta.X.Round();
            }
            else
            {
                delta.X = 0;
                delta.Y = delta.Y.Round();
            }

            pos = _startPos + delta;
            // The builder runs only when the integer cell changes, so small moves within one cell
            // cost nothing.
            if (pos.XInt != _endPos.XInt || pos.YInt != _endPos.YInt)
            {
                _endPos = pos;
                _newWalls = _createWallLine(_fromWall, pos, _newWalls);
            }
        }

        /// <summary>
        /// A zero delta yields (0, -1), because ties take the Y branch and 0 &gt; 0 is false.
        /// </summary>
        private static FVector RoundTo1(FVector delta)
        {
            //we need only rounded to 1 vector so choose only one biggest coordinate
            return
                UnityEngine.Mathf.Abs(delta.X.RawValue) > UnityEngine.Mathf.Abs(delta.Y.RawValue) ? 
                new FVector(delta.X > 0 ? 1 : -1, 0) 
                : new FVector(0, delta.Y > 0 ? 1 : -1);
        }

        public void Update() { }
    }

}
