/*
 * Exposes one client object that wraps a Mediator built from the client context and hands out its
 * services, user state and events. Every service property and event accessor forwards straight to
 * the Mediator, so subscribing here subscribes on the Mediator itself. The constructor registers a
 * bug-events handler on the session and hooks Auth.Authed. On a successful auth, Authed records
 * the time, registers a custom user info factory and asks the Mediator to send the enter request.
 * CommandsLog keeps a bounded history of timestamped strings and drops its oldest entry once full.
 */
using System;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
using BelriNex.Common.Net;
using Common.Objects;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Common.Geometry;
using BelriNex.Model.User;
using IUser = BelriNex.Common.Net.IUser;
using AuthService = Client.Net.AuthService;
using User = BelriNex.Model.User.User;
using WeaponType = BelriNex.Model.Types.WeaponType;
using System.Collections.Generic;

namespace BelriNex.Client.Net {
    public class Client : global::Client.Net.ClientBase {
        private readonly ILogger _log;

        /// <summary>
        /// Passes a new Mediator to the base class, which is what lets the private Mediator
        /// property cast base.Mediator back to this game's Mediator type.
        /// </summary>
        public Client(IClientContext context) : base(new Mediator(context)) {
            _log = LogMaker.GetClassLogger(LogFactory, typeof(Client));

            // Registers BugEventsHandler under handler id 7 on the session, sharing this client's
            // Mediator and logger.
            Session.ListenHandler(7, new BugEventsHandler(Mediator, _log));

            // Subscribed here and never removed in this class, so Authed runs for every auth
            // result the Auth service raises.
            Auth.Authed += Authed;
        }

        public global::Client.Net.AuthService Auth
        {
            get { return Mediator.Auth; }
        }

        public global::Client.Net.NotificationService Notification
        {
            // Casts the Mediator's notification object to the concrete NotificationService; a
            // different runtime type throws InvalidCastException.
            get { return (global::Client.Net.NotificationService)Mediator.Notification; }
        }

        public global::Client.Net.PingService Ping
        {
            get { return Mediator.Ping; }
        }

        public ConfigService Config
        {
            get { return Mediator.Config; }
        }

        public InfoService Info
        {
            get { return Mediator.Info; }
        }

        public CityService City
        {
            get { return Mediator.City; }
        }

        public EditorService Editor
        {
            get { return Mediator.Editor; }
        }

        public ClanService Clan
        {
            get { return Mediator.Clan; }
        }

        public MailService Mail
        {
            get { return Mediator.Mail; }
        }

        public BattleService Battle
        {
            get { return Mediator.Battle; }
        }

        public global::Client.Net.ChatService Chat
        {
            get { return Mediator.Chat; }
        }

        public LeagueService League
        {
            get { return Mediator.League; }
        }

        public PveService Pve
        {
            get { return Mediator.Pve; }
        }

        public DebugService Debug
        {
            get { return Mediator.Debug; }
        }

        public User User
        {
            get { return Mediator.User; }
        }

        /// <summary>
        /// Both conditions are needed: an active session whose Mediator is not yet ready still
        /// reads false.
        /// </summary>
        public bool SessionActiveAndReady
        {
            get { return Session.Active && Mediator.Ready; }
        }

        /// <summary>
        /// Each event accessor below forwards add and remove to the matching Mediator event, so
        /// handlers are stored and raised there, not on this object.
        /// </summary>
        public event Action Entered
        {
            add { Mediator.Entered += value; }
            remove { Mediator.Entered -= value; }
        }

        public event Action EnterStarted
        {
            add { Mediator.EnterStarted += value; }
            remove { Mediator.EnterStarted -= value; }
        }

        public event Action<string, string> BugEx
        {
            add { Mediator.BugEx += value; }
            remove { Mediator.BugEx -= value; }
        }

        public event Action<string> Bug
        {
            add { Mediator.Bug += value; }
            remove { Mediator.Bug -= value; }
        }

        public event Action<DateTime> Shutdown
        {
            add { Mediator.Shutdown += value; }
            remove { Mediator.Shutdown -= value; }
        }

        public event Action<FailureReason, TimeSpan> EnterFailed
        {
            add { Mediator.EnterFailed += value; }
            remove { Mediator.EnterFailed -= value; }
        }

        public event Action BattleReleased
        {
            add { Mediator.BattleReleased += value; }
            remove { Mediator.BattleReleased -= value; }
        }

        public event Action UserUpdated
        {
            add { Mediator.UserUpdated += value; }
            remove { Mediator.UserUpdated -= value; }
        }

        public event Action<Payment, int> Payment
        {
            add { Mediator.Payment += value; }
            remove { Mediator.Payment -= value; }
        }

        public event Action<uint> PurchaseProcessed
        {
            add { Mediator.PurchaseProcessed += value; }
            remove { Mediator.PurchaseProcessed -= value; }
        }

        public event Action LeagueChanged
        {
            add { Mediator.LeagueChanged += value; }
            remove { Mediator.LeagueChanged -= value; }
        }

        public event Action<IList<KeyValuePair<DateTime, string>>> News
        {
            add { Mediator.News += value; }
            remove { Mediator.News -= value; }
        }

