namespace BelriNex.Unity.Game.Prerender
{
	/// <summary>
	/// How many copies of a unit's battle effects are made ready: Both is one for each side.
	/// </summary>
	public static class BattleConfigUnit
	{
		public const int Both = 2;
	}
}
