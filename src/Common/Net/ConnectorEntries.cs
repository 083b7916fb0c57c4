/*
 * Holds the resolved addresses of one endpoint URI and tries them one at a time. Each TryNext
 * opens a new TCP socket to the next address on the URI's port, and Done reports the socket and
 * result when the connect finishes. The owner calls TryNext again after a failure, until it
 * returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Common.Nexus;

namespace Common.Net
{
  class ConnectorEntries : IEnumerable<IPAddress> {
    readonly ILogger _log;
    /// <summary>
    /// Starts at -1 so that the first TryNext uses index 0.
    /// </summary>
    int _index = -1;
    readonly List<IPAddress> _entries = new List<IPAddress>();

    public ConnectorEntries(ILogger log, Uri uri) {
      _log = log;
      Uri = uri;
    }

    public Uri Uri { get; private set; }

    public void Add(IPAddress address) {
      _entries.Add(address);
    }

    public void Shuffle() {
      _entries.Shuffle();
    }

    public event Action<ConnectorEntries, Socket, SocketError> Done;

    public bool TryNext() {
      ++_index;
      if (_index < _entries.Count) {
        var evt = new SocketAsyncEventArgs();
        evt.Completed += ConnectHandler;
        evt.UserToken = this;
        evt.RemoteEndPoint = new IPEndPoint(_entries[_index], Uri.Port);
        _log.Info("Connecting to {0}", evt.RemoteEndPoint);
        var socket = new Socket(evt.RemoteEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        var pending = socket.ConnectAsync(evt);
        if (!pending) { // in case handler isn't called
          ConnectHandler(socket, evt);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// The socket arrives as sender; SocketError is read before Dispose.
    /// </summary>
    void ConnectHandler(object sender, SocketAsyncEventArgs evt) {
      var error = evt.SocketError;
      evt.Dispose();
      if (Done != null) {
        Done(this, (Socket)sender, error);
      }
    }

    #region enumerable
    public IEnumerator<IPAddress> GetEnumerator() {
      return _entries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return _entries.GetEnumerator();
    }
    #endregion

    public override string ToString() {
      return string.Format("{0}", Uri);
    }
  }
}
