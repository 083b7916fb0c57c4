/*
 * Names weapon kinds, Unit 1 and Spell 2, leaving 0 unnamed.
 */
namespace BelriNex.Model.Types {
    public enum WeaponType {
        Unit = 1,
        Spell = 2,
    }
}
