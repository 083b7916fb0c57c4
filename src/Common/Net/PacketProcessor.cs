using System;
using Common.Nexus;

namespace Common.Net {
  public static class PacketProcessor {
    /// <summary>
    /// Takes the first whole frame, [7-bit length][code byte][payload] as PacketUtils writes it,
    /// out of the reader and returns a copy of it. While the frame is incomplete the reader is left
    /// where it was and null is returned.
    /// </summary>
    public static byte[] Parse(ByteReader reader) {
      var start = reader.Position;
      var len = reader.TryRead7BitEncodedUInt();
      if (len < 0) {
        return null;
      }
      if (reader.Left < len + 1) {
        reader.Rewind(start);
        return null;
      }
      reader.Skip(len + 1);
      var frame = new byte[reader.Position - start];
      Buffer.BlockCopy(reader.Data, start, frame, 0, frame.Length);
      return frame;
    }
  }
}
