/*
 * Tween target that takes a float percentage, with a duration, a time-scale choice and a validity
 * check.
 */
using UnityEngine;

namespace TMPro
{
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();
    }
}
