/*
 * Starts a ConnectorImpl over the configured endpoints and protocols and delivers its result
 * through the context queue. Each Connect cancels the previous attempt, and HandleConnected drops
 * results from any attempt that is no longer current. The callback gets the connection, the host
 * and the handshake packet, or nulls once every retry has failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace Common.Net {
  public class Connector {
    readonly LogMaker.Factory _logFactory;
    readonly string[] _endPoints;
    readonly KeyValuePair<int, string>[] _protocols;
    ConnectorImpl _impl;
    readonly IConnectorContext _context;

    public int CountEndPoints {
      get { return _endPoints.Length; }
    }

    public Connector(LogMaker.Factory logFactory, IEnumerable<string> endpoints, IEnumerable<KeyValuePair<int, string>> protocols, IConnectorContext context) {
      _logFactory = logFactory;
      _endPoints = endpoints.ToArray();
      _protocols = protocols.ToArray();
      _context = context;
    }
    
    public void Connect(Action<IConnection> sendHandshake, Action<IConnection, string, byte[]> callback) {
      if (_impl != null) {
        _impl.Cancel();
        _impl = null;
      }
      _impl = new ConnectorImpl(_logFactory, _endPoints, _protocols, LogCount, _context, 
        sendHandshake, (connector, uri, connection, packet) => {
          // Enqueued through the context instead of being run on the socket thread that produced
          // the result.
          _context.Enqueue(() => HandleConnected(connector, uri, connection, packet, callback), TimeSpan.Zero);
        });
      _impl.Start();
    }

    void HandleConnected(ConnectorImpl connector, Uri uri, IConnection connection, byte[] packet, Action<IConnection, string, byte[]> callback) {
      // Results from a cancelled attempt that still finishes are ignored here.
      if (_impl == connector) {
        callback(connection, uri != null ? uri.Host : null, packet);
      }
    }

    /// <summary>
    /// Passed in as retries, so the endpoint list is walked up to four times: one first pass plus
    /// three retries.
    /// </summary>
    const int LogCount = 3;
  }
}
