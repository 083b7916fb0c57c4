/*
 * Turns a right-mouse drag into camera rotation and tilt. The horizontal offset from the press
 * point gives a total angle and the vertical offset gives a total tilt. Each Update passes only
 * the change since the last applied value to the CameraMoverInfo.
 */
using Unity.Utils;
using UnityEngine;

namespace Unity.GameEngine
{
    internal class CameraMoverRightMouse : CameraMoverState
    {
        readonly CameraMoverInfo _info;
        float _prevAngle;
        float _prevTilt;

        public CameraMoverRightMouse(CameraMoverInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Reports false, overriding the base state's true.
        /// </summary>
        public override bool MovingState
        {
            get
            {
                return false;
            }
        }

        public override void Update()
        {
            Vector2 delta = _info[0].CurrentScreenPos - _info[0].InitialScreenPos;

            bool rotated = false;

            if (!_info.LockRotate)
            {
                // Example: a 100 px drag to the right gives angle 30, and with _prevAngle at 20
                // the rotation applied is -10. Changes of 0.1 or less are neither applied nor
                // stored, so they build up until they pass the threshold.
                float angle = delta.x * 0.3f;
                if (Mathf.Abs(_prevAngle - angle) > 0.1f)
                {
                    _info.Rotate(_prevAngle - angle);
                    _prevAngle = angle;
                    rotated = true;
                    CameraMover.UglyCheckTutorialRotation = false;
                }
            }

            if (!_info.LockTilt)
            {
                float tilt = delta.y * 0.2f;
                if (Mathf.Abs(_prevTilt - tilt) > 0.1f)
                {
                    // When rotation and tilt both change in the same frame, Commit and then
                    // Prepare are called between them, so the tilt follows a fresh Prepare.
                    if (rotated)
                    {
                        _info.Commit();
                        _info.Prepare();
                    }

                    _info.Tilt(tilt - _prevTilt);
                    _prevTilt = tilt;
                    CameraMover.UglyCheckTutorialVerticalRotation = false;
                }
            }
        }
    }
}