        /// <summary>
        /// The value comes back untyped, so callers must cast it to the type they expect for that
        /// key.
        /// </summary>
        public object ClientSettings(string key)
        {
            return Mediator.ClientSettings(key);
        }

        /// <summary>
        /// Every service property, event and helper in this class goes through this cast of
        /// base.Mediator.
        /// </summary>
        Mediator Mediator
        {
            get { return (Mediator) base.Mediator; }
        }

        public ILogger Log
        {
            get
            {
                return _log;
            }
        }

        public IEnumerable<string> CommandsLog
        {
            get { return Mediator.CommandsLog; }
        }

        /// <summary>
        /// Goes through the collection's own Add, so the entry gets its timestamp prefix and size
        /// limit rather than being stored as given.
        /// </summary>
        public void Add2CommandsLog(string s)
        {
            Mediator.CommandsLog.Add(s);
        }

        /// <summary>
        /// Set only in Authed after a successful auth, in UTC; it keeps default(DateTime) until the
        /// first success.
        /// </summary>
        public DateTime AuthedTime { get; private set; }

        public string Lang
        {
            get { return Mediator.Lang; }
            set { Mediator.Lang = value; }
        }

        public global::Client.Net.Messages Messages(MessageList list)
        {
            return Mediator.Messages(list);
        }

        public void SeenLeagueChange(int league, int leagueIndex)
        {
            // The local User is updated first, and the server is informed only when that local
            // call returns true; a false result sends nothing.
            if (User.SeenLeagueChange(league, leagueIndex))
            {
                Mediator.UserProxy.SeenLeagueChange(league, leagueIndex);
            }
        }

        public void UpdateAchievement(AchievementId achievement, long value)
        {
            Mediator.UserProxy.UpdateAchievement(achievement, value);
        }

        /// <summary>
        /// Only AuthResult.Success continues; other results leave AuthedTime unchanged and send no enter
        /// request.
        /// </summary>
        private void Authed(AuthResult result)
        {
            if (result == AuthResult.Success)
            {
                // UTC time taken before the info factory is registered and before the enter
                // request goes out.
                AuthedTime = DateTime.UtcNow;

                // The lambda is not run here, so City.User is read only when Info invokes it, not
                // at auth time.
                Info.CustomUserInfo(Auth.User, () => City.User.CreateInfo());

                // Sent last, after the timestamp and the info factory are in place.
                Mediator.SendEnter();
            }
        }

        public void NewsRead(DateTime last) {
            // Stores the time under slot 8 as DateTime.ToBinary, which keeps both ticks and Kind
            // so DateTime.FromBinary can restore it.
            Mediator.UserProxy.SetLastRead(8, last.ToBinary());
        }

        public DateTime ServerToClientTime(DateTime time) {
            // Both directions of clock conversion are delegated to the Mediator.
            return Mediator.ServerToClientTime(time);
        }

        public DateTime ClientToServerTime(DateTime time) {
            return Mediator.ClientToServerTime(time);
        }
        
        public void StoreFacebookEmail(string device, string email) {
            // Forwards the device id and email to the server through the user proxy; no local
            // state changes.
            Mediator.UserProxy.StoreFacebookEmail(device, email);
        }
    }

    /// <summary>
    /// Fixed-capacity string log on a Deque: new entries go to the back with a UTC timestamp
    /// prefix, and the oldest entry at the front is dropped once Count reaches the limit.
    /// </summary>
    class CommandsLog : ICollection<string> {
        private readonly Deque<string> _impl = new Deque<string>();
        private readonly int _limit;
        private readonly ILogger _log;
        private readonly bool _debug;

        public CommandsLog(int limit, LogMaker.Factory logFactory, bool debug = false) {
            _log = LogMaker.GetClassLogger(logFactory, typeof(CommandsLog));
            _debug = debug;
            _limit = limit;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return _impl.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_impl).GetEnumerator();
        }

        /// <summary>
        /// Worked example: with limit 3 holding a, b, c, adding d removes a and leaves b, c, d.
        /// Each stored string is the timestamp, a closing parenthesis, a space and the item.
        /// </summary>
        public void Add(string item)
        {
            if (_impl.Count >= _limit)
            {
                _impl.RemoveFromFront();
            }
            _impl.AddToBack(string.Format("{0}) {1}", StringUtils.ToDebugString(DateTime.UtcNow), item));
        }

        public void Clear()
        {
            _impl.Clear();
        }

        /// <summary>
        /// Linear scan with ordinal string equality against the stored entries, so a match needs
        /// the full timestamped string, not the raw item.
        /// </summary>
        public bool Contains(string item)
        {
            foreach (string s in _impl)
            {
                if (s == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies oldest first, starting at arrayIndex; the array needs room for Count items from
        /// there, or IndexOutOfRangeException is thrown part way through.
        /// </summary>
        public void CopyTo(string[] array, int arrayIndex)
        {
            foreach (string s in _impl)
            {
                array[arrayIndex++] = s;
            }
        }

        public bool Remove(string item)
        {
            // As with Contains, the item must equal a stored timestamped entry to be found.
            return _impl.Remove(item);
        }

        public int Count
        {
            get { return _impl.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
    }
}
