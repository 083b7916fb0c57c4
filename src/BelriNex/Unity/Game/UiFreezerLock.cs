using BelriNex.Unity.Game.Ui;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Freeze and loading reasons, as the int ids FreezeLayer takes.
    /// </summary>
    public static class UiFreezerLock
    {
        public const int BundleScene = (int)LoadingReason.WaitForDownloadBundles;
        public const int RateMe = (int)FreezeReason.WaitForDownloadSprites;
    }
}
