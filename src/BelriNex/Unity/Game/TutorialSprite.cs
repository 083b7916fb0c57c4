/*
 * Tutorial sprites with explicit values listed out of order; Area2 is 1 though declared seventh.
 */
namespace BelriNex.Unity.Game {
    public enum TutorialSprite {
        Area1 = 0,
        Arrow = 2,
        Hand = 3,
        Hand3Fingers = 4,
        HandRotation = 5,
        Area2 = 1,
        Area3 = 6,
        MouseRightButton = 7,
    }
}
