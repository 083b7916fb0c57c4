/*
 * Declares clan requests, IClan, and clan notifications, IClanEvents; all IClan methods return
 * void. Create, Join, RequestHelp, SendHelp and Unlock take a CommandHeader. ChangeOptions,
 * Dismiss, Invite, RejectInvite, ChangeRank, AnswerJoin, MailMessage and TakeGift take an int
 * serial instead. IClanEvents.ActionReply hands back an int serial together with a ClanReply.
 */
using BelriNex.Model.Messages;
using BelriNex.Model.User;
using BelriNex.Model.Clan;
using Common.Geometry;
using Common.Nexus;
using System;
using System.Collections.Generic;
using Model.Messages;

namespace BelriNex.Common.Net
{
    public interface IClan
    {
        void Create(CommandHeader header, ClanOptions options);
        void ChangeOptions(int serial, ClanOptions options);
        void Dismiss(int serial, ObjectId user, string reason);
        void Invite(int serial, ObjectId user, string message);
        void Join(CommandHeader header, ObjectId clan, long invitation);
        void RejectInvite(int serial, long invitation);
        void ChangeRank(int serial, ObjectId victim, ClanRank rank);
        void AnswerJoin(int serial, long request, bool accept);
        /// <summary>
        /// ChatMessage, ChatReplay, ResetReserve and ChangeReservePriorities take neither a header
        /// nor a serial.
        /// </summary>
        void ChatMessage(string message);
        void ChatReplay(string message, ObjectId battleId);
        void RequestHelp(CommandHeader header, string text, bool immediate);
        void SendHelp(CommandHeader header, long message, int descriptionId, bool paid);
        void Unlock(CommandHeader header, int descriptionId);
        void MailMessage(int serial, string message);
        void ResetReserve();
        /// <summary>
        /// The priorities arrive packed into a single long.
        /// </summary>
        void ChangeReservePriorities(long priorities);
        void TakeGift(int serial, long message);
    }
    public interface IClanEvents
    {
        void ActionReply(int serial, ClanReply result);
        void Dismiss(ClanInfo info);
        void ClanChanged(ClanInfo info, ClanRank rank, DateTime warEnd);
        /// <summary>
        /// Chat is overloaded. This form takes a first id, a batch of StoredMessage and two
        /// sequences of long-to-int pairs; the next form takes one StoredMessage.
        /// </summary>
        void Chat(long firstId, IEnumerable<StoredMessage> messages, IEnumerable<KeyValuePair<long, int>> helpRequests, IEnumerable<KeyValuePair<long, int>> gifts);
        void Chat(StoredMessage message);
        void ChatDelete(long messageId);
        void RankChanged(ClanRank rank);
        void ReceivedHelp(ObjectId sender, int descriptionId, int level);
        void MemberRemoved(ObjectId id);
        void MemberChanged(ClanMember member);
        void WarStatus(ClanWarStatus status);
    }
}
