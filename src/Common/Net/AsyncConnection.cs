/*
 * Drives a connected TCP socket for ConnectionBase, feeding received bytes into the base reader
 * and raising its Data and Closed events. StartReceive loops for as long as ReceiveAsync completes
 * synchronously. When a receive goes pending, ReceiveHandler takes over, processes the data and
 * re-enters the loop. Each send uses its own SocketAsyncEventArgs, and a failed send closes the
 * connection. StopReceiving and Failure each act only once, guarded by atomic counters, and
 * Failure raises Closed before it shuts down and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Common.Nexus;

namespace Common.Net {
  public class AsyncConnection : ConnectionBase {
    readonly Socket _socket;
    int _receiveStopped;
    int _closed;
    readonly ILogger _log;
    readonly IPEndPoint _localEndPoint;
    readonly IPEndPoint _remoteEndPoint;
    
    public AsyncConnection(LogMaker.Factory logFactory, Socket socket) : base(logFactory) {
      _log = LogMaker.GetCurrentClassLogger(logFactory);
      _socket = socket;
      _localEndPoint = (IPEndPoint)socket.LocalEndPoint;
      _remoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
      // Disables Nagle's algorithm so that small packets are sent at once.
      _socket.NoDelay = true;
    }
    
    public override IPEndPoint LocalEndPoint {
      get { return _localEndPoint; }
    }

    public override IPEndPoint RemoteEndPoint {
      get { return _remoteEndPoint; }
    }

    public override void Start() {
      StartReceive();
    }
    
    void StartReceive() {
      try {
        // Only synchronous completions stay in this loop; a pending receive breaks out and
        // ReceiveHandler continues, so at most one receive is posted at a time.
        while (Atomic.Read(ref _receiveStopped) == 0) {
          // Receives straight into free space in the shared reader, at least 256 bytes of it.
          var reader = PrepareReader(256);
          var evt = new SocketAsyncEventArgs();
          evt.Completed += ReceiveHandler;
          evt.SetBuffer(reader.Data, reader.Offset, reader.Count);
          var pending = _socket.ReceiveAsync(evt);
          if (!pending) {
            // Zero bytes means the peer closed its side, and a socket error maps to -1; both end
            // in Failure.
            var len = evt.SocketError == SocketError.Success ? evt.BytesTransferred : -1;
            evt.Dispose();
            if (len > 0) {
              ExtendReader(len);
              ProcessData();
            }
            else {
              Failure();
              break;
            }
          }
          else {
            break;
          }
        }
      }
      catch (ObjectDisposedException ex) {
        _log.Info("Socket already disposed in receive: {0}", ex.Message);
      }
      catch (Exception ex) {
        _log.Error(ex, "StartReceive failed:");
        Failure();
      }
    }

    /// <summary>
    /// Runs on the completion thread of a pending receive; after processing it calls StartReceive
    /// to post the next receive.
    /// </summary>
    void ReceiveHandler(object sender, SocketAsyncEventArgs evt) {
      var len = evt.SocketError == SocketError.Success ? evt.BytesTransferred : -1;
      evt.Dispose();
      if (len > 0) {
        ExtendReader(len);
        ProcessData();
        StartReceive();
      }
      else {
        Failure();
      }
    }
    
    /// <summary>
    /// Static, so the connection travels in UserToken; a zero-byte or failed send closes it.
    /// </summary>
    static void SendHandler(object sender, SocketAsyncEventArgs evt) {
      if (evt.BytesTransferred == 0 || evt.SocketError != SocketError.Success) {
        ((AsyncConnection)evt.UserToken).Failure();
      }
      evt.Dispose();
    }
    
    public override void SendData(byte[] data, int offset, int count) {
      var evt = new SocketAsyncEventArgs();
      evt.Completed += SendHandler;
      evt.SetBuffer(data, offset, count);
      evt.UserToken = this;
      try {
        // A false return means the send finished synchronously and Completed will not fire, so the
        // handler is called here.
        if (!_socket.SendAsync(evt)) {
          SendHandler(null, evt);
        }
      }
      catch (ObjectDisposedException ex) {
        _log.Info("StartSend failed: {0}", ex.Message);
      }
    }
    
    public override void StopReceiving() {
      // Only the call that raises the counter to 1 acts.
      if (Atomic.Inc(ref _receiveStopped) == 1) {
        try {
          _socket.Shutdown(SocketShutdown.Receive);
        }
        catch (ObjectDisposedException ex) {
          _log.Info("Socket already disposed: {0}", ex.Message);
        }
        catch (Exception ex) {
          _log.Fatal(ex, "shutdown receive failed:");
        }
        // "Note that if the remote host is running the sockets program for Windows,
        // Shutdown with the "send" option will not cause a zero-length reply with this overload.
        // This behavior is by design on Windows" 
        Queue.Delay(Failure, 500);
      }
    }
    
    void Failure() {
      // The first caller wins, so Closed fires once even if a receive error, a send error and the
      // delayed stop timer all arrive here.
      if (Atomic.Inc(ref _closed) == 1) {
        NotifyClosed();
        try {
          _socket.Shutdown(SocketShutdown.Both);
        }
        catch (SocketException ex) {
          _log.Info("Shutdown failure: {0}", ex);
          // Ignore shutdown failures 
        }
        catch (Exception ex) {
          _log.Fatal(ex, "shutdown failed:");
        }
        try {
          _socket.Close();
        }
        catch (Exception ex) {
          _log.Fatal(ex, "close failed:");
        }
      }
    }
  }
}
