/*
 * Extension method that wraps an ISingleFingerInput in a SingleFingerFilter so it can serve as an
 * IInputState.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    public static class SingleFingerInputUtils
    {
        public static IInputState WrapSingleFinger(this ISingleFingerInput input)
        {
            return new SingleFingerFilter(input);
        }
    }
}
