using System;
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;
using LocalStorage;
using Model.Messages;
using Model.Types;

namespace Client.Net
{
	/// <summary>
	/// One message list, sorted by time and kept in storage list _list. A message that arrives with
	/// notification waits until the info of its sender and of every object it mentions is known
	/// (or known to be missing), so listeners of New can show it at once. Messages with ids above
	/// the last read one count as unread, except those from AutoReadFrom.
	/// </summary>
	public class Messages : IEnumerable<Message>
	{
		public event Action<IEnumerable<Message>> New;
		public event Action<long> Changed;
		public event Action<IEnumerable<long>> Removed;
		public event Action Read;

		private readonly ILogger _log;
		private readonly IStorage _storage;
		private readonly MessageFactory _factory;
		private readonly IInfoService _info;
		private readonly int _list;
		private readonly List<Message> _messages = new List<Message>();
		private List<Message> _waiting = new List<Message>();
		private bool _listening;
		private long _lastRead;

		public Messages(LogMaker.Factory logFactory, IStorage storage, MessageFactory factory, IInfoService info, int list)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof(Messages));
			_storage = storage;
			_factory = factory;
			_info = info;
			_list = list;
			AutoReadFrom = ObjectId.None;
		}

		public ObjectId AutoReadFrom { get; set; }

		public int Count { get { return _messages.Count; } }

		public int Unread { get; private set; }

		/// <summary>
		/// Id of the newest message, 0 when there is none.
		/// </summary>
		public long LastMessage { get { return _messages.Count > 0 ? _messages[_messages.Count - 1].Id : 0; } }

		public Message this[int index]
		{
			get { return _messages[index]; }
			set
			{
				_messages[index] = value;
				if (Changed != null)
					Changed(value.Id);
			}
		}

		public int IndexOf(long id)
		{
			return _messages.FindIndex(m => m.Id == id);
		}

		public void Load()
		{
			_messages.Clear();
			_waiting.Clear();
			foreach (var item in _storage.ListLoad(_list))
			{
				try
				{
					var message = _factory.CreateMessage(item.Data);
					Ready(message);
					Insert(message, false);
				}
				catch (Exception e)
				{
					_log.Error("Bad stored message {0}: {1}", item.Id, e);
				}
			}
			CountUnread();
		}

		public void Add(StoredMessage message, bool store, bool notify)
		{
			if (store)
				Store(message);
			Take(new List<Message> { _factory.CreateMessage(message) }, notify);
		}

		/// <summary>
		/// stored holds the message as it is written to storage.
		/// </summary>
		public void Add(StoredMessage message, IByteView stored, bool notify)
		{
			_storage.ListAdd(_list, message.Id, stored.Data, stored.Offset, stored.Count);
			Take(new List<Message> { _factory.CreateMessage(message) }, notify);
		}

		/// <summary>
		/// Stores the messages and raises New once for those ready; returns the newest id.
		/// </summary>
		public long AddAll(IEnumerable<StoredMessage> messages)
		{
			var last = LastMessage;
			var batch = new List<Message>();
			foreach (var message in messages)
			{
				Store(message);
				batch.Add(_factory.CreateMessage(message));
				last = Math.Max(last, message.Id);
			}
			Take(batch, true);
			return last;
		}

		public bool Remove(long id)
		{
			_waiting.RemoveAll(m => m.Id == id);
			var index = IndexOf(id);
			if (index < 0)
				return false;
			_messages.RemoveAt(index);
			_storage.ListDelete(_list, id);
			CountUnread();
			if (Removed != null)
				Removed(new[] { id });
			return true;
		}

		public void RemoveWhere(Func<Message, bool> predicate, bool notify)
		{
			_waiting.RemoveAll(m => predicate(m));
			var removed = new List<long>();
			foreach (var message in _messages)
			{
				if (predicate(message))
					removed.Add(message.Id);
			}
			if (removed.Count == 0)
				return;
			_messages.RemoveAll(m => predicate(m));
			foreach (var id in removed)
				_storage.ListDelete(_list, id);
			CountUnread();
			if (notify && Removed != null)
				Removed(removed);
		}

		public void InitUnread(long lastRead)
		{
			_lastRead = lastRead;
			CountUnread();
		}

		/// <summary>
		/// Marks every message read; Read is raised only when the mark moved.
		/// </summary>
		public void MarkRead()
		{
			var last = LastMessage;
			if (Unread == 0 && last <= _lastRead)
				return;
			_lastRead = Math.Max(_lastRead, last);
			Unread = 0;
			if (Read != null)
				Read();
		}

		public IEnumerator<Message> GetEnumerator()
		{
			return _messages.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void Store(StoredMessage message)
		{
			var writer = ThisThread.Writer();
			writer.WriteStoredMessage(message);
			_storage.ListAdd(_list, message.Id, writer.Data, 0, writer.Position);
		}

		private void Take(List<Message> batch, bool notify)
		{
			var added = new List<Message>();
			foreach (var message in batch)
			{
				if (notify && !Ready(message))
				{
					Wait(message);
				}
				else if (Insert(message, notify))
				{
					added.Add(message);
				}
			}
			if (notify && added.Count > 0 && New != null)
				New(added);
		}

		/// <summary>
		/// Returns false when a message with the same id was replaced instead.
		/// </summary>
		private bool Insert(Message message, bool notify)
		{
			var index = IndexOf(message.Id);
			if (index >= 0)
			{
				_messages[index] = message;
				if (notify && Changed != null)
					Changed(message.Id);
				return false;
			}
			index = _messages.BinarySearch(message, MessageComparer.Instance);
			_messages.Insert(index < 0 ? ~index : index, message);
			if (IsUnread(message))
				++Unread;
			return true;
		}

		/// <summary>
		/// Asks for the info of every object the message names; true when none is outstanding.
		/// </summary>
		private bool Ready(Message message)
		{
			var ready = true;
			foreach (var id in Mentioned(message))
			{
				if (!_info.Has(id, true) && !_info.Missing(id))
					ready = false;
			}
			return ready;
		}

		private IEnumerable<FullObjectId> Mentioned(Message message)
		{
			if (message.Header.From.Valid)
				yield return _info.MakeUser(message.Header.From);
			if (message.Body != null)
			{
				foreach (var id in message.Body.MentionedObjects())
					yield return id;
			}
		}

		private void Wait(Message message)
		{
			_waiting.RemoveAll(m => m.Id == message.Id);
			_waiting.Add(message);
			if (!_listening)
			{
				_listening = true;
				_info.Updated += InfoUpdated;
			}
		}

		private void InfoUpdated(FullObjectId id, IObjectInfo info)
		{
			if (_waiting.Count == 0)
				return;
			var batch = _waiting;
			_waiting = new List<Message>();
			Take(batch, true);
		}

		private bool IsUnread(Message message)
		{
			return message.Id > _lastRead && message.Header.From != AutoReadFrom;
		}

		private void CountUnread()
		{
			Unread = 0;
			foreach (var message in _messages)
			{
				if (IsUnread(message))
					++Unread;
			}
		}
	}
}
