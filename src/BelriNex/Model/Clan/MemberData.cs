/*
 * Three int fields, so a default MemberData has level, rating and HQ level all 0.
 */
using Common.Nexus;

namespace BelriNex.Model.Clan
{
	[Dto]
	public struct MemberData
	{
		public int Level;
		public int Rating;
		public int HqLevel;
	}
}
