/*
 * Decodes a chat or mail message body by its numeric type into the matching body object. Trailing
 * fields are optional: each is read only while reader.Left shows bytes remaining, so shorter
 * bodies decode with defaults. Unknown types are logged as errors and yield null, as does an empty
 * None body.
 */
using System;
using Common.Nexus;
using Model.Messages;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
namespace BelriNex.Model {
    public static class MessageBodyReader {
        public static IMessageBody ReadBody(ILogger log, int type, ByteReader reader) {
            switch ((MessageType) type) {
                case MessageType.None:
                    // A None body may be empty, giving null; otherwise it carries a single id,
                    // like the clan messages below.
                    return reader.Left <= 0 ? null : new ClanMessageBody(reader.ReadObjectId());
                case MessageType.ClanChatMessage:
                case MessageType.ClanChatLeave:
                case MessageType.MailInvitation:
                case MessageType.MailClan:
                case MessageType.MailYouDismissed:
                case MessageType.MailInviteRejected:
                    return new ClanMessageBody(reader.ReadObjectId());
                case MessageType.ClanChatJoin:
                case MessageType.ClanChatDismiss:
                case MessageType.ClanChatJoinRequest: {
                    var user = reader.ReadObjectId();
                    // The second id is optional and falls back to ObjectId.None.
                    return new ClanMessageBodyWithWho(user, reader.Left > 0 ? reader.ReadObjectId() : ObjectId.None); 
                }
                
                case MessageType.ClanChatRankChanged: {
                    var user = reader.ReadObjectId();
                    var whom = reader.ReadObjectId();
                    var rank = (ClanRank)reader.ReadUInt8();
                    // Older bodies omit the old rank, which then equals the new rank.
                    var oldRank = reader.Left <= 0 ? rank : (ClanRank)reader.ReadUInt8();
                    return new ChangeRankMessageBody(user, whom, rank, oldRank);
                }
                case MessageType.ClanChatReplay: {
                    var user = reader.ReadObjectId();
                    var opponent = reader.ReadObjectId();
                    // Each later field depends on the bytes left: a missing cup is 0, a missing
                    // history is null and a missing date is DateTime.MinValue.
                    var cup = reader.Left <= 0 ? 0 : reader.Read7BitEncodedInt();
                    var history = reader.Left <= 0 ? null : reader.ReadUInt32SWithLen();
                    var date = reader.Left <= 0 ? DateTime.MinValue : reader.ReadDateTime();
                    return new ReplayMessageBody(user, opponent, cup, history, date);
                }
                case MessageType.ClanChatHelpRequest: {
                    var user = reader.ReadObjectId();
                    var membersCount = reader.Read7BitEncodedInt();
                    var limit = reader.Read7BitEncodedInt();
                    // Missing donations become an empty array, not null.
                    var donations = reader.Left <= 0 ? new UserDonations[0] : reader.ReadArray(UserDonationsIo.ReadUserDonations);
                    return new RequestHelpMessageBody(user, membersCount, limit, donations);
                }
                case MessageType.ClanChatGifts: {
                    var user = reader.ReadObjectId();
                    var membersCount = reader.Read7BitEncodedInt();
                    var limit = reader.Read7BitEncodedInt();
                    var gifted = reader.Left <= 0 ? new ObjectId[0] : reader.ReadArray(ObjectIdUtils.ReadObjectId);
                    // The body gets the member count minus those already gifted: 10 members with 3
                    // gifted ids gives 7.
                    return new GiftsMessageBody(user, membersCount - gifted.Length, limit, gifted);
                }
                case MessageType.MailAttack:
                case MessageType.MailDefence:
                    // Battle mails are decoded by the battle summary reader, and its result is
                    // returned as the body.
                    return reader.ReadBattleSummaryEx();
                default:
                    log.Error("Unknown message type: {0}", (MessageType) type);
                    return null;
            }
        }
    }
}
