using UnityEngine;

namespace Unity.GameEngine
{
    /// <summary>
    /// The camera that a CameraMover moves. UserMoveCamera answers false when the move was not
    /// taken as it was asked.
    /// </summary>
    public interface ICameraController
    {
        Camera CameraRaw { get; }
        Transform CameraTransform { get; }
        bool UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY, float rotateAroundX, bool withBraking);
        void TouchReleased();
    }

    /// <summary>
    /// One gesture of a CameraMover (move, scale, tilt, ...), made and released as fingers change.
    /// </summary>
    public interface ICameraMoverState
    {
        bool MovingState { get; }
        void Update();
        void Release();
    }

    /// <summary>
    /// What two fingers are doing to the camera.
    /// </summary>
    public enum TwoFingerState
    {
        Idle,
        Scale,
        Tilt,
        Rotate,
    }
}
