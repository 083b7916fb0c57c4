/*
 * Sets or clears a ruined state on a home object.
 */
namespace BelriNex.Unity.Game.Components {
    public interface IHomeRestore {
        void SetRuined(bool ruined);
    }
}
