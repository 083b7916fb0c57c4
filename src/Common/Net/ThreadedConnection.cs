/*
 * Runs a plain TCP connection on a background thread, with the socket non-blocking and Nagle's
 * delay disabled. Each loop pass, under _mutex, tries one receive into the base reader and one
 * send of queued bytes. When either would block, the thread waits in Select for at most 100 ms for
 * readability or writability. SendData uses the same two-buffer scheme, writing at once when the
 * send buffer is empty and queuing otherwise. A closed peer, a receive error or a send error other
 * than WouldBlock sets the stopped flag; after that the socket is closed and NotifyClosed runs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Nexus;

namespace Common.Net {
  public class ThreadedConnection : ConnectionBase {
    private readonly ILogger _log;
    private Thread _thread;
    private int _stopped;
    private readonly Socket _socket;
    private int _sendPos;
    private int _reading = 1;

    private ByteWriter _sendBuffer = new ByteWriter(256, 65536);
    private ByteWriter _pendingBuffer = new ByteWriter(256, 65536);

    private readonly object _mutex = new object();

    public ThreadedConnection(LogMaker.Factory logFactory, Socket socket) : base(logFactory) {
      _log = LogMaker.GetClassLogger(logFactory, typeof(ThreadedConnection));
      _socket = socket;
      _socket.NoDelay = true;
      _socket.Blocking = false;
    }

    public override IPEndPoint RemoteEndPoint { get { return (IPEndPoint)_socket.RemoteEndPoint; } }
    public override IPEndPoint LocalEndPoint { get { return (IPEndPoint)_socket.LocalEndPoint; } }

    private void Execute() {
      List<Socket> readErrorList = new List<Socket>();
      List<Socket> writeErrorList = new List<Socket>();
      while (Atomic.Read(ref _stopped) == 0) {
        readErrorList.Clear();
        writeErrorList.Clear();
        
        bool lockRepeated = true;
        lock (_mutex) {
          if (Atomic.Read(ref _reading) != 0) {
            // Receiving happens under the lock, so ProcessData runs while SendData callers are
            // held off.
            ByteView area = PrepareReader(256);

            SocketError err;
            int received = _socket.Receive(area.Data, area.Offset, area.Count, 0, out err);
            if (received > 0) {
              ExtendReader(received);
              ProcessData();
            } else if (err == SocketError.WouldBlock) {
              readErrorList.Add(_socket);
            } else {
              // Zero bytes without WouldBlock means the peer closed or the receive failed.
              Atomic.Write(ref _stopped, 1);
            }
            lockRepeated = false;
          }

          if (_sendBuffer.Position != 0) {
            DoSend();
            // A partial send leaves bytes queued, so the next pass waits for the socket to become
            // writable.
            if (_sendBuffer.Position != 0) {
              writeErrorList.Add(_socket);
            } 
            lockRepeated = false;
          }
        }
        // Neither reading nor sending happened: reading is off and the queue is empty, so the
        // thread stops.
        if (lockRepeated) {
          break;
        }
        if (readErrorList.Count != 0 || writeErrorList.Count != 0) {
          Socket.Select(readErrorList, writeErrorList, null, 100000);
        }
      }

      try {
        _socket.Close();
      } catch (Exception e) {
        _log.Error(e, "Close socket failed");
      }
      NotifyClosed();
    }

    public override void SendData(byte[] data, int offset, int count) {
      lock (_mutex) {
        if (_sendBuffer.Position == 0) {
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

    private void Finished(SocketError error) {
      _log.Warn("Finished: {0}", error);
      Atomic.Write(ref _stopped, 1);
    }

    /// <summary>
    /// Works like the TLS version, except that sends can be partial here. For example, 100 queued
    /// bytes with 60 sent moves _sendPos to 60 and retries the last 40.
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

    private void DoSend() {
      try {
        SocketError error;
        // A return of zero with WouldBlock leaves the data in place; the loop's write wait retries
        // it later.
        int sent = _socket.Send(_sendBuffer.Data, _sendPos, _sendBuffer.Count - _sendPos, 0, out error);
        if (sent > 0) {
          ConsumeSending(sent);
        } else if (error != SocketError.WouldBlock) {
          Finished(error);
        }
      }
      catch (ObjectDisposedException e) {
        _log.Info("Send failed: {0}", e);
      }
    }
  }
}
