/*
 * Races connections to one endpoint at a time and moves on only after every address list of that
 * endpoint has given up. Resolve parses the endpoint once per protocol and either uses a literal
 * IP at once or resolves the host name on the thread pool. Both paths fill ConnectorEntries lists
 * and call Resolved, which starts one connect per list. Each socket that connects becomes a
 * connection that sends a handshake, and the first parsed reply wins, stops the others and reports
 * through the callback. When the endpoints run out, the list restarts after a growing delay a
 * limited number of times, and then nulls are reported.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Nexus;

namespace Common.Net {
  class ConnectorImpl {
    readonly ILogger _log;
    readonly IEnumerator<string> _endpoints;
    readonly KeyValuePair<int, string>[] _protocols;
    readonly int _retries;
    readonly IConnectorContext _context;
    readonly Action<IConnection> _sendHandshake;
    readonly Action<ConnectorImpl, Uri, IConnection, byte[]> _callback;
    readonly IList<ConnectorEntries> _entries = new List<ConnectorEntries>();
    readonly IList<IConnection> _connections = new List<IConnection>();

    /// <summary>
    /// These flags and the counter are touched from socket and pool threads, so they are read and
    /// written through Atomic.
    /// </summary>
    int _cancelled;
    int _connected;
    /// <summary>
    /// Number of address lists still trying; reaching zero moves on to the next endpoint.
    /// </summary>
    int _connecting;
    volatile int _leftRetries;

    public ConnectorImpl(LogMaker.Factory logFactory, IEnumerable<string> endpoints,
      KeyValuePair<int, string>[] protocols, int retries, IConnectorContext context,
      Action<IConnection> sendHandshake, Action<ConnectorImpl, Uri, IConnection, byte[]> callback) {
      _log = LogMaker.GetClassLogger(logFactory, typeof(ConnectorImpl));
      _endpoints = endpoints.GetEnumerator();
      _protocols = protocols;
      _retries = retries;
      _context = context;
      _leftRetries = retries;
      _sendHandshake = sendHandshake;
      _callback = callback;
      _cancelled = 0;
    }

    public void Start() {
      _connected = 0;
      _connecting = 0;
      TryNextEndpoint();
    }

    public void Cancel() {
      Atomic.Write(ref _cancelled, 1);
    }

    void TryNextEndpoint() {
      if (_endpoints.MoveNext()) {
        _log.Info("Connecting: {0}", _endpoints.Current);
        Resolve();
      }
      else if (--_leftRetries >= 0) {
        // The delay grows with each pass: with 3 retries, _leftRetries falls 2, 1, 0, giving 200,
        // 400 and 600 ms.
        Queue.Delay<ConnectorImpl>(ConnectTimerHandler, this, 200 * (_retries - _leftRetries));
      }
      else {
        // All passes are used up, and the callback's nulls signal failure.
        _callback(this, null, null, null);
      }
    }

    void Resolve() {
      var endpoint = _endpoints.Current;
      try {
        // Decided from the first protocol's parsed host and then reused; false means the host is a
        // name to resolve.
        bool? numerical = null;
        IPAddress address = IPAddress.Any;
        // Each protocol pair gives its own URI and fresh lists; ETHERNET collects non-IPv4
        // addresses and INTERNETWORK collects IPv4 ones.
        foreach (var pi in _protocols) {
          var uri = endpoint.ParseUri(pi.Key, pi.Value);
          // ReSharper disable InconsistentNaming
          ConnectorEntries ETHERNET = null, INTERNETWORK = null;
          // ReSharper restore InconsistentNaming
          if (numerical == null) {
            numerical = IPAddress.TryParse(uri.Host, out address);
          }
          if (numerical == true) {
            if (address.AddressFamily == AddressFamily.InterNetwork) {
              AddEntry(ref INTERNETWORK, address, uri);
            }
            else {
              AddEntry(ref ETHERNET, address, uri);
            }
          }
        }
        // Stays null only when _protocols is empty, in which case nothing more starts.
        if (numerical != null) {
          if (numerical == true) {
            Resolved();
          }
          else {
            // Dns.GetHostEntry blocks, so the lookup runs on a pool thread.
            ThreadPool.QueueUserWorkItem(DnsResolve, endpoint);
          }
        }
      }
      catch (SocketException ex) {
        _log.Error("Resolve {0} failed: {1}", endpoint, ex);
        // Ignore this endpoint and try next
        if (Atomic.Read(ref _cancelled) != 0) {
          return;
        }
        TryNextEndpoint();
      }
    }

    void AddEntry(ref ConnectorEntries entries, IPAddress address, Uri uri) {
      if (entries == null) {
        entries = new ConnectorEntries(_log, uri);
        entries.Done += ConnectDone;
        _entries.Add(entries);
      }
      entries.Add(address);
    }
    
    void Resolved() {
      _log.Info("Resolved: {0}", Output.Enumerable(_entries));
      // after this line ConnectDone() can be executed any time without fear
      _connecting = _entries.Count;
      if (Atomic.Read(ref _cancelled) != 0) {
        return;
      }
      // Each list starts one connect; a list that has no address left counts down _connecting at
      // once.
      foreach (var entries in _entries) {
        if (!entries.TryNext()) { // can't connect for some odd reason
          ConnectingStopped();
        }
      }
    }

    void DnsResolve(object obj) {
      var endpoint = (string)obj;
      try {
        _log.Info("Try resolve {0}", endpoint);
        var host = endpoint;
        // An endpoint with a scheme is parsed as a Uri to take its host; otherwise the whole
        // string is looked up.
        if (host.Contains("://")) {
          host = new Uri(endpoint).DnsSafeHost;
        }
        var h = Dns.GetHostEntry(host);
        _log.Info("Resolved");
        foreach (var pi in _protocols) {
          var uri = endpoint.ParseUri(pi.Key, pi.Value);
          // ReSharper disable InconsistentNaming
          ConnectorEntries ETHERNET = null, INTERNETWORK = null;
          // ReSharper restore InconsistentNaming
          foreach (var ip in h.AddressList) {
            if (ip.AddressFamily == AddressFamily.InterNetworkV6) { // ipv6 is the future, making it preffered
              AddEntry(ref ETHERNET, ip, uri);
              continue;
            }
            if (ip.AddressFamily == AddressFamily.InterNetwork) {
              AddEntry(ref INTERNETWORK, ip, uri);
            }
          }
        }
        // Shuffling spreads attempts across the resolved addresses.
        foreach (var entries in _entries) {
          entries.Shuffle();
        }
        Resolved();
      }
      catch (Exception ex) {
        _log.Warn("DnsResolve {0} failed: {1}", endpoint, ex);
        if (Atomic.Read(ref _cancelled) != 0) {
          return;
        }
        TryNextEndpoint();
      }
    }

    void ConnectDone(ConnectorEntries entries, Socket socket, SocketError error) {
      _log.Info("ConnectDone({0}, {1}), connected = {2}", entries, socket, _connected);
      if (error != SocketError.Success) {
        _log.Info("Connection error = {0}", error);
      }
      // Once the attempt is cancelled or another connection has won, late sockets are closed and
      // dropped.
      if (Atomic.Read(ref _cancelled) != 0 || Atomic.Read(ref _connected) != 0) {
        if (socket != null) {
          socket.Close();
        }
        return;
      }
      if (error == SocketError.Success) {
        // Handlers are attached before Start, so no data or close from this connection is missed.
        var connection = _context.CreateConnection(entries.Uri, socket);
        connection.Data += reader => ConnectionData(entries.Uri, connection, reader);
        connection.Closed += () => ConnectionClosed(entries);
        // Locked because ConnectDone runs on several completion threads while ConnectionData walks
        // this list.
        lock (_connections) {
          _connections.Add(connection);
        }
        connection.Start();
        _sendHandshake(connection);
      }
      else {
        // A failed connect moves on to the next address in the same list; an exhausted list counts
        // down.
        if (!entries.TryNext()) {
          ConnectingStopped();
        }
      }
    }

    void ConnectionData(Uri uri, IConnection conn, ByteReader reader) {
      // A null packet leaves the race open, and this connection keeps receiving.
      var packet = _context.ParseHandshake(reader);
      // First handshake wins; the other connections are stopped without their handlers, so their
      // closing starts no further connect.
      if (packet != null && Atomic.CompareExchange(ref _connected, 1, 0) == 0) {
        // The winner's handlers are cleared as well, so later data and closing on it no longer
        // reach this connector.
        conn.ResetHandlers();
        lock (_connections) {
          foreach (var other in _connections) {
            if (other != conn) {
              other.ResetHandlers();
              other.StopReceiving();
            }
          }
        }
        _callback(this, uri, conn, packet);
      }
    }

    /// <summary>
    /// A connection that closes before winning counts as a failed address, and its list moves on.
    /// </summary>
    void ConnectionClosed(ConnectorEntries entries) {
      if (!entries.TryNext()) {
        ConnectingStopped();
      }
    }

    void ConnectingStopped() {
      // Only the last list to stop moves on to the next endpoint.
      if (Atomic.Dec(ref _connecting) == 0) {
        TryNextEndpoint();
      }
    }

    void ConnectTimerHandler(object state) {
      if (Atomic.Read(ref _cancelled) != 0) {
        return;
      }
      // Rewinds to the first endpoint for a new pass.
      _endpoints.Reset();
      TryNextEndpoint();
    }
  }
}
