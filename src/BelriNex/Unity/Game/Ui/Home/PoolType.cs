namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// How many objects a UI pool grows by when it runs empty.
    /// </summary>
    public static class PoolType
    {
        public const int UI = 3;
    }
}
