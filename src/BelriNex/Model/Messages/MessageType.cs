/*
 * Message kinds stored as ints in message headers. The explicit values are what gets encoded, so
 * renumbering them changes how headers are read.
 */
namespace BelriNex.Model.Messages
{
    public enum MessageType
    {
        ObChat = 1,
        ObInfo = 2,
        ObPipe = 3,
        ObPrivate = 4,
        ObSpecial = 5,
        ClanJoin = 10,
        ClanLeave = 11,
        ClanKick = 12,
        ClanRank = 13,
        ClanRequestHelp = 14,
        ClanGiveReplay = 15,
        ClanAttack = 16,
        ClanDefence = 17,
        ClanChat = 18,
        ClanGift = 20,
    }
}
