/*
 * Loading reasons with explicit values 1 and 2.
 */
namespace BelriNex.Unity.Game.Ui {
    public enum LoadingReason {
        LoadingInfoFromServer = 1,

        WaitForDownloadBundles = 2,
    }
}
