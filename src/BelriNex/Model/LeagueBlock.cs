/*
 * Both enums start at 1, so 0 has no name in either.
 */
namespace BelriNex.Model
{
    public enum LeagueBlock
    {
		Members = 1,
		OldRatings = 2,
		Info = 3,
		FakeMembers = 4
    }
	public enum LeagueType
	{
		Top = 1,
		Regular = 2,
		ClanTop = 3,
		ClanWarTop = 4
	}
}
