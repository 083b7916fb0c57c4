/*
 * Unit sizes Small, Big and Huge, implicitly numbered 0 to 2.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp {
    internal enum UnitSize {
        Small, Big, Huge
    }
}
