/*
 * None and ChatMessage are both 0, so converting 0 to a string may give either name. Mail types
 * use 32 to 37, and clan chat types use 64 to 72.
 */
namespace BelriNex.Model.Messages {
    public enum MessageType {
        None = 0,
        ChatMessage = 0,
        MailInvitation = 32,
        MailClan = 33,
        MailYouDismissed = 34,
        MailAttack = 35,
        MailDefence = 36,
        MailInviteRejected = 37,
        ClanChatMessage = 64,
        ClanChatJoin = 65,
        ClanChatLeave = 66,
        ClanChatDismiss = 67,
        ClanChatReplay = 68,
        ClanChatRankChanged = 69,
        ClanChatJoinRequest = 70,
        ClanChatHelpRequest = 71,
        ClanChatGifts = 72
    }
}
