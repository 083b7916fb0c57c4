/*
 * Client-side hub that owns the session's services and the current player's User, builds them in a
 * fixed order, and routes server user events into them. An enter cycle starts with SendEnter. It
 * restores any city blocks cached in local storage, sends a CRC32 per block, and clears the ready
 * flag. The City event then merges the received blocks, stores them, rebuilds the User and aligns
 * server time. Entered sets ready, schedules local notifications and starts a Complete loop that
 * runs every 100 ms while ready. A disconnect during entering calls DoEnter(null), and
 * PveNotification describes a scheduled notification keyed by a PvE event.
 */
namespace BelriNex.Client.Net {
	using BelriNex.Common.Net;
	using BelriNex.Common.Net.RPC;
	using global::LocalStorage;
	using BelriNex.Model.Config;
	using BelriNex.Model.User;
	using global::Client.Net;
	using global::Common.Net;
	using global::Common.Net.RPC;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using global::Common.Nexus;
	using global::Common.Objects;
	using BelriNex.Model.Battle;
	using BelriNex.Model.Clan;
	using BelriNex.Model.ClanWar;
	using BelriNex.Model.Pve;

	class Mediator: MediatorBase, IUserEvents {
		/// <summary>
		/// Passed to the base constructor together with the root key and the message body reader.
		/// </summary>
		const int Version = 111;

		readonly ILogger _log;
		
		/// <summary>
		/// Used only in Load to read blocks restored from local storage; it is built with different
		/// flags than UserSerialization, which reads server blocks and also finishes stored reads
		/// via CompleteRead.
		/// </summary>
		internal readonly UserSerialization LoadUserSerialization;
		internal readonly UserSerialization UserSerialization;
		internal readonly ClanSerialization ClanSerialization;
		internal readonly BattleSerialization BattleSerialization;
		internal readonly ClanWarSerialization ClanWarSerialization;

		internal readonly IUser UserProxy;
		internal readonly INotificationService Notification;
		internal readonly PingService Ping;
		internal readonly ConfigService Config;
		internal readonly InfoService Info;
		internal readonly CityService City;
		internal readonly EditorService Editor;
		internal readonly ClanService Clan;
		internal readonly MailService Mail;
		internal readonly BattleService Battle;
		internal readonly ChatService Chat;
		internal readonly LeagueService League;
		internal readonly PveService Pve;
		internal readonly DebugService Debug;
		/// <summary>
		/// Holds 100 entries, fed by the logger halves of the user, chat and event tees below.
		/// </summary>
		internal readonly ICollection<string> CommandsLog;

		internal string Lang;

		/// <summary>
		/// Offset of server time over client UTC; ServerTime and both conversion methods add or
		/// subtract it.
		/// </summary>
		TimeSpan _timeDelta;
		/// <summary>
		/// True from SendEnter until Entered, DoDisconnect or Disconnected; BattleFinished uses it
		/// to decide whether to resend Enter.
		/// </summary>
		bool _entering;
		/// <summary>
		/// One byte array per UserBlock index, null where no data. It is non-null only between
		/// PrepareEnter and the end of City, and StoreCity writes nothing while it is set.
		/// </summary>
		byte[][] _loadedCity;
		/// <summary>
		/// Set only by Entered and cleared by PrepareEnter and Disconnected; it gates the Complete
		/// loop and statistic updates.
		/// </summary>
		bool _ready;
		/// <summary>
		/// Keeps Entered from starting a second Complete loop while one is still scheduled.
		/// </summary>
		bool _completeLaunched;

