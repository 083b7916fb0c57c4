namespace BelriNex.Unity.Game.Components.ClanWar
{
	/// <summary>
	/// How many objects a UI pool grows by when it is empty.
	/// </summary>
	public enum UIPool
	{
		ClanWarUserIcon = 1,
	}
}
