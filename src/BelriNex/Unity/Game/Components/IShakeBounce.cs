/*
 * Plays a shake bounce, with an optional pause that defaults to 0.
 */
namespace BelriNex.Unity.Game.Components {
    public interface IShakeBounce {
        void ShakeBounce(float pause = 0);
    }
}
