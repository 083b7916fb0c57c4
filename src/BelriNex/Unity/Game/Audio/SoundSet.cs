/*
 * Scene sound sets use separate bits, 1, 2, 4 and 8, with None at 0.
 */
namespace BelriNex.Unity.Game.Audio {
    public enum SoundSet {
        None = 0,
        HomeScene = 1,
        BattleScene = 1 << 1,
        PveScene = 1 << 2,
        Preload = 1 << 3,
    }
}
