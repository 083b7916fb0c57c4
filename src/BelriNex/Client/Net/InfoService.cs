/*
 * Keeps client-side caches of clan, user and battle-summary info records, and turns server profile
 * and clan-search replies into callbacks for whoever asked. Requests go out through `_informer`,
 * and server informer packets come back into the explicit `IInformerEvents` methods below. Profile
 * callbacks wait in `_profileWaiters` under their kind-plus-id key. Search callbacks wait in
 * `_findWaiters` under a serial number. `Notify` and `FindResult` remove a waiter before calling
 * it. Each registered cache's `Updated` is re-raised as this service's `Updated`, with the kind
 * added. `Load` drops every pending waiter and reloads every cache.
 */
using System;
using System.Collections.Generic;
using Client.Net;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using Model.Types;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Client.Net
{
	public class InfoService : BaseService, IInfoService, IInformerEvents, IInformerEventsBase
	{
#region Construction
		internal InfoService(Mediator mediator)
			:base(mediator)
		{
			_log = LogMaker.GetClassLogger(LogFactory, typeof(InfoService));
			// Every outgoing informer request from this service goes through this one object,
			// which pairs a commands-log logger with a proxy on the session.
			_informer = new InformerTee(new InformerLogger(CommandsLog), new InformerProxy(Session, ObjectId.None));
			// `Register` puts each cache into `_caches` at its kind index. Only Clan, User and
			// Battle get a cache here, so the other slots stay null.
			Clan = Register(new KindCache<ClanInfo>(LogFactory, _informer, (int)ObjectKind.Clan, r => InfoIo.ReadClanInfo(r)));
			User = Register(new KindCache<UserInfo>(LogFactory, _informer, (int)ObjectKind.User, r => InfoIo.ReadUserInfo(r)));
			Battle = Register(new KindCache<BattleSummaryEx>(LogFactory, _informer, (int)ObjectKind.Battle, r => BattleSummaryIo.ReadBattleSummaryEx(r)));
			// Informer packets from the server are decoded by this handler and delivered to the
			// `IInformerEvents` methods of this instance.
			Session.ListenHandler((int)S2CCode.Informer, new InformerEventsHandler(new InformerEventsTee(new InformerEventsLogger(CommandsLog), this), _log));
		}
#endregion

#region Properties

		public IKindCache this[ObjectKind kind]
		{
			// Gives null for any kind that has no registered cache, and callers here do not check
			// for it.
			get { return _caches[(int)kind]; }
		}
#endregion

#region Events
		public event Action<FullObjectId, IObjectInfo> Updated;
#endregion

#region Interface
		public void RequestUserProfile(ObjectId id, Action<User> callback)
		{
			RequestProfile(ObjectKindUtils.User(id), obj => callback((User)obj));
		}

		public void RequestClanWarProfile(ObjectId id, Action<ClanWar> callback)
		{
			if (!id.Valid)
			{
				// An invalid id falls back to the current clan war's id.
				id = Mediator.Clan.War.Id;
			}
			RequestProfile(ObjectKindUtils.ClanWar(id), obj => callback((ClanWar)obj));
		}

		public void RequestClanProfile(ObjectId id, Action<Clan> callback)
		{
			if (!id.Valid)
			{
				// An invalid id falls back to the user's own clan.
				id = Mediator.User.Clan;
			}
			RequestProfile(ObjectKindUtils.Clan(id), obj => callback((Clan)obj));
		}

		public void RequestBattleProfile(ObjectId id, Action<Battle> callback)
		{
			RequestProfile(ObjectKindUtils.Battle(id), obj => callback((Battle)obj));
		}

		public void RecommendedClans(bool global, bool leaderMustBeActive, Action<IEnumerable<ClanInfo>> callback)
		{
			var findSerial = RegisterFindWaiter(callback);
			// A global search sends country 0 instead of the user's country. The rating and chat
			// room are always taken from the current user.
			_informer.RecommendedClans(findSerial, global ? 0 : Mediator.User.Country, Mediator.User.Rating, Chat.Room,
				leaderMustBeActive);
		}

		public void FindClans(string query, bool? war, Action<IEnumerable<ClanInfo>> callback)
		{
			var findSerial = RegisterFindWaiter(callback);
			// The query is lower-cased and split on spaces, with empty pieces dropped. For
			// example, "Red  Wolves" is sent as ["red", "wolves"].
			var words = query.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			_informer.FindClans(findSerial, words, war);
		}

		public void RequestProfile(FullObjectId id, Action<IObject> callback)
		{
			// The indexer overwrites any earlier waiter for the same id, so only the latest
			// callback for that object will fire.
			_profileWaiters[id] = callback;
			_informer.Profile(id.Kind, id.Id);
		}

		public bool Has(FullObjectId id, bool fetch)
		{
			return this[(ObjectKind)id.Kind].Has(id.Id, fetch);
		}

		public bool Missing(FullObjectId id)
		{
			return this[(ObjectKind)id.Kind].Missing(id.Id);
		}

		public FullObjectId MakeUser(ObjectId id)
		{
			return ObjectKindUtils.User(id);
		}
#endregion

#region Implementation

		internal 
		void CustomUserInfo(ObjectId id, Func<UserInfo> factory)
		{
			User.CustomInfo(id, factory);
		}

		internal void Load()
		{
			// Replies to requests made before `Load` will find no waiter and be ignored.
			// `_findSerial` is not reset, so new serials keep counting up.
			_profileWaiters.Clear();
			_findWaiters = null;
			foreach (var kind in _caches)
			{
				var cache = kind;
				if (cache != null)
				{
					cache.Load();
				}
			}
		}

		void IInformerEventsBase.Info(int kind, ObjectId id, byte[] data)
		{
			// The kind is used directly as an array index, and a kind with no cache is logged and
			// dropped.
			var cache = _caches[kind];
			if (cache != null)
			{
				cache.Upsert(id, data);
			}
			else
			{
				_log.Error("Unexpected info received: {0}", kind);
			}
		}

		void IInformerEvents.UserProfile(ObjectId id, ByteView data, ClanInfo clanInfo)
		{
			// A user profile can carry the user's clan record, and it is cached only when valid.
			if (clanInfo.Valid())
			{
				Clan.Upsert(clanInfo);
			}
			var user = new User(LogFactory, UserSerialization, Config.Config, id);
			using (var reader = ThisThread.Reader(data))
			{
				BlockSerializationUtils.ReadAll(UserSerialization, user, reader);
			}
			// The user's summary is refreshed in the User cache before the profile waiter sees the
			// full object. Clan, battle and clan-war profiles update no cache.
			User.Upsert(user.CreateInfo());
			Notify(ObjectKind.User, id, user);
		}

		void IInformerEvents.ClanProfile(ObjectId id, ByteView data)
		{
			var clan = new Clan(ClanSerialization);
			using (var reader = ThisThread.Reader(data))
			{
				BlockSerializationUtils.ReadAll(ClanSerialization, clan, reader);
			}
			Notify(ObjectKind.Clan, id, clan);
		}

		void IInformerEvents.BattleData(ObjectId id, ByteView data)
		{
			var battle = new Battle(id, BattleSerialization, Config.Config, LogFactory, BattleMode.Replay);
			using (var reader = ThisThread.Reader(data))
			{
				BlockSerializationUtils.ReadAll(BattleSerialization, battle, reader);
			}
			Notify(ObjectKind.Battle, id, battle);
		}

		void IInformerEvents.ClanWarData(ObjectId id, ByteView data)
		{
			var clanWar = new ClanWar(LogFactory, id, ClanWarSerialization);
			using (var reader = ThisThread.Reader(data))
			{
				BlockSerializationUtils.ReadAll(ClanWarSerialization, clanWar, reader);
			}
			Notify(ObjectKind.ClanWar, id, clanWar);
		}

		void IInformerEvents.FindResult(int serial, IEnumerable<ClanInfo> clans)
		{
			Action<IEnumerable<ClanInfo>> callback;
			// A null map (after `Load`) or an unknown serial means nobody is waiting. The entry is
			// removed before the callback runs, so each search answers at most once.
			if (_findWaiters != null && _findWaiters.TryGetValue(serial, out callback))
			{
				_findWaiters.Remove(serial);
				callback(clans);
			}
		}

		void Notify(ObjectKind kind, ObjectId id, IObject obj)
		{
			var fullId = new FullObjectId((int)kind, id);
			Action<IObject> callback;
			if (_profileWaiters.TryGetValue(fullId, out callback))
			{
				// Removing the entry first makes the callback one-shot, even if it requests the
				// same profile again.
				_profileWaiters.Remove(fullId);
				callback(obj);
			}
		}

		KindCache<TInfo> Register<TInfo>(KindCache<TInfo> cache)
			where TInfo : IObjectInfo
		{
			_caches[cache.Kind] = cache;
			// The kind is copied into a local so the lambda reports the kind of this cache.
			var kind = cache.Kind;
			cache.Updated += (id, info) => OnUpdated(kind, id, info);
			return cache;
		}

		void OnUpdated(int kind, ObjectId id, IObjectInfo info)
		{
			if (Updated != null)
			{
				Updated(new FullObjectId(kind, id), info);
			}
		}

		int RegisterFindWaiter(Action<IEnumerable<ClanInfo>> callback)
		{
			if (_findWaiters == null)
			{
				_findWaiters = new Dictionary<int, Action<IEnumerable<ClanInfo>>>();
			}
			// Pre-increment makes the first serial 1.
			var findSerial = ++_findSerial;
			_findWaiters.Add(findSerial, callback);
			return findSerial;
		}
#endregion

#region Fields
		private readonly ILogger _log;
		public readonly KindCache<ClanInfo> Clan;
		public readonly KindCache<UserInfo> User;
		public readonly KindCache<BattleSummaryEx> Battle;
		private readonly IInformer _informer;
		/// <summary>
		/// Indexed by the integer value of `ObjectKind`.
		/// </summary>
		private readonly IKindCache[] _caches = new IKindCache[EnumUtils.MapSize<ObjectKind>()];
		private readonly Dictionary<FullObjectId, Action<IObject>> _profileWaiters = new Dictionary<FullObjectId, Action<IObject>>();
		private Dictionary<int, Action<IEnumerable<ClanInfo>>> _findWaiters;
		private int _findSerial;
#endregion
	}
}
