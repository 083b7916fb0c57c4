/*
 * Holds a message as an id, a timestamp and raw bytes that begin with a message header. It is
 * serialized as an Int64 id, a DateTime and length-prefixed bytes, and writing and reading must
 * keep that order.
 */
using System;
using Common.Nexus;
using Common.Objects;

namespace Model.Messages
{
	public struct StoredMessage
	{
		public long Id;
		public DateTime Time;
		public byte[] Data;

		/// <summary>
		/// A message built from a view gets Id 0 and the current UTC time.
		/// </summary>
		public StoredMessage(IByteView view)
		{
			this = new StoredMessage();
			this.Id = 0;
			this.Time = DateTime.UtcNow;
			this.Data = view.MakeData();
		}

		public StoredMessage(long id, DateTime time, byte[] data)
		{
			this = new StoredMessage();
			this.Id = id;
			this.Time = time;
			this.Data = data;
		}

		public StoredMessage(long id, DateTime time, IByteView data)
		{
			this = new StoredMessage();
			this.Id = id;
			this.Time = time;
			this.Data = data.MakeData();
		}

		/// <summary>
		/// The header's first byte is its type, so this reads the type without parsing the header.
		/// Empty Data throws.
		/// </summary>
		public int Type
		{
			get
			{
				return this.Data[0];
			}
		}

		public MessageHeader MakeHeader()
		{
			using (var reader = ThisThread.Reader(this.Data)) {
				return reader.ReadMessageHeader();
			}
		}

		public override string ToString()
		{
			return string.Format("{{Id: {0}, Time: {1}, Data: {2}}}", Id, Time, Output.Bytes(Data));
		}
	}

	public static class StoredMessageIo
	{
		public static void WriteStoredMessage(this ByteWriter writer, StoredMessage message)
		{
			writer.WriteInt64(message.Id);
			writer.WriteDateTime(message.Time);
			writer.WriteBytesWithLen(message.Data);
		}

		public static StoredMessage ReadStoredMessage(this ByteReader reader)
		{
			return new StoredMessage {
				Id = reader.ReadInt64(),
				Time = reader.ReadDateTime(),
				Data = reader.ReadBytesWithLen()
			};
		}

		public static object RenderStoredMessage(this StoredMessage message)
		{
			throw new NotSupportedException();
		}

		public static StoredMessage ParseStoredMessage(this object obj)
		{
			throw new NotSupportedException();
		}
	}
}
