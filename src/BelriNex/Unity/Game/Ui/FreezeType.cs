namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Freeze reasons of the link screen, as the int ids FreezeLayer takes.
    /// </summary>
    public static class FreezeType
    {
        public const int ApplyLink = (int)FreezeReason.LinkingDevice;
    }
}
