using System;
using System.Net.Sockets;
using Common.Nexus;

namespace Common.Net {
  public interface IConnectorContext {
    IConnection CreateConnection(Uri uri, Socket socket);
    /// <summary>
    /// Returns the first whole packet of the server's handshake, or null while it is incomplete.
    /// </summary>
    byte[] ParseHandshake(ByteReader reader);
    void Enqueue(Action action, TimeSpan delay);
  }
}
