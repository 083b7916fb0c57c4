/*
 * Connection without a socket: sends only log their bytes as warnings, and subscriptions are
 * ignored, so Data and Closed never fire. Both endpoints report IPAddress.None with port 0, and
 * Start, StopReceiving and ResetHandlers do nothing.
 */
using System.Net;
using Common.Nexus;

namespace Common.Net {
  public class FakeConnection : IConnection {
    readonly ILogger _log;
    
    public FakeConnection(LogMaker.Factory logFactory) {
      _log = LogMaker.GetClassLogger(logFactory, typeof(FakeConnection));
    }
    
    #region IConnection implementation

    public event System.Action<ByteReader> Data { add{} remove{} }
    public event System.Action Closed { add{} remove{} }

    public IPEndPoint RemoteEndPoint {
      // Creates a new endpoint object on each call.
      get { return new IPEndPoint(IPAddress.None, 0); }
    }

    public IPEndPoint LocalEndPoint {
      get { return new IPEndPoint(IPAddress.None, 0); }
    }

    #endregion

    #region IDataSender implementation
    public void SendData(byte[] data, int offset, int count) {
      _log.Warn("SendData({0})", Output.Bytes(data, offset, count));
    }

    public void SendPacket(int code, byte[] data, int offset, int count) {
      _log.Warn("SendPacket({0}, {1})", code, Output.Bytes(data, offset, count));
    }
    #endregion

    #region local
    public void Start() {}

    public void StopReceiving() {}

    public void ResetHandlers() {}
    #endregion
  }
}