		internal Mediator(IClientContext context) : base(context, Version, context.RootKey, BelriNex.Model.MessageBodyReader.ReadBody) {
			_log = LogMaker.GetClassLogger(LogFactory, typeof(Mediator));
			CommandsLog = new CommandsLog(100, LogFactory);
			var io = new SerializationIo();
			LoadUserSerialization = new UserSerialization(LogFactory, io, false, false);
			UserSerialization = new UserSerialization(LogFactory, io, true, false);
			ClanSerialization = new ClanSerialization(LogFactory, io, true, false);
			BattleSerialization = new BattleSerialization(LogFactory, true);
			ClanWarSerialization = new ClanWarSerialization(LogFactory, io, true);

			// Each user call goes both to the commands log and to the session proxy.
			UserProxy = new UserTee(new UserLogger(CommandsLog), new UserProxy(Session, ObjectId.None));
			Notification = new NotificationService(LogFactory, context.CreateNotificationContext(), UserProxy);
			Ping = new PingService();
			// Services subscribe to each other in their constructors, so the order matters.
			Config = new ConfigService(this, UserProxy);
			Info = new InfoService(this);
			City = new CityService(this);
			// Outside the level editor there is none (Share.IsEditor).
			if (context.IsEditor)
				Editor = new EditorService(this, context.DataFolder);
			Clan = new ClanService(this);
			Mail = new MailService(this);
			Battle = new BattleService(this);
			Chat = new ChatService(this, new ChatTee(new ChatLogger(CommandsLog), new ChatProxy(Session, ObjectId.None)), UserProxy);
			League = new LeagueService(this);
			Pve = new PveService(this);
			Debug = new DebugService(this);
			// Until a city arrives, an empty user stands for the player, so Enter can be prepared.
			User = new User(LogFactory, UserSerialization, Config.Config, ObjectId.None);

			// Server user events pass through the logging tee and then to this class's IUserEvents
			// implementation.
			Session.ListenHandler((int) S2CCode.User, new UserEventsHandler(new UserEventsTee(new UserEventsLogger(CommandsLog), this), _log));
			Session.ListenHandler((int) S2CCode.Chat, new ChatEventsHandler(new ChatEventsTee(new ChatEventsLogger(CommandsLog), Chat), _log));
			Session.Disconnected += Disconnected;
		}

		internal IClientContext Context {
			get {return (IClientContext) base.Context;}
		}

		public User User {get; private set;}

		DateTime ServerTime {
			get { return DateTime.UtcNow + _timeDelta; }
		}

		internal event Action EnterStarted;
		internal event Action Entered;
		internal event Action<FailureReason, TimeSpan> EnterFailed;
		internal event Action BattleReleased;
		internal event Action UserUpdated;
		internal event Action<Payment, int> Payment;
		internal event Action<uint> PurchaseProcessed;
		internal event Action LeagueChanged;
		internal event Action<DateTime> Shutdown;
		internal event Action<IList<KeyValuePair<DateTime, string>>> News;

		internal bool Ready {
			get { return _ready; }
		}

		/// <summary>
		/// With a delta of +5 s, a server time of 12:00:05 maps to client 12:00:00;
		/// ClientToServerTime is the inverse.
		/// </summary>
		public DateTime ServerToClientTime(DateTime time) {
			return time - _timeDelta;
		}

		public DateTime ClientToServerTime(DateTime time) {
			return time + _timeDelta;
		}

		public override void Muted(DateTime muteEnd) {
			User.Chat.MuteEnd = muteEnd;
		}

		/// <summary>
		/// Any list not matched below is logged as an error and yields null, so callers must handle
		/// null.
		/// </summary>
		internal Messages Messages(MessageList list) {
			switch (list) {
				case MessageList.Attack:
					return Mail.Attacks;
				case MessageList.Defence:
					return Mail.Defences;
				case MessageList.Mail:
					return Mail.Generic;
				case MessageList.Chat:
					return Chat.Messages;
				case MessageList.ClanChat:
					return Clan.Chat;
			}
			_log.Error("Unknown message list requested: {0}", list);
			return null;
		}

		internal void SetTimeDelta(TimeSpan value) {
			_timeDelta = value;
		}

		protected override void DoDisconnect() {
			_entering = false;
			base.DoDisconnect();
		}

