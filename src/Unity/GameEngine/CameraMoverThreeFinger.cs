/*
 * Tilts the camera from a three-finger drag by tracking the centroid of the three touches. The
 * first Update only records the centroid. Later Updates turn its vertical shift since the last
 * applied position into a tilt measured in percent of screen height.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    internal class CameraMoverThreeFinger : CameraMoverState
    {
        readonly CameraMoverInfo _info;
        bool _inited;
        Vector2 _prevPosition;
        bool _moved;

        public CameraMoverThreeFinger(CameraMoverInfo info)
        {
            _info = info;
        }

        public override bool MovingState
        {
            get
            {
                return false;
            }
        }

        public override void Update()
        {
            // Returning here also leaves _inited unset, so the first frame after the lock lifts
            // only records a position.
            if (_info.LockTilt)
            {
                return;
            }

            Vector2 middlePoint = (_info[0].CurrentScreenPos +
                                   _info[1].CurrentScreenPos + 
                                   _info[2].CurrentScreenPos) / 3.0f;

            if (!_inited)
            {
                _inited = true;
                _prevPosition = middlePoint;
            }
            else
            {
                // Example: a 20 px rise on a 1000 px screen gives a tilt of 2.
                float tilt = (middlePoint - _prevPosition).y / Screen.height * 100f;
                // Shifts of 0.2 or less are ignored until the first tilt is applied. After that
                // every frame's shift is applied, which keeps the motion smooth.
                if (_moved || Mathf.Abs(tilt) > 0.2)
                {
                    _info.Tilt(tilt);
                    _prevPosition = middlePoint;
                    _moved = true;
                    CameraMover.UglyCheckTutorialVerticalRotation = false;
                }
            }
        }

        public override void Release()
        {
        }
    }
}
