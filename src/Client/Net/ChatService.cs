/*
 * Keeps the client's chat state for one room. Outgoing messages, complaints and mutes are
 * forwarded to the chat and user interfaces, and server callbacks arrive through IChatEvents.
 * Incoming messages go into a Messages store, the length limit arrives through Options, and
 * complaint replies are matched to callbacks by command number. Ignored users are kept locally in
 * a sorted list.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using Model.Messages;

namespace Client.Net
{
	public class ChatService : IChatEvents
	{
		public event Action<ObjectId, DateTime, ObjectId> Muted;
		public event Action Options;
		public event Action<ObjectId> IgnoreUser;

		private readonly ILogger _log;
		private readonly MediatorBase _mediator;
		private readonly List<ObjectId> _ignored = new List<ObjectId>();
		private readonly IChat _chat;
		private readonly IUserBase _user;
		/// <summary>
		/// Complaint pre-increments this value, so the first complaint uses 2.
		/// </summary>
		private int _lastCommand = 1;
		private readonly Dictionary<int, Action<ComplaintReply>> _complaintRequests = new Dictionary<int, Action<ComplaintReply>>();
		public readonly Messages Messages;

		public ChatService(MediatorBase mediator, IChat chat, IUserBase user)
		{
			_log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(ChatService));
			_mediator = mediator;
			Messages = mediator.CreateMessages(0);
			_chat = chat;
			_user = user;
			// With -1 every message, even an empty one, is rejected until Options supplies the
			// real limit.
			MaxMessageLen = -1;
		}

		public int Room { get; private set; }
		public int Subroom { get; private set; }

		public void Enter(int room, int subroom)
		{
			_log.Info("Enter({0}, {1})", room, subroom);
			Room = room;
			Subroom = subroom;
			_user.EnterChat(room, subroom);
		}
		
		public int MaxMessageLen { get; private set; }

		public void Message(string message)
		{
			if (message.Length > MaxMessageLen)
			{
				_log.Error("Too long message: {0}, allowed: {1}", message.Length, MaxMessageLen);
				return;
			}

			_chat.Message(message);
		}

		public void Complaint(ObjectId id, Action<ComplaintReply> callback)
		{
			// With a null callback the complaint is still sent, but nothing is stored to match the
			// reply, so the reply is dropped.
			var command = ++_lastCommand;
			if (callback != null)
				_complaintRequests.Add(command, callback);
			_user.SendComplaint(command, id);
		}

		public void Mute(ObjectId victim, DateTime expires)
		{
			_user.Mute(victim, expires);
		}

		void IChatEvents.Options(int maxMessageLen)
		{
			MaxMessageLen = maxMessageLen;
			if (Options != null)
				Options();
		}

		void IChatEvents.Message(StoredMessage message)
		{
			Messages.Add(message, false, true);
		}

		void IChatEvents.Messages(IEnumerable<StoredMessage> messages)
		{
			foreach (var message in messages)
				Messages.Add(message, false, true);
		}

		void IChatEvents.Muted(ObjectId victim, DateTime muteEnd, ObjectId actor)
		{
			// When the current user is the one muted, the mediator is told before any Muted
			// listeners.
			if (victim == _mediator.Auth.User)
				_mediator.Muted(muteEnd);
			if (Muted != null)
				Muted(victim, muteEnd, actor);
		}

		void IChatEvents.ComplaintReply(int command, ComplaintReply reply)
		{
			Action<ComplaintReply> action;
			if (_complaintRequests.TryGetValue(command, out action))
			{
				// Removing the entry before invoking it means each callback runs at most once.
				_complaintRequests.Remove(command);
				action(reply);
			}
		}

		public void Ignore(ObjectId id)
		{
			// The list stays sorted so BinarySearch works. A negative result is the complement of
			// the insertion point, and an id already present is neither added again nor reported.
			var ind = _ignored.BinarySearch(id);
			if (ind < 0)
			{
				_ignored.Insert(~ind, id);
				if (IgnoreUser != null)
					IgnoreUser(id);
			}
		}

		public bool Ignored(ObjectId id)
		{
			return _ignored.BinarySearch(id) >= 0;
		}
	}
}
