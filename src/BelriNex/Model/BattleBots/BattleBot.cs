namespace BelriNex.Model.BattleBots
{
	/// <summary>
	/// Description ids of the units the bots treat specially.
	/// </summary>
	public static class BattleBot
	{
		public const int Melee = 1;
		public const int Archer = 2;
		public const int Bomber = 5;
	}
}
