/*
 * Helpers for turning an object in steps without passing a limit angle.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public static class LimitableRotateUtils
    {
        public static float RotateToLimit(Transform target, Vector3 axis, float deltaAngle, float left)
        {
            // Rotates by the smaller of the step and the remaining angle, so a step of 10 with 4
            // left rotates and returns 4.
            float realAngle = left > deltaAngle ? deltaAngle : left;
            target.Rotate(axis, realAngle);
            return realAngle;
        }

        public static float CalcLeftAngle(float angle, float total)
        {
            // Wraps the remaining angle to be non-negative, so angle 30 with total 100 gives -70
            // and then 290.
            float left = angle - (total % 360);
            if (left < 0)
            {
                left += 360;
            }
            return left;
        }
    }
}
