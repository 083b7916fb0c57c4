/*
 * Fans out every IClanEvents notification to two receivers, so one event source can feed two
 * consumers. Each method forwards its arguments unchanged to the first pipe and then to the
 * second, and the message sequences reach both as the same objects. If the first call throws, the
 * exception propagates and the second pipe never sees that event.
 */
namespace BelriNex.Common.Net.RPC {
    public sealed class ClanEventsTee : global::BelriNex.Common.Net.IClanEvents {
        /// <summary>
        /// Called first for every event.
        /// </summary>
        readonly global::BelriNex.Common.Net.IClanEvents _pipe1;
        /// <summary>
        /// Called second, and only after _pipe1 has returned normally.
        /// </summary>
        readonly global::BelriNex.Common.Net.IClanEvents _pipe2;
        /// <summary>
        /// Neither pipe is checked for null. A null pipe throws NullReferenceException on the first
        /// forwarded event, and a null _pipe2 does so only after _pipe1 has already received it.
        /// </summary>
        public ClanEventsTee(
            global::BelriNex.Common.Net.IClanEvents pipe1,
            global::BelriNex.Common.Net.IClanEvents pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }
        /// <summary>
        /// Static factory that does the same as the constructor.
        /// </summary>
        public static ClanEventsTee Instantiate(
            global::BelriNex.Common.Net.IClanEvents pipe1,
            global::BelriNex.Common.Net.IClanEvents pipe2) {
            return new ClanEventsTee(pipe1, pipe2);
        }
        public void ActionReply(
            int serial,
            BelriNex.Model.Clan.ClanReply result)
        {
            _pipe1.ActionReply(serial, result);
            _pipe2.ActionReply(serial, result);
        }
        public void Dismiss(
            BelriNex.Model.Clan.ClanInfo info)
        {
            _pipe1.Dismiss(info);
            _pipe2.Dismiss(info);
        }
        public void ClanChanged(
            BelriNex.Model.Clan.ClanInfo info,
            BelriNex.Model.Clan.ClanRank rank,
            System.DateTime warEnd)
        {
            _pipe1.ClanChanged(info, rank, warEnd);
            _pipe2.ClanChanged(info, rank, warEnd);
        }
        /// <summary>
        /// Forwards the batch overload of Chat. The three sequences are passed as given, so each
        /// pipe enumerates them on its own.
        /// </summary>
        public void Chat(
            long firstId,
            System.Collections.Generic.IEnumerable<global::Model.Messages.StoredMessage> messages,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<long, int>> helpRequests,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<long, int>> gifts)
        {
            _pipe1.Chat(firstId, messages, helpRequests, gifts);
            _pipe2.Chat(firstId, messages, helpRequests, gifts);
        }
        /// <summary>
        /// Single-message overload, forwarded in the same first-then-second order.
        /// </summary>
        public void Chat(
            global::Model.Messages.StoredMessage message)
        {
            _pipe1.Chat(message);
            _pipe2.Chat(message);
        }
        public void ChatDelete(
            long messageId)
        {
            _pipe1.ChatDelete(messageId);
            _pipe2.ChatDelete(messageId);
        }
        public void RankChanged(
            BelriNex.Model.Clan.ClanRank rank)
        {
            _pipe1.RankChanged(rank);
            _pipe2.RankChanged(rank);
        }
        public void ReceivedHelp(
            global::Common.Nexus.ObjectId sender,
            int descriptionId,
            int level)
        {
            _pipe1.ReceivedHelp(sender, descriptionId, level);
            _pipe2.ReceivedHelp(sender, descriptionId, level);
        }
        public void MemberRemoved(
            global::Common.Nexus.ObjectId id)
        {
            _pipe1.MemberRemoved(id);
            _pipe2.MemberRemoved(id);
        }
        public void MemberChanged(
            BelriNex.Model.Clan.ClanMember member)
        {
            _pipe1.MemberChanged(member);
            _pipe2.MemberChanged(member);
        }
        /// <summary>
        /// The same status argument goes to both pipes without being copied.
        /// </summary>
        public void WarStatus(
            BelriNex.Model.Clan.ClanWarStatus status)
        {
            _pipe1.WarStatus(status);
            _pipe2.WarStatus(status);
        }
    }
}
