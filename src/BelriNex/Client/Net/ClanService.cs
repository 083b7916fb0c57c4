/*
 * Runs the client side of clan play: it sends clan commands through a logging proxy, matches each
 * asynchronous reply to its caller's callback by serial number, and reacts to clan events pushed
 * by the server. InitAction issues a serial and stores the callback, and the ActionReply event
 * routes the result back through Done. Costs are charged locally before a command is sent and
 * refunded in the reply handler if the server refuses. Clan chat on channel 3 is filtered to the
 * current clan, and help and gift entries are reconciled on each chat sync. Clan war start
 * notifications are scheduled ahead and cancelled when the clan has no war.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Net;
using Common.Nexus;
using Common.Objects;
using Model.Messages;
using BelriNex.Client.Net;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Clan;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.User;
using BelriNex.Model.Types;
using ILogger=Common.Nexus.ILogger;

namespace BelriNex.Client.Net
{
    public class ClanService : BaseService, IClanEvents
    {
        private readonly ILogger _log;
        public readonly Messages Chat;
        /// <summary>
        /// Pre-incremented in InitAction, so the first serial is 1; serial 0 is never issued there,
        /// and Done ignores it.
        /// </summary>
        private int _actionSerial;
        /// <summary>
        /// One entry per pending command that has a callback, removed when its reply arrives.
        /// </summary>
        private readonly Dictionary<int, System.Action<ClanReply>> _actionListeners = new Dictionary<int, System.Action<ClanReply>>();
        private readonly IClan _clan;
        /// <summary>
        /// Set by ChangeClan; the next full chat sync uses it to reset the unread marker and read
        /// position, then clears it.
        /// </summary>
        private bool _clanChanged;
        /// <summary>
        /// Clan whose messages the chat currently holds; CleanMessages compares the user's clan
        /// against it to decide whether to filter.
        /// </summary>
        private ObjectId _lastClan = ObjectId.Bad;
        /// <summary>
        /// Start time of the last scheduled war notifications; MinValue means they were cancelled,
        /// and the initial MaxValue lets the first ResetSchedule still cancel.
        /// </summary>
        private System.DateTime _prevWarSchedule = System.DateTime.MaxValue;
        /// <summary>
        /// Latest war status from the server; null until the first WarStatus event.
        /// </summary>
        public ClanWarStatus War;

        internal ClanService(Mediator mediator)
            : base(mediator)
        {
            _log = LogMaker.GetClassLogger(LogFactory, typeof (ClanService));
            // Channel 3 is the same id used for read markers in ChatRead and Entered.
            Chat = mediator.CreateMessages(3);
            Chat.Read += ChatRead;
            Mediator.Entered += Entered;
            // Every outgoing clan command goes both to the commands log and to the session proxy.
            _clan = new ClanTee(new ClanLogger(CommandsLog), new ClanProxy(Session, ObjectId.None));
            // Server clan packets are decoded, logged, then dispatched to this class's IClanEvents
            // members.
            Session.ListenHandler((int) S2CCode.Clan, new ClanEventsHandler(new ClanEventsTee(new ClanEventsLogger(CommandsLog), this), _log));
        }

        public bool WarNow
        {
            // False when no status has arrived or the war end is not after the user's current
            // time.
            get { return War != null && War.End > Mediator.User.Now; }
        }

        /// <summary>
        /// Passed to ClanWarUtils.NextStart and SendToReserve, so debug mode changes war timing and
        /// reserve rules.
        /// </summary>
        public bool ClanWarsDebug { get { return Mediator.Debug.Active || Mediator.ClientSettings("debugWars") != null; } }

        #region IClanEvents Members

        public event System.Action ClanChanged;

        void IClanEvents.ActionReply(int serial, ClanReply result)
        {
            Done(serial, result);
        }

        /// <summary>
        /// Only a dismissal from the user's current clan matters; the user drops to no clan, Newbie
        /// rank and no war end, and other clans' dismissals are ignored.
        /// </summary>
        void IClanEvents.Dismiss(ClanInfo info)
        {
            if (info.Id == City.User.Clan)
            {
                ChangeClan(ObjectId.None, info, ClanRank.Newbie, System.DateTime.MinValue);
            }
        }

        void IClanEvents.ClanChanged(ClanInfo info, ClanRank rank, System.DateTime warEnd)
        {
            ChangeClan(info.Id, info, rank, warEnd);
        }

        void IClanEvents.Chat(StoredMessage message)
        {
            Chat.Add(message, true, true);
        }

        void IClanEvents.ChatDelete(long messageId)
        {
            Chat.Remove(messageId);
        }

        void IClanEvents.RankChanged(ClanRank rank)
        {
            // Keeps the current clan and passes MinValue as the war end while changing only the
            // rank.
            City.ChangeClan(City.User.Clan, rank, System.DateTime.MinValue);
        }

        void IClanEvents.ReceivedHelp(ObjectId sender, int descriptionId, int level)
        {
            // Adds one clan unit of the given description and level to the city before listeners
            // hear of it.
            City.User.City.Weapons.ChangeClanUnit(WeaponType.Unit, descriptionId, level, 1);
            if (HelpReceived != null)
            {
                // Listeners get the unit description looked up from config by id, not the raw id.
                HelpReceived(sender, Config.Config.Unit[descriptionId], level);
            }
        }

        public event System.Action<ObjectId, UnitDescription, int> HelpReceived;

        void IClanEvents.MemberRemoved(ObjectId id)
        {
            if (MemberRemoved != null)
            {
                MemberRemoved(id);
            }
        }

        void IClanEvents.MemberChanged(ClanMember member)
        {
            if (MemberChanged != null)
            {
                MemberChanged(member);
            }
        }

        public event System.Action<ObjectId> MemberRemoved;
        public event System.Action<ClanMember> MemberChanged;

        public event System.Action<ClanWarStatus> WarStatusChanged;

        public event System.Action ClanGiftsSent;

        /// <summary>
        /// Runs as the callback of an asynchronous clan info fetch; with war enabled it schedules
        /// four start notifications, otherwise it clears them.
        /// </summary>
        private void DoSchedule(ClanInfo info)
        {
            if (info.War)
            {
                var time = ClanWarUtils.NextStart(Mediator.User.Now, ClanWarsDebug);
                // An unchanged start time skips rescheduling, so repeated war status events do not
                // post duplicates.
                if (_prevWarSchedule != time)
                {
                    _prevWarSchedule = time;
                    Mediator.Notification.Schedule(new SimpleNotification(NotificationType.ClanWarStart, time));
                    // Adding one minute moves past the previous start, so each following lookup
                    // can return a later start; the four notifications thus follow one after
                    // another.
                    var time2 = ClanWarUtils.NextStart(time+System.TimeSpan.FromMinutes(1), ClanWarsDebug);
                    Mediator.Notification.Schedule(new SimpleNotification(NotificationType.ClanWarStart2, time2));
                    var time3 = ClanWarUtils.NextStart(time2 + System.TimeSpan.FromMinutes(1), ClanWarsDebug);
                    Mediator.Notification.Schedule(new SimpleNotification(NotificationType.ClanWarStart3, time3));
                    var time4 = ClanWarUtils.NextStart(time3 + System.TimeSpan.FromMinutes(1), ClanWarsDebug);
                    Mediator.Notification.Schedule(new SimpleNotification(NotificationType.ClanWarStart4, time4));
                }
            }
            else
            {
                ResetSchedule();
            }
        }

        /// <summary>
        /// Cancels all four war notification types; the MinValue guard skips a second cancel after
        /// a reset.
        /// </summary>
        private void ResetSchedule()
        {
            if (_prevWarSchedule != System.DateTime.MinValue)
            {
                Mediator.Notification.Cancel(new SimpleNotification(NotificationType.ClanWarStart, System.DateTime.MinValue));
                Mediator.Notification.Cancel(new SimpleNotification(NotificationType.ClanWarStart2, System.DateTime.MinValue));
                Mediator.Notification.Cancel(new SimpleNotification(NotificationType.ClanWarStart3, System.DateTime.MinValue));
                Mediator.Notification.Cancel(new SimpleNotification(NotificationType.ClanWarStart4, System.DateTime.MinValue));
                _prevWarSchedule = System.DateTime.MinValue;
            }
        }

        private void ScheduleNotifications()
        {
            // Without a valid clan there is no info to fetch, so any pending notifications are
            // cleared instead.
            if (User.Clan.Valid)
            {
                Info.Clan.Fetch(User.Clan, DoSchedule);
            }
            else
            {
                ResetSchedule();
            }
        }

        void IClanEvents.WarStatus(ClanWarStatus status)
        {
            // Stored before the event so handlers reading War or WarNow see the new status.
            War = status;
            if (WarStatusChanged != null)
            {
                WarStatusChanged(War);
            }
            ScheduleNotifications();
        }

        /// <summary>
        /// Full chat sync from the server: messages older than firstId are dropped, and help and
        /// gift entries get their counts refreshed or are removed if the server no longer lists
        /// them.
        /// </summary>
        void IClanEvents.Chat(long firstId, IEnumerable<StoredMessage> messages, IEnumerable<KeyValuePair<long, int>> helpRequests, IEnumerable<KeyValuePair<long, int>> giftPacks)
        {
            Chat.RemoveWhere(message => message.Id < firstId, false);
            var reqDictionary = new Dictionary<long, int>();
            reqDictionary.AddAll(helpRequests);
            var giftsDictionary = new Dictionary<long, int>();
            giftsDictionary.AddAll(giftPacks);

            // Count is reread each pass because entries are removed inside the loop.
            for (var i = 0; i < Chat.Count; i++)
            {
                var message = Chat[i];
                if (message.Header.Type == (int) MessageType.ClanChatHelpRequest)
                {
                    int value;
                    if (reqDictionary.TryGetValue(message.Id, out value))
                    {
                        var requestHelpMessageBody = (RequestHelpMessageBody) message.Body;
                        // Copies the server's used count for this help request into the body;
                        // assigning Chat[i] stores the updated entry.
                        requestHelpMessageBody.Used = value;
                        Chat[i] = message;
                    }
                    else
                    {
                        Chat.Remove(message.Id);
                        // Removing shifts later entries down one place, so the index steps back so
                        // as not to skip the next message.
                        i--;
                    }
                }
                else if (message.Header.Type == (int) MessageType.ClanChatGifts)
                {
                    int value;
                    if (giftsDictionary.TryGetValue(message.Id, out value))
                    {
                        var gifsMessage = (GiftsMessageBody) message.Body;
                        // Gift messages get the server's remaining count in the same way.
                        gifsMessage.Left = value;
                        Chat[i] = message;
                    }
                    else
                    {
                        Chat.Remove(message.Id);
                        i--;
                    }
                }
            }

            // The returned value is used as a message id for the unread marker and read position.
            var last = Chat.AddAll(messages);
            if (_clanChanged)
            {
                // After a clan change, everything up to the newest synced message counts as read.
                Chat.InitUnread(last);
                ChatRead(last);
                _clanChanged = false;
            }
        }

        #endregion

        /// <summary>
        /// Charges the clan cost locally before sending; if the user cannot pay, the callback gets
        /// NoResources at once and nothing is sent.
        /// </summary>
        public void Create(ClanOptions options, System.Action<ClanReply> callback)
        {
            var cost = User.Config.Misc.ClanCost;
            if (!User.City.Resources.CanPay(cost))
            {
                callback(ClanReply.NoResources);
                return;
            }
            User.City.Resources.Take(cost, ResourceChangeReason.CreateClan);
            // The closure keeps the exact cost taken, so a failed reply refunds that amount.
            var serial = InitAction(result => CreateReply(result, cost, callback));
            _clan.Create(City.MakeCommand(serial), options);
        }

        private void CreateReply(ClanReply reply, Cost cost, System.Action<ClanReply> callback)
        {
            // Any reply other than Success refunds the creation cost.
            if (reply != ClanReply.Success)
            {
                User.City.Resources.Give(cost, ResourceChangeReason.CreateClan);
            }
            callback(reply);
        }

        public void ChangeOptions(ClanOptions options, System.Action<ClanReply> callback)
        {
            _clan.ChangeOptions(InitAction(callback), options);
        }

        public void Leave(System.Action<ClanReply> callback)
        {
            // Leaving is a dismissal of the user's own id with an empty reason.
            Dismiss(Auth.User, string.Empty, callback);
        }

        public void Dismiss(ObjectId user, string reason, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            _clan.Dismiss(serial, user, reason);
        }

        public void Invite(ObjectId user, string message, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            _clan.Invite(serial, user, message);
        }

        public void Join(ObjectId clan, long invitation, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            // Join, like Create, RequestHelp and SendHelp, wraps the serial with City.MakeCommand;
            // the other commands pass the bare serial.
            _clan.Join(City.MakeCommand(serial), clan, invitation);
        }

        public void RejectInvite(long invitation, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            _clan.RejectInvite(serial, invitation);
        }

        public void TakeGift(long message, GiftsMessageBody body, System.Action<ClanReply> callback)
        {
            // Gifts are refused locally within three hours of joining; for example, joined at
            // 10:00 and asking at 12:30 is 2.5 hours, so TooEarly.
            if (User.Now - User.ClanJoinTime < System.TimeSpan.FromHours(3))
            {
                callback(ClanReply.TooEarly);
                return;
            }
            // A user already in the receivers list is refused without contacting the server.
            if (body.Receivers.Contains(User.Id))
            {
                callback(ClanReply.TooMany);
                return;
            }
            var serial = InitAction(r => GiftReply(body, r, callback));
            _clan.TakeGift(serial, message);
        }

        private void GiftReply(GiftsMessageBody body, ClanReply clanReply, System.Action<ClanReply> callback)
        {
            if (clanReply == ClanReply.Success)
            {
                // Gems are credited only after the server accepts, and the user is added to
                // receivers so a second take of the same body is refused locally.
                User.City.Resources.Give(new Cost(ResourceId.Gems, body.Gems), ResourceChangeReason.ClanGift);
                ArrayUtils.Add(ref body.Receivers, User.Id);
            }
            callback(clanReply);
        }

        public void ChatMessage(string message)
        {
            _clan.ChatMessage(message);
        }

        public void ChatReplay(string message, ObjectId battleId)
        {
            _clan.ChatReplay(message, battleId);
        }

        public void Mail(string message, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            _clan.MailMessage(serial, message);
        }

        public void ChangeRank(ObjectId victim, ClanRank rank, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            _clan.ChangeRank(serial, victim, rank);
        }

        public void AnswerJoin(long message, bool accept, System.Action<ClanReply> callback)
        {
            var serial = InitAction(callback);
            _clan.AnswerJoin(serial, message, accept);
        }

        /// <summary>
        /// With doIt false this only validates and returns the reply with no side effects; with
        /// doIt true it also charges, marks the request time and sends the command.
        /// </summary>
        public ClanReply RequestHelp(string text, bool immediate, System.Action<ClanReply> callback, bool doIt)
        {
            var now = City.Now;
            var cost = User.City.Weapons.ImmediateRequestHelpCost();
            if (!User.Clan.Valid)
            {
                _log.Error("Request without clan {0}", System.Environment.StackTrace);
                return ClanReply.Denied;
            }
            // The limit is 50 characters; a 51-character text returns TooLong.
            if (text.Length > 50)
            {
                return ClanReply.TooLong;
            }
            var total = User.City.Weapons.ClanUnits.Weight;
            var bunker = User.City.Buildings.ClanBunker();
            // A full clan bunker, where the units' weight has reached capacity, returns NoSpace.
            if (total >= bunker.ClanBunkerLevelDescription.UnitCapacity)
            {
                return ClanReply.NoSpace;
            }
            // A non-zero immediate cost means the normal wait is not over, so only an immediate
            // request that can be paid is allowed.
            if (cost.Value != 0)
            {
                if (!immediate)
                {
                    // Errors are logged only on the real attempt; a dry run failing here is
                    // expected.
                    if (doIt)
                    {
                        _log.Error("RequestHelp before time: {0}", cost);
                    }
                    return ClanReply.TooEarly;
                }
                if (User.City.Resources.CanPay(cost))
                {
                    if (doIt)
                    {
                        User.City.Resources.Take(cost, ResourceChangeReason.RequestHelp);
                    }
                }
                else
                {
                    if (doIt)
                    {
                        _log.Error("RequestHelp w/o money: {0}", cost);
                    }
                    return ClanReply.NoResources;
                }
            }
            if (doIt)
            {
                // The request time is set before the reply; RequestHelpDone resets it to MinValue
                // and refunds the cost if the server refuses.
                User.City.Weapons.SetLastHelpRequest(now);
                var serial = InitAction(result => RequestHelpDone(callback, result, cost));
                _clan.RequestHelp(City.MakeCommand(serial), text, immediate);
            }
            return ClanReply.Success;
        }

        private void RequestHelpDone(System.Action<ClanReply> callback, ClanReply result, Cost cost)
        {
            if (result != ClanReply.Success)
            {
                User.City.Weapons.SetLastHelpRequest(System.DateTime.MinValue);
                User.City.Resources.Give(cost, ResourceChangeReason.RequestHelp);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public void SendHelp(long message, UnitDescription description, bool paid, System.Action<ClanReply, int> callback)
        {
            // Nothing is charged before sending; costs are applied only in SendHelpDone on
            // success.
            var serial = InitAction(result => SendHelpDone(callback, description.Id, paid, result));
            _clan.SendHelp(City.MakeCommand(serial), message, description.Id, paid);
        }

        private void SendHelpDone(System.Action<ClanReply, int> callback, int descriptionId, bool paid, ClanReply result)
        {
            if (result == ClanReply.Success)
            {
                if (paid)
                {
                    // A paid send takes the unit's cost in resources, if the city reports one.
                    var c = City.User.City.UnitCost(descriptionId);
                    if (c != null)
                    {
                        City.User.City.Resources.Take(c.Value, ResourceChangeReason.SendHelp);
                    }
                }
                else
                {
                    // An unpaid send removes one unit of that type, then sends Unlock with serial
                    // 0 so no reply is tracked.
                    City.User.City.Weapons.Change(WeaponType.Unit, descriptionId, -1, null, false);
                    _clan.Unlock(City.MakeCommand(0), descriptionId);
                }
                User.Complete(User.Now);
            }
            if (callback != null)
            {
                callback(result, descriptionId);
            }
        }



        public ChangeCityReply ResetSendToClanReserve(bool doIt)
        {
            // Checked first without applying; the change is applied only when doIt is set and the
            // check succeeded.
            var reply = User.ResetClanReserveCounter(false);
            if (doIt)
            {
                if (reply == ChangeCityReply.Success)
                {
                    User.ResetClanReserveCounter(true);
                    City.DoResetSendToReserve();
                }
                else
                {
                    _log.Error("cant reset reserve counter {0}", reply);
                }
            }
            return reply;
        }

        public ChangeCityReply SendToClanReserve(int unitId, bool doIt)
        {
            // Same check-then-apply pattern as ResetSendToClanReserve; the debug flag is passed to
            // both calls.
            var reply = User.SendToReserve(unitId, ClanWarsDebug, false);
            if (doIt)
            {
                if (reply == ChangeCityReply.Success)
                {
                    User.SendToReserve(unitId, ClanWarsDebug, true);
                    City.DoSendToReserve(unitId);
                }
                else
                {
                    _log.Error("cant send to reserve {0}", reply);
                }
            }

            return reply;
        }

        public void ResetReserve()
        {
            _clan.ResetReserve();
        }

        public void ChangeReservePriorities(long priorities)
        {
            // The local user state is updated before the server is told.
            User.ChangeReservePriorities(priorities);
            _clan.ChangeReservePriorities(priorities);
        }

        private void Load()
        {
            Chat.Load();
            CleanMessages();
        }

        /// <summary>
        /// Loads stored chat and drops other clans' messages before reporting the last clan and
        /// newest message id for the enter request.
        /// </summary>
        internal void PrepareEnter(ref EnterData data)
        {
            Load();
            data.LastClan = _lastClan;
            data.LastClanChatMessage = Chat.LastMessage;
        }

        private void CleanMessages()
        {
            var newClan = City.User.Clan;
            if (newClan != _lastClan)
            {
                // Messages whose body is not a ClanMessageBody, or that belong to another clan,
                // are removed when the clan differs from _lastClan.
                Chat.RemoveWhere(message =>
                    {
                        var body = message.Body as ClanMessageBody;
                        if (body == null)
                        {
                            return true;
                        }
                        return body.Clan != newClan;
                    }, true);
                _lastClan = newClan;
            }
        }

        /// <summary>
        /// Order matters: city state changes first so CleanMessages reads the new clan, and
        /// _clanChanged is set so the next chat sync resets the unread marker.
        /// </summary>
        private void ChangeClan(ObjectId newId, ClanInfo info, ClanRank rank, System.DateTime warEnd)
        {
            City.ChangeClan(newId, rank, warEnd);
            if (info != null)
            {
                // A null info, as from RankChanged paths, leaves the clan cache untouched.
                Info.Clan.Upsert(info);
            }
            CleanMessages();
            Chat.MarkRead();
            if (ClanChanged != null)
            {
                ClanChanged();
            }
            _clanChanged = true;
        }

        private int InitAction(System.Action<ClanReply> callback)
        {
            // Besides issuing the serial, this writes it to the current thread's writer as a 7-bit
            // encoded int.
            var w = ThisThread.Writer();
            var serial = ++_actionSerial;
            w.Write7BitEncodedInt(serial);
            if (callback != null)
            {
                // A null callback still consumes a serial, but no listener is stored, so its reply
                // is dropped.
                _actionListeners[serial] = callback;
            }
            return serial;
        }

        private void Done(int serial, ClanReply result)
        {
            _log.Debug("Done({0}, {1})", serial, result);
            System.Action<ClanReply> callback;
            // Serial 0 and replies with no listener are ignored; the entry is removed before the
            // callback runs, so the callback may issue new commands.
            if (serial != 0 && _actionListeners.TryGetValue(serial, out callback))
            {
                _actionListeners.Remove(serial);
                callback(result);
            }
        }

        private void ChatRead()
        {
            ChatRead(Chat.LastMessage);
        }

        private void ChatRead(long last)
        {
            // The read position goes both to the server proxy and to the user's local chat state
            // for channel 3.
            Mediator.UserBaseProxy.SetLastRead(3, last);
            User.Chat.SetLastRead(3, last);
        }

        private void Entered()
        {
            // On entering, unread counting starts from the stored read position, then war
            // notifications are refreshed.
            Chat.InitUnread(User.Chat.LastRead(3));
            ScheduleNotifications();
        }

        /// <summary>
        /// Only raises ClanGiftsSent; no command is sent here.
        /// </summary>
        internal void SendGifts()
        {
            if (ClanGiftsSent != null)
            {
                ClanGiftsSent();
            }
        }
    }
}
