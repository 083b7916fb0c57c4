/*
 * Turns clan events into text lines, dispatches incoming clan-event commands from a byte stream to
 * an IClanEvents target, writes command headers, and passes IClan calls to two targets.
 * ClanEventsHandler reads a 7-bit command index and looks it up in a static routing table. Each
 * router checks a call hash, decodes the arguments in a fixed order, calls the target and reports
 * the outcome to the reply waiter. ClanEventsLogger can serve as that target, adding one formatted
 * line per event to a caller-owned collection. ClanTee forwards every IClan call to its first
 * target, then its second.
 */
using Common.Nexus;
using Common.Net;
using Model.Messages;
using System;
using System.Collections.Generic;
using BelriNex.Model.Clan;
using System.Text;

namespace BelriNex.Common.Net.RPC
{
	/// <summary>
	/// Renders each IClanEvents call as one string of the form IClanEvents.Name[id](arg, arg) and
	/// adds it to the feed; e.g. ActionReply(5, r) with an id gives "IClanEvents.ActionReply[id](5,
	/// r)". Nothing is returned to the caller.
	/// </summary>
	public sealed class ClanEventsLogger : IClanEvents
	{
		/// <summary>
		/// Caller-owned collection; the logger only adds to it and never reads, removes or clears
		/// entries.
		/// </summary>
		ICollection<string> _feed;
		/// <summary>
		/// Left unset by the one-argument constructor; each method tests it with Empty before
		/// writing the bracketed tag.
		/// </summary>
		ObjectId _id;

		public ClanEventsLogger(ICollection<string> feed, ObjectId id)
		{
			_feed = feed;
			_id = id;
		}

		public ClanEventsLogger(ICollection<string> feed)
		{
			_feed = feed;
		}

		public static ClanEventsLogger Instantiate(ICollection<string> feed, ObjectId id)
		{
			return new ClanEventsLogger(feed, id);
		}

		public static ClanEventsLogger Instantiate(ICollection<string> feed)
		{
			return new ClanEventsLogger(feed);
		}

