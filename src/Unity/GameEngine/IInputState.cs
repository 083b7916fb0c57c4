using System.Collections.Generic;

namespace Unity.GameEngine
{
    /// <summary>
    /// The way a scene reads touches now. OnTouch answers false when the state is done with the
    /// gesture.
    /// </summary>
    public interface IInputState
    {
        bool OnTouch(IList<Touch> touches);
        void Update();
    }

    /// <summary>
    /// Input that follows one finger only (see SingleFingerFilter).
    /// </summary>
    public interface ISingleFingerInput
    {
        bool TouchDown(UnityEngine.Vector2 position);
        bool TouchMove(UnityEngine.Vector2 position);
        bool TouchUp(UnityEngine.Vector2 position);
        void Update();
    }
}
