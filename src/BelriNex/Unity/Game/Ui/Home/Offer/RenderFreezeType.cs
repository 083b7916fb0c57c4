namespace BelriNex.Unity.Game.Ui.Home.Offer
{
    /// <summary>
    /// Freeze reason of the special offer window while its artwork loads.
    /// </summary>
    public static class RenderFreezeType
    {
        public const int SpecialOffer = (int)FreezeReason.WaitForDownloadSprites;
    }
}