		/// <summary>
		/// The enum result is appended as an object, so the text is whatever its ToString gives,
		/// the name or the plain number.
		/// </summary>
		public void ActionReply(int serial, ClanReply result)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.ActionReply");
			// The bracketed id appears only when _id is not Empty, so lines from different loggers
			// sharing one feed can be told apart.
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(serial);
			message__.Append(", ");
			message__.Append(result);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void Dismiss(ClanInfo info)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.Dismiss");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(info);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void ClanChanged(ClanInfo info, ClanRank rank, DateTime warEnd)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.ClanChanged");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(info);
			message__.Append(", ");
			message__.Append(rank);
			message__.Append(", ");
			// The date is written through Output.AppendDateTime rather than StringBuilder.Append,
			// so its text format is set there.
			Output.AppendDateTime(message__, warEnd);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		/// <summary>
		/// The three collections are each written by Output.AppendEnumerable, separated by ", ",
		/// after the first id.
		/// </summary>
		public void Chat(
			long firstId,
			IEnumerable<StoredMessage> messages,
			IEnumerable<KeyValuePair<long, int>> helpRequests,
			IEnumerable<KeyValuePair<long, int>> gifts)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.Chat");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(firstId);
			message__.Append(", ");
			Output.AppendEnumerable(message__, messages);
			message__.Append(", ");
			Output.AppendEnumerable(message__, helpRequests);
			message__.Append(", ");
			Output.AppendEnumerable(message__, gifts);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		/// <summary>
		/// Uses the same "IClanEvents.Chat" prefix as the list overload, so the two differ in the
		/// feed only by their argument list.
		/// </summary>
		public void Chat(StoredMessage message)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.Chat");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(message);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void ChatDelete(long messageId)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.ChatDelete");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(messageId);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void RankChanged(ClanRank rank)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.RankChanged");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(rank);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void ReceivedHelp(ObjectId sender, int descriptionId, int level)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.ReceivedHelp");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(sender);
			message__.Append(", ");
			message__.Append(descriptionId);
			message__.Append(", ");
			message__.Append(level);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void MemberRemoved(ObjectId id)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.MemberRemoved");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(id);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void MemberChanged(ClanMember member)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.MemberChanged");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(member);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}

		public void WarStatus(ClanWarStatus status)
		{
			StringBuilder message__ = new StringBuilder();
			message__.Append("IClanEvents.WarStatus");
			if(!_id.Empty)
			{
				message__.Append("[");
				message__.Append(_id);
				message__.Append("]");
			}
			message__.Append("(");
			message__.Append(status);
			message__.Append(")");
			_feed.Add(message__.ToString());
		}
	}

	/// <summary>
	/// Receives clan-event commands as bytes, picks a router by command index and has it decode the
	/// arguments and call the IClanEvents target. Each router reports exactly one result to the
	/// waiter: Processed, or Failed with a reason.
	/// </summary>
	public sealed class ClanEventsHandler : ICommandHandler
	{
		IClanEvents _impl;
		ILogger _log;

		/// <summary>
		/// Routers are static and receive the target and logger as arguments, so one table serves
		/// every handler instance.
		/// </summary>
		public delegate void RouterType(
			IClanEvents iface,
			ILogger log,
			IReplyWaiter waiter,
			ByteReader data);

		/// <summary>
		/// Built once when the type is initialised; all instances share it and it is never changed
		/// afterwards.
		/// </summary>
		static RouterType[] RoutingTable = CreateRouting();

		public ClanEventsHandler(IClanEvents impl, ILogger log)
		{
			_impl = impl;
			_log = log;
		}

		public static ClanEventsHandler Instantiate(IClanEvents impl, ILogger log)
		{
			return new ClanEventsHandler(impl, log);
		}

		/// <summary>
		/// Reads a uint32 hash, then serial and result as 7-bit ints, in that order; the sender
		/// must write them in the same order or the values shift.
		/// </summary>
		static void ActionReply(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				// A hash of zero is accepted as well as the expected constant; any other value
				// fails with WrongHash before any argument is read or the target is called.
				if(callHash__ != 390866722 && callHash__ != 0)
				{
					log__.Error("ActionReply bad hash 390866722 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				int serial = data__.Read7BitEncodedInt();
				// The int is cast to ClanReply with no range check, so any decoded number reaches
				// the target.
				ClanReply result = (ClanReply)data__.Read7BitEncodedInt();
				impl__.ActionReply(serial, result);
				// Processed is reached only if the target returned normally; an exception from it
				// goes to the catch blocks instead.
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("ActionReply failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "ActionReply failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void Dismiss(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 2467075341 && callHash__ != 0)
				{
					log__.Error("Dismiss bad hash 2467075341 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// The clan info is decoded by ClanEventsIo.ReadClanInfo, which consumes its bytes
				// before the call is made.
				ClanInfo info = ClanEventsIo.ReadClanInfo(data__);
				impl__.Dismiss(info);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("Dismiss failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "Dismiss failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void ClanChanged(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 2171550035 && callHash__ != 0)
				{
					log__.Error("ClanChanged bad hash 2171550035 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// Reads clan info, rank, then the war end date, in that order, matching the
				// argument order of ClanChanged.
				ClanInfo info = ClanEventsIo.ReadClanInfo(data__);
				ClanRank rank = (ClanRank)data__.Read7BitEncodedInt();
				DateTime warEnd = ByteReaderUtils.ReadDateTime(data__);
				impl__.ClanChanged(info, rank, warEnd);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("ClanChanged failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "ClanChanged failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void Chat(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 17060148 && callHash__ != 0)
				{
					log__.Error("Chat bad hash 17060148 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				long firstId = data__.Read7BitEncodedLong();
				// Each sequence is read by ByteReaderUtils.ReadEnumerable with an element reader;
				// helpRequests and gifts share the same pair reader and are read back to back.
				IEnumerable<StoredMessage> messages = ByteReaderUtils.ReadEnumerable<StoredMessage>(data__, ClanEventsIo.ReadStoredMessage);
				IEnumerable<KeyValuePair<long, int>> helpRequests = ByteReaderUtils.ReadEnumerable<KeyValuePair<long, int>>(data__, ClanEventsIo.ReadKeyValuePairInt64Int32);
				IEnumerable<KeyValuePair<long, int>> gifts = ByteReaderUtils.ReadEnumerable<KeyValuePair<long, int>>(data__, ClanEventsIo.ReadKeyValuePairInt64Int32);
				impl__.Chat(firstId, messages, helpRequests, gifts);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("Chat failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "Chat failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		/// <summary>
		/// Second Chat overload, routed at index 5 with its own hash; its log texts say "Chat" too,
		/// so only the hash value in the message tells the two apart.
		/// </summary>
		static void Chat2(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 4219856271 && callHash__ != 0)
				{
					log__.Error("Chat bad hash 4219856271 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// Decoded with StoredMessageIo.ReadStoredMessage, while the list overload decodes
				// messages with ClanEventsIo.ReadStoredMessage.
				StoredMessage message = StoredMessageIo.ReadStoredMessage(data__);
				impl__.Chat(message);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("Chat failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "Chat failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void ChatDelete(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 4273075721 && callHash__ != 0)
				{
					log__.Error("ChatDelete bad hash 4273075721 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				long messageId = data__.Read7BitEncodedLong();
				impl__.ChatDelete(messageId);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("ChatDelete failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "ChatDelete failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void RankChanged(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 1735259191 && callHash__ != 0)
				{
					log__.Error("RankChanged bad hash 1735259191 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// As with ActionReply, the decoded int is cast to ClanRank without a range check.
				ClanRank rank = (ClanRank)data__.Read7BitEncodedInt();
				impl__.RankChanged(rank);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("RankChanged failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "RankChanged failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void ReceivedHelp(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 4127266885 && callHash__ != 0)
				{
					log__.Error("ReceivedHelp bad hash 4127266885 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// Sender id comes first, then descriptionId and level as 7-bit ints, the same
				// order as the parameters of ReceivedHelp.
				ObjectId sender = ObjectIdUtils.ReadObjectId(data__);
				int descriptionId = data__.Read7BitEncodedInt();
				int level = data__.Read7BitEncodedInt();
				impl__.ReceivedHelp(sender, descriptionId, level);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("ReceivedHelp failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "ReceivedHelp failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void MemberRemoved(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 3544733320 && callHash__ != 0)
				{
					log__.Error("MemberRemoved bad hash 3544733320 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				ObjectId id = ObjectIdUtils.ReadObjectId(data__);
				impl__.MemberRemoved(id);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("MemberRemoved failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "MemberRemoved failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void MemberChanged(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 3471839042 && callHash__ != 0)
				{
					log__.Error("MemberChanged bad hash 3471839042 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// ClanMemberUtils.ReadClanMember consumes the whole member record before the
				// target is called.
				ClanMember member = ClanMemberUtils.ReadClanMember(data__);
				impl__.MemberChanged(member);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("MemberChanged failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "MemberChanged failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		static void WarStatus(
			IClanEvents impl__,
			ILogger log__,
			IReplyWaiter waiter__,
			ByteReader data__)
		{
			try {
				uint callHash__ = data__.ReadUInt32();
				if(callHash__ != 631652304 && callHash__ != 0)
				{
					log__.Error("WarStatus bad hash 631652304 expected, but {0} received", callHash__);
					waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
					return;
				}
				// WarStatus decodes a single ClanWarStatus record and forwards it unchanged.
				ClanWarStatus status = ClanEventsIo.ReadClanWarStatus(data__);
				impl__.WarStatus(status);
				waiter__.Processed(null);
			} catch(InvokationException f__) {
				log__.Info("WarStatus failed: {0}", f__);
				waiter__.Failed(f__.Result, f__.Message);
			} catch(Exception f__) {
				log__.Error(f__, "WarStatus failure");
				waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		/// <summary>
		/// Twelve slots with index 0 left null, so command 0 is rejected as unknown and 1 to 11 map
		/// to the routers. A new command needs a larger array and the same index on the sending
		/// side.
		/// </summary>
		static RouterType[] CreateRouting()
		{
			RouterType[] table__ = new RouterType[12];
			table__[1] = ActionReply;
			table__[2] = Dismiss;
			table__[3] = ClanChanged;
			table__[4] = Chat;
			table__[5] = Chat2;
			table__[6] = ChatDelete;
			table__[7] = RankChanged;
			table__[8] = ReceivedHelp;
			table__[9] = MemberRemoved;
			table__[10] = MemberChanged;
			table__[11] = WarStatus;
			return table__;
		}

		/// <summary>
		/// Reads the command index and hands the rest of the stream to the chosen router; e.g. 4
		/// routes to the list Chat, while -1, 0 or 12 fail as "Unknown command".
		/// </summary>
		public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
		{
			// This read is outside any try block, so an exception while decoding the index reaches
			// the caller rather than the waiter.
			int header__ = data.Read7BitEncodedInt();
			// The bounds test comes before the table lookup, so an out-of-range index cannot index
			// past the array.
			if(header__ < 0 || header__ >= RoutingTable.Length || RoutingTable[header__] == null)
			{
				_log.Error("IClanEvents unknown command {0} received", header__);
				waiter.Failed(InvokationResult.Unexpected, "Unknown command");
				return;
			}
			RoutingTable[header__](_impl, _log, waiter, data);
		}
	}

	/// <summary>
	/// Encodes a CommandHeader as its command number as a 7-bit int, followed by its Ticks array
	/// with each entry written as a date.
	/// </summary>
	public sealed class ClanIo
	{
		public ClanIo()
		{
		}

		/// <summary>
		/// Wraps ByteWriterUtils.WriteDateTime so it can be passed as the element writer to
		/// WriteArray.
		/// </summary>
		public static void WriteDateTime(ByteWriter data, DateTime value)
		{
			ByteWriterUtils.WriteDateTime(data, value);
		}

		/// <summary>
		/// The command is written before the ticks; a reader must take them in that same order.
		/// </summary>
		public static void WriteCommandHeader(ByteWriter data, CommandHeader value)
		{
			data.Write7BitEncodedInt(value.Command);
			data.WriteArray(value.Ticks, WriteDateTime);
		}
	}

	/// <summary>
	/// Sends each IClan call to _pipe1 and then _pipe2 with identical arguments and no return
	/// value. If _pipe1 throws, _pipe2 is not called for that call.
	/// </summary>
	public sealed class ClanTee : IClan
	{
		/// <summary>
		/// Both targets are fixed at construction; the tee holds no other state.
		/// </summary>
		IClan _pipe1;
		IClan _pipe2;

		public ClanTee(IClan pipe1, IClan pipe2)
		{
			_pipe1 = pipe1;
			_pipe2 = pipe2;
		}

		public static ClanTee Instantiate(IClan pipe1, IClan pipe2)
		{
			return new ClanTee(pipe1, pipe2);
		}

		/// <summary>
		/// The same header and options values are passed to both targets, first to _pipe1, then to
		/// _pipe2.
		/// </summary>
		public void Create(CommandHeader header, ClanOptions options)
		{
			_pipe1.Create(header, options);
			_pipe2.Create(header, options);
		}

		public void ChangeOptions(int serial, ClanOptions options)
		{
			_pipe1.ChangeOptions(serial, options);
			_pipe2.ChangeOptions(serial, options);
		}

		public void Dismiss(int serial, ObjectId user, string reason)
		{
			_pipe1.Dismiss(serial, user, reason);
			_pipe2.Dismiss(serial, user, reason);
		}

		public void Invite(int serial, ObjectId user, string message)
		{
			_pipe1.Invite(serial, user, message);
			_pipe2.Invite(serial, user, message);
		}

		public void Join(CommandHeader header, ObjectId clan, long invitation)
		{
			_pipe1.Join(header, clan, invitation);
			_pipe2.Join(header, clan, invitation);
		}

		public void RejectInvite(int serial, long invitation)
		{
			_pipe1.RejectInvite(serial, invitation);
			_pipe2.RejectInvite(serial, invitation);
		}

		public void ChangeRank(int serial, ObjectId victim, ClanRank rank)
		{
			_pipe1.ChangeRank(serial, victim, rank);
			_pipe2.ChangeRank(serial, victim, rank);
		}

		public void AnswerJoin(int serial, long request, bool accept)
		{
			_pipe1.AnswerJoin(serial, request, accept);
			_pipe2.AnswerJoin(serial, request, accept);
		}

		public void ChatMessage(string message)
		{
			_pipe1.ChatMessage(message);
			_pipe2.ChatMessage(message);
		}

		public void ChatReplay(string message, ObjectId battleId)
		{
			_pipe1.ChatReplay(message, battleId);
			_pipe2.ChatReplay(message, battleId);
		}

		public void RequestHelp(CommandHeader header, string text, bool immediate)
		{
			_pipe1.RequestHelp(header, text, immediate);
			_pipe2.RequestHelp(header, text, immediate);
		}

		public void SendHelp(CommandHeader header, long message, int descriptionId, bool paid)
		{
			_pipe1.SendHelp(header, message, descriptionId, paid);
			_pipe2.SendHelp(header, message, descriptionId, paid);
		}

		public void Unlock(CommandHeader header, int descriptionId)
		{
			_pipe1.Unlock(header, descriptionId);
			_pipe2.Unlock(header, descriptionId);
		}

		public void MailMessage(int serial, string message)
		{
			_pipe1.MailMessage(serial, message);
			_pipe2.MailMessage(serial, message);
		}

		/// <summary>
		/// Calls with no arguments are forwarded in the same order, first to _pipe1 and then to
		/// _pipe2.
		/// </summary>
		public void ResetReserve()
		{
			_pipe1.ResetReserve();
			_pipe2.ResetReserve();
		}

		public void ChangeReservePriorities(long priorities)
		{
			_pipe1.ChangeReservePriorities(priorities);
			_pipe2.ChangeReservePriorities(priorities);
		}

		public void TakeGift(int serial, long message)
		{
			_pipe1.TakeGift(serial, message);
			_pipe2.TakeGift(serial, message);
		}
	}
}
