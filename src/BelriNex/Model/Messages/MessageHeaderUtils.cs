/*
 * Bridges the game's MessageType enum and the shared header format, which stores the type as a
 * plain int: writing casts the enum down, and reading casts the int back.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages
{
    public static class MessageHeaderUtils
    {
        public static void WriteMessageHeader(this ByteWriter writer, MessageType type, ObjectId from, string message)
        {
            global::Model.Messages.MessageHeaderUtils.WriteMessageHeader(writer, (int) type, from, message);
        }

        public static MessageType MessageType(this global::Model.Messages.MessageHeader header)
        {
            return (MessageType) header.Type;
        }
    }
}
