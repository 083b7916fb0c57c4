using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Common.Nexus;

namespace Common.Net {
  /// <summary>
  /// WebSocket framing (RFC 6455) over another connection. Start opens with the client's HTTP
  /// Upgrade; each SendData then goes out as one binary frame, and the payloads of received frames
  /// reach the Data handlers as one byte stream. Sends made before the 101 answer wait in _pending.
  /// Only the client side (server false) is written, as the callers are clients; mask sets the mask
  /// bit a client's frames carry.
  /// </summary>
  public class WebSocketConnection : ConnectionBase {
    const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
    const int Continuation = 0, Text = 1, Binary = 2, Close = 8, Ping = 9, Pong = 10;

    readonly ILogger _log;
    readonly IConnection _connection;
    readonly bool _mask;
    readonly string _key;
    readonly ByteWriter _pending = new ByteWriter(256, 65536);
    readonly object _mutex = new object();
    bool _open;
    bool _refused;
    bool _closeSent;

    public WebSocketConnection(LogMaker.Factory logFactory, IConnection connection, bool server, bool mask) : base(logFactory) {
      _log = LogMaker.GetClassLogger(logFactory, typeof(WebSocketConnection));
      _connection = connection;
      _mask = mask;
      var key = new byte[16];
      RandomNumberGenerator.Fill(key);
      _key = Convert.ToBase64String(key);
      connection.Data += Received;
      connection.Closed += NotifyClosed;
    }

    public override IPEndPoint RemoteEndPoint { get { return _connection.RemoteEndPoint; } }
    public override IPEndPoint LocalEndPoint { get { return _connection.LocalEndPoint; } }

    public override void Start() {
      var request = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: " + RemoteEndPoint + "\r\nUpgrade: websocket\r\n" +
        "Connection: Upgrade\r\nSec-WebSocket-Key: " + _key + "\r\nSec-WebSocket-Version: 13\r\n\r\n");
      _connection.SendData(request, 0, request.Length);
      _connection.Start();
    }

    public override void SendData(byte[] data, int offset, int count) {
      Send(Binary, data, offset, count);
    }

    /// <summary>
    /// Says goodbye with a close frame; the inner connection ends once it is sent.
    /// </summary>
    public override void StopReceiving() {
      Send(Close, new byte[] { 0x03, 0xE8 }, 0, 2); // 1000: normal closure
      _connection.StopReceiving();
    }

    void Send(int opcode, byte[] data, int offset, int count) {
      var frame = MakeFrame(opcode, data, offset, count, _mask);
      lock (_mutex) {
        if (_closeSent) {
          return;
        }
        _closeSent = opcode == Close;
        if (_open) {
          _connection.SendData(frame, 0, frame.Length);
        } else {
          _pending.WriteBytes(frame);
        }
      }
    }

    /// <summary>
    /// [FIN|opcode][mask bit|length: 7 bits, or 126 + 16 bits, or 127 + 64 bits, big-endian]
    /// [4-byte mask key][payload, each byte XORed with the key byte at its index mod 4].
    /// </summary>
    static byte[] MakeFrame(int opcode, byte[] data, int offset, int count, bool mask) {
      int pos = count < 126 ? 2 : count <= 0xFFFF ? 4 : 10;
      int head = pos + (mask ? 4 : 0);
      var frame = new byte[head + count];
      frame[0] = (byte)(0x80 | opcode);
      frame[1] = (byte)(count < 126 ? count : count <= 0xFFFF ? 126 : 127);
      for (int i = 2; i < pos; ++i) {
        frame[i] = (byte)((long)count >> (8 * (pos - 1 - i)));
      }
      Buffer.BlockCopy(data, offset, frame, head, count);
      if (mask) {
        frame[1] |= 0x80;
        RandomNumberGenerator.Fill(new Span<byte>(frame, pos, 4));
        for (int i = 0; i < count; ++i) {
          frame[head + i] ^= frame[pos + (i & 3)];
        }
      }
      return frame;
    }

    void Received(ByteReader reader) {
      if (!_open && !_refused && !ReadAnswer(reader)) {
        return;
      }
      bool payload = false;
      while (!_refused && ReadFrame(reader, ref payload)) {
      }
      reader.Consume();
      if (payload) {
        ProcessData();
      }
    }

    /// <summary>
    /// Waits for the whole HTTP answer; anything but 101 with the Sec-WebSocket-Accept that
    /// belongs to our key ends the connection.
    /// </summary>
    bool ReadAnswer(ByteReader reader) {
      var text = Encoding.ASCII.GetString(reader.Data, reader.Position, reader.Left);
      int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
      if (end < 0) {
        return false;
      }
      reader.Skip(end + 4);
      var lines = text.Substring(0, end).Split("\r\n");
      string accept = null;
      foreach (var line in lines) {
        int colon = line.IndexOf(':');
        if (colon > 0 && line.Substring(0, colon).Trim().Equals("Sec-WebSocket-Accept", StringComparison.OrdinalIgnoreCase)) {
          accept = line.Substring(colon + 1).Trim();
        }
      }
      var expected = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(_key + AcceptGuid)));
      var status = lines[0].Split(' ');
      if (status.Length < 2 || status[1] != "101" || accept != expected) {
        _log.Warn("Handshake refused: {0}", lines[0]);
        _refused = true;
        _connection.StopReceiving();
        return false;
      }
      lock (_mutex) {
        _open = true;
        if (_pending.Position != 0) {
          _connection.SendData(_pending.Data, 0, _pending.Position);
          _pending.Reset();
        }
      }
      return true;
    }

    bool ReadFrame(ByteReader reader, ref bool payload) {
      var data = reader.Data;
      int p = reader.Position, left = reader.Left;
      if (left < 2) {
        return false;
      }
      int opcode = data[p] & 0x0F;
      long len = data[p + 1] & 0x7F;
      int pos = len < 126 ? 2 : len == 126 ? 4 : 10;
      if (left < pos) {
        return false;
      }
      if (pos > 2) {
        len = 0;
        for (int i = 2; i < pos; ++i) {
          len = len << 8 | data[p + i];
        }
      }
      bool masked = (data[p + 1] & 0x80) != 0;
      int head = pos + (masked ? 4 : 0);
      if (left < head + len) {
        return false;
      }
      int start = p + head, count = (int)len;
      if (masked) {
        for (int i = 0; i < count; ++i) {
          data[start + i] ^= data[p + pos + (i & 3)];
        }
      }
      reader.Skip(head + count);
      switch (opcode) {
        case Continuation:
        case Text:
        case Binary:
          var area = PrepareReader(count);
          Buffer.BlockCopy(data, start, area.Data, area.Offset, count);
          ExtendReader(count);
          payload = true;
          break;
        case Ping:
          Send(Pong, data, start, count);
          break;
        case Close:
          Send(Close, data, start, count);
          _connection.StopReceiving();
          break;
      }
      return true;
    }
  }
}
