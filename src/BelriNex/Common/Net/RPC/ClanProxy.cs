/*
 * Turns each IClan call into a binary payload and hands it to an IVoidInvoker together with a
 * stored object id. Every method follows the same steps: it gets a ByteWriter from
 * `ThisThread.Writer()`, writes a 7-bit-encoded method index, then a fixed 32-bit constant, then
 * the arguments in parameter order, and passes the writer to `_invoker.Invoke` with the same
 * leading value and `_id`. The methods return nothing, and no reply is read back.
 */
using System;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Clan;

namespace BelriNex.Common.Net.RPC
{
    public sealed class ClanProxy : IClan
    {
    
    /// <summary>
    /// Receives every encoded call; this class never replaces it after construction.
    /// </summary>
    private IVoidInvoker _invoker;
    /// <summary>
    /// The object id sent with every call, as the second argument to Invoke.
    /// </summary>
    private ObjectId _id;

    /// <summary>
    /// Stores both values as given, without any checks.
    /// </summary>
    public ClanProxy(IVoidInvoker invoker, ObjectId id)
    {
        _invoker = invoker;
        _id = id;
    }

    public static ClanProxy Instantiate(IVoidInvoker invoker, ObjectId id)
    {
        return new ClanProxy(invoker, id);
    }
        /// <summary>
        /// Payload layout: index 1, the constant, the command header written by ClanIo, then the
        /// options written by ClanOptionsUtils.
        /// </summary>
        public void Create(CommandHeader header, ClanOptions options)
        {
            // All writes for this call go into this writer before Invoke receives it, so the write
            // order defines the byte layout.
            ByteWriter writer = ThisThread.Writer();
            // The indexes run from 0x1 to 0x11 in the order the methods are declared, so each
            // method gets a distinct index.
            writer.Write7BitEncodedInt(0x1);
            // Each method writes its own distinct constant after the index; changing it changes
            // the bytes sent for that call.
            writer.WriteUInt32(3321921717u);
            ClanIo.WriteCommandHeader(writer, header);
            ClanOptionsUtils.WriteClanOptions(writer, options);
            // Every method passes the same first value and `_id`; only the writer contents tell
            // the calls apart.
            _invoker.Invoke(17, _id, writer);
        }

        public void ChangeOptions(Int32 serial, ClanOptions options)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x2);
            writer.WriteUInt32(3963208936u);
            writer.Write7BitEncodedInt(serial);
            ClanOptionsUtils.WriteClanOptions(writer, options);
            _invoker.Invoke(17, _id, writer);
        }

        public void Dismiss(Int32 serial, ObjectId user, String reason)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x3);
            writer.WriteUInt32(2934285044u);
            writer.Write7BitEncodedInt(serial);
            // ObjectId arguments are written by ObjectIdUtils instead of directly through the
            // writer.
            ObjectIdUtils.WriteObjectId(writer, user);
            writer.WriteString(reason);
            _invoker.Invoke(17, _id, writer);
        }

        public void Invite(Int32 serial, ObjectId user, String message)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x4);
            writer.WriteUInt32(2527058958u);
            writer.Write7BitEncodedInt(serial);
            ObjectIdUtils.WriteObjectId(writer, user);
            writer.WriteString(message);
            _invoker.Invoke(17, _id, writer);
        }

        public void Join(CommandHeader header, ObjectId clan, Int64 invitation)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x5);
            writer.WriteUInt32(1017805612u);
            ClanIo.WriteCommandHeader(writer, header);
            ObjectIdUtils.WriteObjectId(writer, clan);
            // Int64 arguments use the long 7-bit form, and Int32 arguments use the int form.
            writer.Write7BitEncodedLong(invitation);
            _invoker.Invoke(17, _id, writer);
        }

        public void RejectInvite(Int32 serial, Int64 invitation)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x6);
            writer.WriteUInt32(1410806634u);
            writer.Write7BitEncodedInt(serial);
            writer.Write7BitEncodedLong(invitation);
            _invoker.Invoke(17, _id, writer);
        }

        public void ChangeRank(Int32 serial, ObjectId victim, ClanRank rank)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x7);
            writer.WriteUInt32(2376732380u);
            writer.Write7BitEncodedInt(serial);
            ObjectIdUtils.WriteObjectId(writer, victim);
            // The enum is cast to Int32, so its underlying numeric value is sent and not its name;
            // renumbering ClanRank members changes what is sent.
            writer.Write7BitEncodedInt((Int32)rank);
            _invoker.Invoke(17, _id, writer);
        }

        public void AnswerJoin(Int32 serial, Int64 request, Boolean accept)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x8);
            writer.WriteUInt32(2381678694u);
            writer.Write7BitEncodedInt(serial);
            writer.Write7BitEncodedLong(request);
            // The boolean is written last, after the request number.
            writer.WriteBool(accept);
            _invoker.Invoke(17, _id, writer);
        }

        public void ChatMessage(String message)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x9);
            writer.WriteUInt32(450564402u);
            // The only argument is the string, written directly after the constant.
            writer.WriteString(message);
            _invoker.Invoke(17, _id, writer);
        }

        public void ChatReplay(String message, ObjectId battleId)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0xa);
            writer.WriteUInt32(1437062655u);
            writer.WriteString(message);
            ObjectIdUtils.WriteObjectId(writer, battleId);
            _invoker.Invoke(17, _id, writer);
        }

        public void RequestHelp(CommandHeader header, String text, Boolean immediate)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0xb);
            writer.WriteUInt32(1146663744u);
            ClanIo.WriteCommandHeader(writer, header);
            writer.WriteString(text);
            // The string is written before the flag, following the parameter order.
            writer.WriteBool(immediate);
            _invoker.Invoke(17, _id, writer);
        }

        public void SendHelp(CommandHeader header, Int64 message, Int32 descriptionId, Boolean paid)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0xc);
            writer.WriteUInt32(1980679616u);
            ClanIo.WriteCommandHeader(writer, header);
            writer.Write7BitEncodedLong(message);
            writer.Write7BitEncodedInt(descriptionId);
            // Four fields follow the constant here: header, Int64 message, Int32 description id,
            // and the paid flag.
            writer.WriteBool(paid);
            _invoker.Invoke(17, _id, writer);
        }

        public void Unlock(CommandHeader header, Int32 descriptionId)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0xd);
            writer.WriteUInt32(798765772u);
            ClanIo.WriteCommandHeader(writer, header);
            writer.Write7BitEncodedInt(descriptionId);
            _invoker.Invoke(17, _id, writer);
        }

        public void MailMessage(Int32 serial, String message)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0xe);
            writer.WriteUInt32(391791427u);
            writer.Write7BitEncodedInt(serial);
            writer.WriteString(message);
            _invoker.Invoke(17, _id, writer);
        }

        public void ResetReserve()
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0xf);
            writer.WriteUInt32(2957585324u);
            // With no arguments the payload holds only the index and the constant.
            _invoker.Invoke(17, _id, writer);
        }

        public void ChangeReservePriorities(Int64 priorities)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x10);
            writer.WriteUInt32(1370826961u);
            // The whole Int64 is written as one value.
            writer.Write7BitEncodedLong(priorities);
            _invoker.Invoke(17, _id, writer);
        }

        public void TakeGift(Int32 serial, Int64 message)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(0x11);
            writer.WriteUInt32(599486199u);
            writer.Write7BitEncodedInt(serial);
            writer.Write7BitEncodedLong(message);
            // The last method uses index 0x11, with serial and then the Int64 message.
            _invoker.Invoke(17, _id, writer);
        }
    }
}
