/*
 * A struct, so assigning a ClanData copies all four fields together.
 */
using Common.Nexus;

namespace BelriNex.Model.Clan
{
	[Dto]
	public struct ClanData
	{
		public ObjectId Leader;
		public MemberData LeaderData;
		public int LeaderLanguage;
		public ClanOptions Options;
	}
}
