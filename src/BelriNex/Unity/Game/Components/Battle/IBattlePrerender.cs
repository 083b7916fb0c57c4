/*
 * Runs pre-render effects for a given count.
 */
namespace BelriNex.Unity.Game.Components.Battle {
    public interface IBattlePrerender {
        void DoPreRenderEffects(int count);
    }
}
