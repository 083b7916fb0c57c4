/*
 * Two graphics settings: Sd at 0 and Hd at 1.
 */
namespace BelriNex.Unity.Game {
    public enum ClientGraphicsSettings {
        Sd,
        Hd,
    }
}
