using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;

namespace Client.Net
{
	/// <summary>
	/// The client's connection to the server. Whole frames are cut from the receive buffer on the
	/// socket thread and handled on the context's queue: until Active every frame goes to the
	/// inactive listeners, then by code to a packet listener or a command handler. A call goes out
	/// as a frame of its kind holding the object id and the call's bytes.
	/// </summary>
	public class Session : IVoidInvoker
	{
		public event Action Disconnected;

		private readonly ILogger _log;
		private readonly IClientContextBase _context;
		private readonly IReplyWaiter _waiter;
		private readonly ByteWriter _writer = new ByteWriter(256, 65536);
		private readonly Dictionary<int, Action<ByteReader>> _packetListeners = new Dictionary<int, Action<ByteReader>>();
		private readonly Dictionary<int, ICommandHandler> _handlers = new Dictionary<int, ICommandHandler>();
		private Action<ByteReader> _inactiveListeners;
		private IConnection _connection;

		public Session(LogMaker.Factory logFactory, IClientContextBase context, IBugReporter bugReporter)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof(Session));
			_context = context;
			_waiter = new ClientWaiter(bugReporter);
		}

		public bool Active { get; set; }

		public bool IsConnected { get { return _connection != null; } }

		public string EndPoint { get; private set; }

		public void ListenPacket(int code, Action<ByteReader> listener)
		{
			_packetListeners[code] = listener;
		}

		public void ListenHandler(int code, ICommandHandler handler)
		{
			_handlers[code] = handler;
		}

		public void ListenInactivePacket(Action<ByteReader> listener)
		{
			_inactiveListeners += listener;
		}

		/// <summary>
		/// Drops the current connection without raising Disconnected and connects anew.
		/// </summary>
		public void Connect(string destination)
		{
			Drop();
			_context.Connect(destination, Connected);
		}

		public void Disconnect()
		{
			if (Drop())
				OnDisconnected();
		}

		public void SendPacket(PacketId id, ByteWriter writer)
		{
			var connection = _connection;
			if (connection == null)
			{
				_log.Warn("SendPacket({0}) without connection", id);
				return;
			}
			connection.SendPacket(id, writer, PacketFlags.Default);
		}

		/// <summary>
		/// data is usually the thread's writer, so it is copied into the session's own packet
		/// writer before sending.
		/// </summary>
		public void Invoke(int kind, ObjectId id, IByteView data)
		{
			var connection = _connection;
			if (connection == null)
			{
				_log.Warn("Invoke({0}, {1}) without connection", kind, id);
				return;
			}
			_writer.ResetPacketWriter();
			_writer.WriteObjectId(id);
			_writer.WriteBytes(data.Data, data.Offset, data.Count);
			connection.SendPacket(kind, _writer);
		}

		private void Connected(IConnection connection, string host, byte[] packet)
		{
			if (connection == null)
			{
				_log.Warn("Connect failed");
				OnDisconnected();
				return;
			}
			_log.Info("Connected to {0}", host);
			_connection = connection;
			EndPoint = host;
			connection.Data += reader => Received(connection, reader);
			connection.Closed += () => _context.Enqueue(() => Closed(connection));
			Process(connection, packet);
		}

		private void Received(IConnection connection, ByteReader reader)
		{
			List<byte[]> frames = null;
			byte[] frame;
			while ((frame = PacketProcessor.Parse(reader)) != null)
			{
				if (frames == null)
					frames = new List<byte[]>();
				frames.Add(frame);
			}
			reader.Consume();
			if (frames != null)
				_context.Enqueue(() => frames.ForEach(f => Process(connection, f)));
		}

		private void Process(IConnection connection, byte[] frame)
		{
			if (connection != _connection)
				return;
			var reader = new ByteReader(frame);
			var len = reader.Read7BitEncodedInt();
			int code = reader.ReadUInt8();
			reader.Rebind(frame, reader.Position, len);
			try
			{
				Dispatch(code, reader);
			}
			catch (Exception e)
			{
				_log.Error("Packet {0} failed: {1}", code, e);
			}
		}

		private void Dispatch(int code, ByteReader reader)
		{
			if (!Active)
			{
				if (_inactiveListeners != null)
					_inactiveListeners(reader);
				return;
			}
			Action<ByteReader> listener;
			ICommandHandler handler;
			if (_packetListeners.TryGetValue(code, out listener))
				listener(reader);
			else if (_handlers.TryGetValue(code, out handler))
				handler.ObjectCommand(_waiter, reader);
			else
				_log.Warn("Unhandled packet {0}", code);
		}

		private void Closed(IConnection connection)
		{
			if (connection != _connection)
				return;
			_connection = null;
			OnDisconnected();
		}

		private bool Drop()
		{
			var connection = _connection;
			if (connection == null)
				return false;
			_connection = null;
			connection.ResetHandlers();
			connection.StopReceiving();
			return true;
		}

		private void OnDisconnected()
		{
			_log.Info("Disconnected");
			if (Disconnected != null)
				Disconnected();
		}
	}
}
