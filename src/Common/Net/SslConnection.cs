/*
 * Runs a TLS client connection over an existing socket on one background thread that Start
 * launches. The thread first completes the handshake, then loops: it reads from the SslStream into
 * the base-class reader (PrepareReader, ExtendReader, ProcessData) and writes queued output.
 * Outgoing bytes use two buffers guarded by _mutex. SendData writes straight to the stream when
 * nothing is in flight and the handshake is done; otherwise it appends to the pending buffer. The
 * loop ends on the stopped flag, a read failure, end of stream, or when reading is off with
 * nothing to send; it then closes the stream and calls NotifyClosed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Common.Nexus;

namespace Common.Net {
  public class SslConnection : ConnectionBase {
    private readonly ILogger _log;
    private Thread _thread;
    private int _stopped;
    private readonly Socket _socket;
    private int _sendPos;
    private int _reading = 1;
    private NetworkStream _netStream;
    private SslStream _stream;
    private String _targetHost;
    /// <summary>
    /// Stays false until the handshake succeeds. Until then, SendData only queues into
    /// _pendingBuffer.
    /// </summary>
    private bool _authenticated = false;

    /// <summary>
    /// _sendBuffer holds bytes being written from _sendPos; _pendingBuffer collects data that
    /// arrives meanwhile. The two buffers swap roles in ConsumeSending.
    /// </summary>
    private ByteWriter _sendBuffer = new ByteWriter(256, 65536);
    private ByteWriter _pendingBuffer = new ByteWriter(256, 65536);

    private readonly object _mutex = new object();

    public SslConnection(LogMaker.Factory logFactory, string targetHost, Socket socket) : base(logFactory) {
      _log = LogMaker.GetClassLogger(logFactory, typeof(SslConnection));
      _socket = socket;
      _targetHost = targetHost;
      _netStream = new NetworkStream(socket, true);
      _stream = new SslStream(_netStream, false, UserCertificateValidationCallback);
    }

    public override IPEndPoint RemoteEndPoint { get { return (IPEndPoint)_socket.RemoteEndPoint; } }
    public override IPEndPoint LocalEndPoint { get { return (IPEndPoint) _socket.LocalEndPoint; } }

    /// <summary>
    /// Accepts the server certificate only when the platform reported no policy error: no missing
    /// certificate, no name mismatch and no chain error.
    /// </summary>
    private bool UserCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
      return sslPolicyErrors == SslPolicyErrors.None;
    }

    private void Execute() {
      List<Socket> readErrorList = new List<Socket>();

      try {
        // If the handshake fails the stream is closed and NotifyClosed is called before the
        // thread returns.
        _stream.AuthenticateAsClient(_targetHost);
      }
      catch (Exception e) {
        _log.Warn(e, "can't authorize");
        try {
          _stream.Close();
        } catch (Exception ce) {
          _log.Error(ce, "Close socket failed");
        }
        NotifyClosed();
        return;
      }

      // Set under the lock so that later SendData calls write directly only after queued data
      // is flushed.
      lock (_mutex) {
        _authenticated = true;
        if (_sendBuffer.Position == 0 && _pendingBuffer.Position != 0) {
          ConsumeSending(0);
        }
        if (_sendBuffer.Position != 0) {
          DoSend();
        }
      }

      readErrorList.Add(_socket);
      while (Atomic.Read(ref _stopped) == 0) {
        _stream.Flush();
        if (readErrorList.Count > 0) {
          // The Select timeout is in microseconds, so 100000 waits at most 100 ms for the socket
          // to become readable.
          Socket.Select(readErrorList, null, null, 100000);
        }
        readErrorList.Clear();

        bool lockRepeated = true;

        if (Atomic.Read(ref _reading) != 0) {
          ByteView area = PrepareReader(1);

          try {
            int received = _stream.Read(area.Data, area.Offset, area.Count);
            if (received > 0) {
              ExtendReader(received);
              ProcessData();
            } else {
              // A read of zero bytes means the peer ended the stream, so the loop stops.
              readErrorList.Add(_socket);
              Atomic.Write(ref _stopped, 1);
            }
          }
          catch (Exception e) {
            Atomic.Write(ref _stopped, 1);
            _log.Warn(e, "connection stopped ");
          }

          // Any read attempt, even a failed one, counts as work for this pass.
          lockRepeated = false;
        }

        lock (_mutex) {
          if (_sendBuffer.Position == 0 && _pendingBuffer.Position != 0) {
            ConsumeSending(0);
          }
          if (_sendBuffer.Position != 0) {
            DoSend();
            lockRepeated = false;
          }
        }
        // Still true here means reading is off and nothing was sent, so the loop exits instead of
        // spinning.
        if (lockRepeated) {
          break;
        }
      }

      try {
        _stream.Close();
      } catch (Exception e) {
        _log.Error(e, "Close socket failed");
      }
      NotifyClosed();
    }

    /// <summary>
    /// Called from any thread. The lock keeps buffer order, so bytes go out in the order SendData
    /// received them.
    /// </summary>
    public override void SendData(byte[] data, int offset, int count) {
      lock (_mutex) {
        if (_sendBuffer.Position == 0 && _authenticated) {
          _sendPos = 0;
          _sendBuffer.WriteBytes(data, offset, count);
          DoSend();
        } else {
          _pendingBuffer.WriteBytes(data, offset, count);
        }
      }
    }

    public override void Start() {
      _thread = new Thread(Execute);
      _thread.IsBackground = true;
      _thread.Start();
    }

    public override void StopReceiving() {
      Atomic.Write(ref _reading, 0);
    }

    private void Finished(string error) {
      _log.Warn("Finished: {0}", error);
      Atomic.Write(ref _stopped, 1);
    }

    /// <summary>
    /// Called after len bytes were written, with _mutex held. If that finishes the send buffer, the
    /// buffer is reset; when pending data exists, the two buffers swap and the former pending bytes
    /// are written. Otherwise _sendPos advances and the rest is written. With len 0 on an empty
    /// send buffer, the first branch runs, which is how queued data gets promoted.
    /// </summary>
    private void ConsumeSending(int len) {
      if (_sendPos + len == _sendBuffer.Count) {
        _sendPos = 0;
        _sendBuffer.Reset();
        if (_pendingBuffer.Position != 0) {
          var tmp = _sendBuffer;
          _sendBuffer = _pendingBuffer;
          _pendingBuffer = tmp;
          DoSend();
        }
      } else {
        _sendPos += len;
        DoSend();
      }
    }

    /// <summary>
    /// SslStream.Write writes the whole remainder before returning, so ConsumeSending(count) always
    /// completes the buffer. A write failure sets the stopped flag through Finished, which ends the
    /// loop.
    /// </summary>
    private void DoSend() {
      try {
        int count = _sendBuffer.Count - _sendPos;
        _stream.Write(_sendBuffer.Data, _sendPos, count);
        ConsumeSending(count);
      } catch (Exception e) {
        _log.Info("Send failed: {0}", e);
        Finished(e.Message);
      }
    }
  }
}
