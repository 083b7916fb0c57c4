/*
 * Starts at 1, so the default value 0 has no named member.
 */
namespace BelriNex.Model.ClanWar
{
	public enum ClanWarBlock
	{
		Info = 1,
		Battles = 2
	}
}
