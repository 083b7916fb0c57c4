/*
 * Chat occupies 32 through 47, sixteen values, and ChatChunk0 is another name for 32.
 */
namespace BelriNex.Model.Clan
{
	public enum ClanBlock
	{
		Info = 1,
		Members = 2,
		HelpRequests = 3,
		War = 4,
		ChatFirst = 32,
		ChatLast = 47,
        ChatChunk0 = ChatFirst
	}
}
