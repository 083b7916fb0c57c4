namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// Ids of the buttons that offer a rewarded video, as sent to statistics; the home screen's
    /// own button is 1.
    /// </summary>
    public static class StatAdConfigs
    {
        public const int QuickTraining = 2;
    }
}
