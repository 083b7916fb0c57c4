using System;
using System.Net;
using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// A byte stream to one peer. Data handlers get the shared receive buffer on the socket thread;
  /// Closed is raised once the stream has ended.
  /// </summary>
  public interface IConnection : IDataSender {
    event Action<ByteReader> Data;
    event Action Closed;
    IPEndPoint RemoteEndPoint { get; }
    IPEndPoint LocalEndPoint { get; }
    void Start();
    void StopReceiving();
    void ResetHandlers();
  }
}
