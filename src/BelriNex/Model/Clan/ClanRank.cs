/*
 * Leader is 0 and Newbie is 3, so an unset ClanRank value reads as Leader.
 */
namespace BelriNex.Model.Clan
{
	public enum ClanRank
	{
		Leader,
		ViceLeader,
		Elder,
		Newbie
	}
}
