/*
 * Zoom checks: Ok at 0, then Far and Close.
 */
namespace BelriNex.Unity.Game {
    internal enum ZoomStatus {
        Ok,
        Far,
        Close,
    }
}