		/// <summary>
		/// EnterStarted fires before _entering is set. Info.Load runs before the services fill the
		/// enter data, and the send time is stamped last, just before sending.
		/// </summary>
		internal void SendEnter() {
			_log.Info("SendEnter()");
			if (EnterStarted != null) EnterStarted();
			_entering = true;

			var data = new EnterData {
				Lang = Lang,
				Platform = Context.Platform,
			};
			Info.Load();
			Config.PrepareEnter(ref data);
			City.PrepareEnter(ref data);
			PrepareEnter(ref data);
			Clan.PrepareEnter(ref data);
			Mail.PrepareEnter(ref data);
			Battle.PrepareEnter(ref data);
			data.Time = DateTime.UtcNow;
			UserProxy.Enter(data);
		}

		/// <summary>
		/// Appends each modified block of the current User to the stored block list, keyed by block
		/// id, and does nothing while an enter is loading the city.
		/// </summary>
		internal void StoreCity() {
			if (_loadedCity == null) {
				foreach (var pair in User.Modified) {
					StorageUtils.ListAdd(Storage, (int) UserList.UserBlocks, pair.Key, pair.Value);
				}
			}
		}

		internal void UserUpdatedByEditor() {
			OnUserUpdated();
		}
		
		/// <summary>
		/// Only when the config is loaded and a stored city loads does this replace User and send a
		/// hash per block, with 0 for empty blocks. Otherwise it sends null hashes. Clearing _ready
		/// stops the Complete loop on its next tick.
		/// </summary>
		void PrepareEnter(ref EnterData data) {
			_ready = false;
			User user = Config.Loaded ? Load(Config.Config) : null;
			if (user != null) {
				User = user;
				data.CityHash = new uint[EnumUtils.MapSize<UserBlock>()];
				foreach (UserBlock b in EnumUtils.Values<UserBlock>()) {
					data.CityHash[(int) b] = _loadedCity[(int) b] == null ? 0 : Hashing.Crc32(_loadedCity[(int) b]);
				}
			}
			else {
				data.CityHash = null;
			}
		}

		/// <summary>
		/// Returns null when storage has no block list or reading throws; the exception is only
		/// logged as a warning. Stored items whose id is outside the block range are ignored.
		/// </summary>
		User Load(Config config) {
			try {
				_loadedCity = new byte[EnumUtils.MapSize<UserBlock>()][];
				var userBlocks = Storage.ListLoad((int) UserList.UserBlocks);
				var reader = new ByteReader();
				if (userBlocks != null) {
					User result = null;
					foreach (ListItem item in userBlocks) {
						if (result == null) result = new User(LogFactory, LoadUserSerialization, config, Auth.User);
						if (item.Id >= 0 && item.Id < _loadedCity.Length) _loadedCity[item.Id] = item.Data;
					}
					foreach (UserBlock b in EnumUtils.Values<UserBlock>()) {
						if (_loadedCity[(int) b] != null) {
							reader.Rebind(_loadedCity[(int) b]);
							LoadUserSerialization.ReadBlock(result, (int) b, reader);
						}
					}
					UserSerialization.CompleteRead(result);
					return result;
				}
				return null;
			}
			catch (Exception e) {
				_log.Warn(e, "Failed to load stored city: ");
				return null;
			}
		}

		#region User events
		void IUserEvents.ConfigItem(ConfigItemId id, ByteView dataSource) {
			Config.ConfigItem(id, dataSource);
		}

