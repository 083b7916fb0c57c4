namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// Freeze reason of a scene waiting for its sprites before it is pushed.
    /// </summary>
    public static class UiFreezeType
    {
        public const int Scene = (int)FreezeReason.WaitForDownloadSprites;
    }
}
