/*
 * Extension methods that write, read and skip a message header laid out as a type byte, an
 * ObjectId, a string and a 7-bit-encoded integer. All three methods must keep this field order in
 * step.
 */
using System;
using Common.Nexus;
using Common.Objects;
using Model.Types;

namespace Model.Messages
{
	public static class MessageHeaderUtils
	{
		public static void WriteMessageHeader(this ByteWriter writer, int type, ObjectId from, string message)
		{
			writer.WriteUInt8(type);
			writer.WriteObjectId(from);
			writer.WriteString(message);
			// The trailing integer is always written as 0 and is discarded on reading.
			writer.Write7BitEncodedInt(0);
		}

		public static void WriteMessageHeader(this ByteWriter writer, MessageHeader header)
		{
			WriteMessageHeader(writer, header.Type, header.From, header.Text);
		}

		public static MessageHeader ReadMessageHeader(this ByteReader reader)
		{
			var header = new MessageHeader {
				Type = reader.ReadUInt8(),
				From = reader.ReadObjectId(),
				Text = reader.ReadString()
			};
			reader.Read7BitEncodedInt();
			return header;
		}

		public static void SkipMessageHeader(this ByteReader reader)
		{
			reader.Skip(1);
			reader.ReadObjectId();
			reader.SkipString();
			reader.Read7BitEncodedInt();
		}
	}
}
