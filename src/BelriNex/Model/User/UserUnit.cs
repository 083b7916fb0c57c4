namespace BelriNex.Model.User
{
    /// <summary>
    /// Description ids of the player's units that code names directly.
    /// </summary>
    public static class UserUnit
    {
        public const int MeleeRobot = 1;
        public const int Titan = 3;
        public const int Thief = 4;
    }
}
