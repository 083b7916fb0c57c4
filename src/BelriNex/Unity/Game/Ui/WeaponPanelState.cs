/*
 * Weapon panel states, with Undefined as the default 0.
 */
namespace BelriNex.Unity.Game.Ui {
    public enum WeaponPanelState {
        Undefined, Active, Inactive, Anavailable, HighPrice, InactiveFake,
    }
}
