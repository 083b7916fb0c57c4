/*
 * Base for connections. It gives each one an id from a process-wide counter and owns the receive
 * buffer, which subclasses fill through PrepareReader and ExtendReader. Subclasses call
 * ProcessData after each received chunk, which hands the reader to Data subscribers, and call
 * NotifyClosed when closing. Subscribing and unsubscribing are lock-free, so handlers can change
 * from any thread.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Common.Nexus;

namespace Common.Net {
  public abstract class ConnectionBase : IConnection {
    readonly ILogger _log;
    string _name;

    public abstract IPEndPoint RemoteEndPoint { get; }
    public abstract IPEndPoint LocalEndPoint { get; }
    public abstract void SendData(byte[] data, int offset, int count);
    public abstract void Start();
    public abstract void StopReceiving();

    /// <summary>
    /// Data handlers receive this reader itself, not a copy of the bytes.
    /// </summary>
    readonly ByteReader _reader = new ByteReader(1024);
    readonly long _id;

    static long _serial;

    protected ConnectionBase(LogMaker.Factory logFactory) {
      // Interlocked keeps ids unique across threads; the first connection gets 1.
      _id = Interlocked.Increment(ref _serial);
      _name = "[" + _id + "]";
      _log = LogMaker.GetClassLogger(logFactory, typeof(ConnectionBase));
    }

    #region DataHandling

#pragma warning disable 649, 169
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    Action<ByteReader> _ackData;
#pragma warning restore 649, 169

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    Action _ackClose;

    public event Action<ByteReader> Data {
      // Retries CompareExchange until no other thread has replaced the delegate between the read
      // and the swap, so concurrent adds are not lost.
      add {
        Action<ByteReader> prev, cur = _ackData;
        do {
          prev = cur;
          cur = Interlocked.CompareExchange(ref _ackData, (Action<ByteReader>)Delegate.Combine(prev, value), cur);
        } while(cur != prev);
      }
      remove {
        Action<ByteReader> prev, cur = _ackData;
        do {
          prev = cur;
          cur = Interlocked.CompareExchange(ref _ackData, (Action<ByteReader>)Delegate.Remove(prev, value), cur);
        } while(cur != prev);
      }
    }

    public event Action Closed {
      add {
        Action prev, cur = _ackClose;
        do {
          prev = cur;
          cur = Interlocked.CompareExchange(ref _ackClose, (Action)Delegate.Combine(prev, value), cur);
        } while(cur != prev);
      }
      remove {
        Action prev, cur = _ackClose;
        do {
          prev = cur;
          cur = Interlocked.CompareExchange(ref _ackClose, (Action)Delegate.Remove(prev, value), cur);
        } while(cur != prev);
      }
    }
    #endregion
    
    public void SetName(string name) {
      _name = "[" + name + ":" + _id + "]";
    }

    /// <summary>
    /// Removes every subscribed delegate one by one, leaving both events empty.
    /// </summary>
    public void ResetHandlers() {
      if (_ackData != null) {
        foreach (var d in _ackData.GetInvocationList()) {
          Data -= (Action<ByteReader>)d;
        }
      }
      if (_ackClose != null) {
        foreach (var d in _ackClose.GetInvocationList()) {
          Closed -= (Action)d;
        }
      }
    }

    protected void NotifyClosed() {
      if (_ackClose != null) {
        _ackClose();
      }
    }

    protected ByteView PrepareReader(int min) {
      return _reader.PrepareRead(min);
    }

    protected void ExtendReader(int len) {
      _reader.Extend(len);
    }

    /// <summary>
    /// An exception from a handler is logged with the connection name and swallowed, so it does not
    /// reach the receive loop.
    /// </summary>
    protected void ProcessData() {
      try {
        if (_ackData != null) {
          _ackData(_reader);
        }
      }
      catch (Exception ex) {
        _log.Error("Process data failed[{0}]: {1}", _name, ex);
      }
    }
  }
}
