namespace BelriNex.Unity.Game.Ui.Home
{
    public static class Freezer
    {
        /// <summary>
        /// Freeze reasons of the home screen blocks.
        /// </summary>
        public static class Id
        {
            public const int ClanWarRequested = (int)FreezeReason.WaitJoinClanWars;
        }
    }
}
