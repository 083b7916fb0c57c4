namespace BelriNex.Unity.Game.Common
{
	/// <summary>
	/// Producer building ids of weapon descriptions; Nothing marks a weapon that no building makes.
	/// </summary>
	public static class ProducerType
	{
		public const int Nothing = 0;
	}
}
