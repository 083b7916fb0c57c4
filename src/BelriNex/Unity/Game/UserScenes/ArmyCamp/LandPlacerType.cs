/*
 * Two placer layouts: Wide 0 and Tight 1.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp {
    internal enum LandPlacerType {
        Wide, Tight
    }
}
