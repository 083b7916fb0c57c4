/*
 * Countdown display formats, implicitly numbered 0 to 2.
 */
namespace BelriNex.Unity.Game.Common {
    public enum CountDownTimerOptions {
        MinSec,
        TwoLeading,
        Detailed,
    }
}
