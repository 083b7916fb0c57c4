/*
 * Holds the user's mail in three message lists: generic mail, attacks and defences. It keeps them
 * in step with server Mail packets, which first list removed ids and then carry new stored
 * messages. `PrepareEnter` loads all three lists and reports each message's id and hash into the
 * enter data. `Entered` seeds the unread state of each list from the user's last-read markers. A
 * list's `Read` event sends its last message back as the new marker.
 */
using System.Collections.Generic;
using Client.Net;
using Common.Nexus;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;

namespace BelriNex.Client.Net
{
	public class MailService : BaseService
	{
#region Construction
		internal MailService(Mediator mediator)
			:base(mediator)
		{
			_log = LogMaker.GetClassLogger(LogFactory, typeof(MailService));
			Generic = CreateMessages(StorageList.Mail);
			Attacks = CreateMessages(StorageList.Attacks);
			Defences = CreateMessages(StorageList.Defences);
			Mediator.Entered += Entered;
			ListenPackets();
		}
#endregion

#region Public
		public void Remove(long id)
		{
			// The mail is dropped locally first, and then the server is told to remove it.
			DoRemove(id);
			UserProxy.RemoveMail(id);
		}
#endregion

#region Implementation

		internal void PrepareEnter(ref EnterData data)
		{
			Load();
			var entries = new List<MailEntry>();
			FillEntries(entries, Generic);
			FillEntries(entries, Attacks);
			FillEntries(entries, Defences);
			data.Mail = entries.ToArray();
		}

		void FillEntries(List<MailEntry> entries, Messages messages)
		{
			foreach (var message in messages)
			{
				entries.Add(new MailEntry(message.Id, message.Hash));
			}
		}

		void Load()
		{
			Generic.Load();
			Attacks.Load();
			Defences.Load();
		}

		void HandleMail(ByteReader reader)
		{
			_log.Debug("HandleMail({0})", reader);
			// Packets that arrive before the mediator is ready are discarded whole.
			if (!Mediator.Ready)
			{
				_log.Info("Mail when not ready");
				return;
			}
			// Removed ids come first, ended by a 0. For example, the encoded values 7, 9, 0 remove
			// mails 7 and 9.
			while (true)
			{
				var removedId = reader.Read7BitEncodedLong();
				if (removedId == 0)
				{
					break;
				}
				_log.Info("Remove mail: {0}", removedId);
				DoRemove(removedId);
			}
			// Everything after the terminator is stored messages placed one after another.
			while (reader.Left > 0)
			{
				var pos = reader.Position;
				var message = StoredMessageIo.ReadStoredMessage(reader);
				_log.Debug("Add mail: {0}", message);
				// The view covers exactly this message's raw bytes, from where reading started to
				// where it stopped. It is handed over together with the parsed message.
				var view = new ByteView(reader.Data, pos, reader.Position - pos);
				if (message.Type == (int)BelriNex.Model.Messages.MessageType.MailAttack)
				{
					Attacks.Add(message, view, true);
				}
				else if (message.Type == (int)BelriNex.Model.Messages.MessageType.MailDefence)
				{
					Defences.Add(message, view, true);
				}
				else
				{
					Generic.Add(message, view, true);
				}
			}
		}

		void DoRemove(long id)
		{
			// Short-circuiting tries Generic, then Attacks, then Defences. It stops at the first
			// list that reports a removal.
			if (!Generic.Remove(id) && !Attacks.Remove(id))
			{
				Defences.Remove(id);
			}
		}

		void ListenPackets()
		{
			Session.ListenPacket((int)S2CCode.Mail, HandleMail);
		}

		Messages CreateMessages(StorageList list)
		{
			var result = Mediator.CreateMessages((int) list);
			// The handler captures its own list and collection, so each list reports only its own
			// last message.
			result.Read += () => Read(list, result);
			return result;
		}

		void Read(StorageList list, Messages messages)
		{
			Mediator.UserBaseProxy.SetLastRead((int)list, messages.LastMessage);
		}

		void Entered()
		{
			Generic.InitUnread(User.Chat.LastRead((int)StorageList.Mail));
			Attacks.InitUnread(User.Chat.LastRead((int)StorageList.Attacks));
			Defences.InitUnread(User.Chat.LastRead((int)StorageList.Defences));
		}

#endregion

#region Fields

		private readonly ILogger _log;
		public readonly Messages Generic;
		public readonly Messages Attacks;
		public readonly Messages Defences;

#endregion
	}
}
