/*
 * Builds framed packets without moving the payload. The writer first reserves HeaderSize bytes,
 * the body is written after them, and then the header is written backwards into the reserved
 * space. A frame is a 7-bit-encoded payload length, then one code byte, then the payload. Client
 * packets nest a second header (connection id, length, client code) inside the outer frame.
 * Callers must get the writer from PacketWriter or ResetPacketWriter before writing the body, so
 * that the reserve exists.
 */
using Common.Nexus;

namespace Common.Net {
	public static class PacketUtils {
    public const int HeaderSize = 32;

    public static ByteWriter PacketWriter() {
      return ResetPacketWriter(ThisThread.Writer());
    }

    public static ByteWriter ResetPacketWriter(this ByteWriter writer) {
      writer.Reset(HeaderSize);
      return writer;
    }

    public static void SendPacket(this IDataSender sender, int code, ByteWriter writer, int start = HeaderSize) {
      // The length counts only bytes after start. For example, with start 32 and Position 40,
      // dataLen is 8, and the frame sent is the length byte, the code byte, then 8 payload bytes.
      int dataLen = writer.Position - start;

      int position = start - 1;
      writer.Data[position] = unchecked((byte) code);
      // The code byte sits just before the payload. The length is placed in front of it, and
      // position moves back by the encoded size so the send begins at the length.
      position -= ByteWriter.PreWrite7BitEncodedInt(writer.Data, position, dataLen);

      sender.SendData(writer.Data, position, writer.Position - position);
    }

    /// <summary>
    /// Flags share the code byte with the packet id.
    /// </summary>
    public static void SendPacket(this IDataSender sender, PacketId id, ByteWriter writer, PacketFlags flags) {
      SendPacket(sender, (int)id | (int)flags, writer);
    }

    public static void SendClientPacket(this IDataSender sender, int code, int connectionId, int clientCode, ByteWriter writer) {
      int dataLen = writer.Position - PacketUtils.HeaderSize;

      int position = PacketUtils.HeaderSize;
      position--;writer.Data[position] = (byte)clientCode;
      position -= ByteWriter.PreWrite7BitEncodedInt(writer.Data, position, dataLen);
      // The outer SendPacket starts at the connection id, so the outer length covers the inner
      // header plus the payload.
      position -= ByteWriter.PreWrite7BitEncodedInt(writer.Data, position, connectionId);

      SendPacket(sender, code, writer, position);
    }

    public static byte[] MakePacket(int code, ByteWriter writer) {
      int dataLen = writer.Position - PacketUtils.HeaderSize;

      // The length's encoded size is computed first so it can be written forwards, ending right
      // before the code byte.
      int start = PacketUtils.HeaderSize - ByteWriter.SizeOf7BitEncodedInt(dataLen) - 1;
      ByteWriter.Write7BitEncodedInt(writer.Data, start, dataLen);

      int position = PacketUtils.HeaderSize - 1;
      writer.Data[position] = unchecked((byte) code);

      return writer.MakeData(start);
    }
	}
}
