namespace BelriNex.Unity.Game.Components.Home
{
	/// <summary>
	/// Obstacle description ids of the three ship wreckage parts.
	/// </summary>
	public static class ObstacleType
	{
		public const int OBSTACLE_WRECKAGE_BLUE = QuestsUtils.ShipWreckagePart1;
		public const int OBSTACLE_WRECKAGE_RED = QuestsUtils.ShipWreckagePart2;
		public const int OBSTACLE_WRECKAGE_GREEN = QuestsUtils.ShipWreckagePart3;
	}
}
