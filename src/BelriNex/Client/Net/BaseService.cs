/*
 * Base class for the client's network services. It keeps the Mediator and exposes the Mediator's
 * factories, serializers, sibling services, session, storage, user objects and commands log
 * through read-only properties. Each property reads the Mediator on every access, so a subclass
 * sees what the Mediator holds at that moment rather than a value captured when the service was
 * built. Services reach one another through these properties; for example, BattleService calls
 * Info and Mail.
 */
using System.Collections.Generic;
using Client.Net;
using Common.Nexus;
using LocalStorage;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.ClanWar;
using BelriNex.Model.User;

namespace BelriNex.Client.Net
{
	public class BaseService
	{
		internal readonly Mediator Mediator;

		/// <summary>
		/// Only code in the same assembly can build a service, passing in the Mediator whose
		/// members it forwards.
		/// </summary>
		internal BaseService(Mediator mediator)
		{
			this.Mediator = mediator;
		}

		internal LogMaker.Factory LogFactory { get { return Mediator.LogFactory; } }
		internal MessageFactory MessageFactory { get { return Mediator.MessageFactory; } }
		internal UserSerialization UserSerialization { get { return Mediator.UserSerialization; } }
		internal ClanSerialization ClanSerialization { get { return Mediator.ClanSerialization; } }
		internal BattleSerialization BattleSerialization { get { return Mediator.BattleSerialization; } }
		internal ClanWarSerialization ClanWarSerialization { get { return Mediator.ClanWarSerialization; } }

		internal AuthService Auth { get { return Mediator.Auth; } }
		internal ConfigService Config { get { return Mediator.Config; } }
		internal InfoService Info { get { return Mediator.Info; } }
		internal CityService City { get { return Mediator.City; } }
		internal ClanService Clan { get { return Mediator.Clan; } }
		internal MailService Mail { get { return Mediator.Mail; } }
		internal BattleService Battle { get { return Mediator.Battle; } }
		internal ChatService Chat { get { return Mediator.Chat; } }
		internal LeagueService League { get { return Mediator.League; } }

		internal INotificationService Notification { get { return Mediator.Notification; } }
		internal Session Session { get { return Mediator.Session; } }
		internal IStorage Storage { get { return Mediator.Storage; } }
		internal IUser UserProxy { get { return Mediator.UserProxy; } }
		internal User User { get { return Mediator.User; } }
		internal IClientContext Context { get { return Mediator.Context; } }

		protected ICollection<string> CommandsLog { get { return Mediator.CommandsLog; } }

		/// <summary>
		/// Lets subclasses persist the city through the Mediator without holding their own
		/// reference to storage.
		/// </summary>
		protected void StoreCity()
		{
			Mediator.StoreCity();
		}
	}
}