		/// <summary>
		/// Example of the clock offset: a delta of 10 s and 400 ms elapsed since start gives 10 s −
		/// 200 ms = 9.8 s. Half the round trip is treated as transit time.
		/// </summary>
		void IUserEvents.City(DateTime start, TimeSpan delta, int seed, bool debug, ByteView view) {
			_log.Info("City({0}, {1})", start, delta);
			Debug.Active = debug;
			DateTime now = start + delta;
			TimeSpan ping = DateTime.UtcNow - start;
			TimeSpan timeDelta = delta - TimeSpan.FromTicks(ping.Ticks / 2);
			SetTimeDelta(timeDelta);

			using (var reader = view.Reader()) {
				// An empty payload keeps the current User, whether stored or empty, and only the
				// reseed and completion below apply.
				if (reader.Left > 0) {
					if (_loadedCity == null) _loadedCity = new byte[EnumUtils.MapSize<UserBlock>()][];

					var user = new User(LogFactory, UserSerialization, Config.Config, Auth.User);
					// Each block is a byte type, an int32 size and that many bytes. Each one is
					// stored and overrides the cached copy, and blocks the server did not send
					// keep their stored data.
					while (reader.Left > 0) {
						byte type = reader.ReadUInt8();
						_log.Debug("city block updated: {0}", type);
						int size = reader.ReadInt32();
						Storage.ListAdd((int) UserList.UserBlocks, type, reader.Data, reader.Position, size);
						_loadedCity[type] = reader.MakeData(0, size);
						reader.Skip(size);
					}

					ByteReader r = new ByteReader();
					foreach (UserBlock ub in EnumUtils.Values<UserBlock>()) {
						UserSerialization.ReadBlock(user, (int) ub, r.Rebind(_loadedCity[(int) ub]));
					}
					UserSerialization.CompleteRead(user);
					User = user;
				}
			}

			// Reseeding and completing at the server's "now" must happen before _loadedCity is
			// cleared and listeners are told.
			User.City.Obstacles.Reseed(seed);
			User.ResetNow(now);
			User.Complete(now);
			_loadedCity = null;

			OnUserUpdated();
		}

		void IUserEvents.News(IList<KeyValuePair<DateTime, string>> items) {
			if (News != null) News(items);
		}

		/// <summary>
		/// Points clan chat auto-read at the user's id and refreshes clan info only when the user
		/// has a valid clan.
		/// </summary>
		void OnUserUpdated() {
			_log.Debug("OnUserUpdated()");
			Clan.Chat.AutoReadFrom = User.Id;
			if (User.Clan.Valid) {
				Info.Clan.Fetch(User.Clan);
			}
			if (UserUpdated != null) UserUpdated();
		}

		/// <summary>
		/// Reschedules itself every 100 ms while ready. An exception is logged without stopping the
		/// loop. When not ready it clears _completeLaunched and ends, so the next Entered can
		/// restart it.
		/// </summary>
		void Complete() {
			try {
				if (_ready) {
					User.Complete(ServerTime);
				} else {
					_completeLaunched = false;
					return;
				}
			}
			catch (Exception e) {
				_log.Error("Complete failed: {0}", e);
			}

			Enqueue(Complete, TimeSpan.FromMilliseconds(100));
		}
		
		void IUserEvents.Entered() {
			_ready = true;
			_entering = false;
			if (Entered != null) Entered();
			DateTime serverTime = ServerTime;
			// A shield ending within five minutes is not worth a notification, so any earlier one
			// is cancelled.
			if (User.Shield > serverTime + TimeSpan.FromMinutes(5)) {
				Notification.Schedule(new SimpleNotification(NotificationType.Shield, User.Shield));
			} else {
				Notification.Cancel(new SimpleNotification(NotificationType.Shield, User.Shield));
			}
			Notification.Schedule(new SimpleNotification(NotificationType.Obstacle, serverTime + TimeSpan.FromHours(48)));
			Notification.Schedule(new SimpleNotification(NotificationType.ComeBack1, serverTime + TimeSpan.FromHours(72)));
			Notification.Schedule(new SimpleNotification(NotificationType.ComeBack2, serverTime + TimeSpan.FromHours(96)));

			// Rounds the days since ZeroTime, plus one, up to a multiple of 14. Example: 20.5 days
			// elapsed gives 21, rounded up to 28. Exactly 14 days elapsed gives 15 and so 28, so a
			// boundary at the current day rolls to the next season.
			int days = ((int) (serverTime - BelriNex.Model.League.ZeroTime + TimeSpan.FromDays(1)).TotalDays + 14 - 1) / 14 * 14;
			DateTime seasonEnd = BelriNex.Model.League.ZeroTime + TimeSpan.FromDays(days);
			Notification.Schedule(new SimpleNotification(NotificationType.NewSeason, seasonEnd));

			if (!_completeLaunched) {
				_completeLaunched = true;
				Complete();
			}
		}

