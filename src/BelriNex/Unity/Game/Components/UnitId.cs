namespace BelriNex.Unity.Game.Components
{
	/// <summary>
	/// Unit description ids.
	/// </summary>
	public static class UnitId
	{
		public const int HighSpeedJet = 2;
	}
}
