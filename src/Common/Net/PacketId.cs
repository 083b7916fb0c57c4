using System;

namespace Common.Net {
  /// <summary>
  /// Client codes outside the call kinds (2-24) that IVoidInvoker sends.
  /// </summary>
  public enum PacketId {
    Handshake = 1
  }

  [Flags]
  public enum PacketFlags {
    Default = 0
  }
}