		void IUserEvents.EnterFailed(FailureReason reason, TimeSpan passed) {
			_log.Info("EnterFailed({0}, {1})", reason, passed);
			if (EnterFailed != null) EnterFailed(reason, passed);
		}

		/// <summary>
		/// While entering, Enter is resent instead of applying the rating, and the old league is
		/// set to the new one so LeagueChanged does not fire.
		/// </summary>
		void IUserEvents.BattleFinished(int league, int leagueIndex, int rating) {
			_log.Info("BattleFinished({0}, {1}, {2}), entering = {3}", league, leagueIndex, rating, _entering);
			var oldLeague = _entering ? league : User.League;
			if (_entering) {
				SendEnter();
			} else {
				User.ChangeRatingClient(rating, league, leagueIndex);
			}

			if (BattleReleased != null) BattleReleased();
			if (oldLeague != league && LeagueChanged != null) LeagueChanged();
		}

		/// <summary>
		/// A payment for a good missing from the shop config is logged and dropped without being
		/// added. Otherwise the index from Payments.Add goes to listeners, and clan gifts are sent
		/// if requested.
		/// </summary>
		void IUserEvents.Payment(Model.User.Payment payment, bool clanGifts) {
			_log.Info("Payment({0})", payment);
			RealGood? good;
			var config = Config.Config;
			good = config.Shop.FindGood(payment.ItemId);
			if (!good.HasValue) {
				_log.Error("Payment with unknown good: {0}", payment);
				return;
			}

			int num = User.Payments.Add(payment);
			if (Payment != null) Payment(payment, num);
			if (clanGifts) {
				Clan.SendGifts();
			}
		}

		void IUserEvents.OldConfigs(IList<KeyValuePair<ConfigItemId, byte[]>> items) {
			Config.OldConfigs(items);
		}

		void IUserEvents.Achieved(AchievementId achievementId, int level) {
			User.Achievements.SetLevel(achievementId, level);
		}

		void IUserEvents.AchievementUpdated(AchievementId achievement, long value) {
			User.Achievements.Set(achievement, value);
			// Donation progress is also mirrored into the Donated statistic.
			if (achievement == AchievementId.Donate) User.Statistics[StatisticId.Donated] = value;
		}

		void IUserEvents.StatisticsChanged(StatisticId statistic, long value) {
			// Statistic changes that arrive before Entered are ignored.
			if (_ready) User.Statistics[statistic] = value;
		}

		void IUserEvents.ClanWarAttacksChanged(int attacks, DateTime warEnd) {
			User.SetClanWarAttack(attacks, warEnd);
		}

		void IUserEvents.Shutdown(DateTime shutdown) {
			_log.Info("Shutdown({0})", shutdown);
			if (Shutdown != null) Shutdown(shutdown);
		}

		void IUserEvents.PurchaseProcessed(uint crc) {
			if (PurchaseProcessed != null) PurchaseProcessed(crc);
		}

		void IUserEvents.ClanWarReward(ClanWarReward reward) {
			User.City.Resources.SetClanWarReward(reward);
		}

		#endregion

		public override IInfoService InfoService {
			get { return Info; }
		}
		public override IUserBase UserBaseProxy {
			get { return UserProxy; }
		}

		/// <summary>
		/// A disconnect while entering calls DoEnter(null) before the flag is cleared.
		/// </summary>
		void Disconnected() {
			_ready = false;
			if (_entering) {
				DoEnter(null);
			}
			_entering = false;
		}
	}

	/// <summary>
	/// Type is the constant 8 and Id is the event value, so each PvE event yields its own
	/// notification.
	/// </summary>
	public struct PveNotification : INotification {
		DateTime _time;
		public PveNotification(PvePlayEvent evt, DateTime time) : this() {
			Event = evt;
			Time = time;
		}

		public int Type {
			get { return 8; }
		}
		public int Id {
			get { return (int) Event; }
		}
		public DateTime Time {
			get { return _time; }
			private set { _time = value; }
		}
		public PvePlayEvent Event;

		public override string ToString() {
			return string.Format("{{Event: {0}, Time: {1}}}", Event, Time);
		}
	}
}
