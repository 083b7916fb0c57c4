// Stands in for the game's server: the chat and the clans, each clan the project's own Clan model,
// carrying back to their members what was sent and done.
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Clan;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Net;
using Common.Nexus;
using Model.Messages;
using ClanModel = BelriNex.Model.Clan.Clan;
using War = BelriNex.Model.ClanWar.ClanWar;

namespace GameServer
{
    internal sealed class Clan
    {
        public readonly ObjectId Id;
        public readonly ClanModel Model;

        public Clan(ObjectId id, ClanModel model)
        {
            Id = id;
            Model = model;
        }

        public ClanInfo Info => Model.CreateInfo(Id);
    }

    internal sealed partial class Player
    {
        public ClanRank Rank => Clan?.Model.Member(Id)?.Rank ?? ClanRank.Newbie;
    }

    internal sealed partial class World
    {
        private readonly List<StoredMessage> _chat = new List<StoredMessage>();
        private readonly Dictionary<ObjectId, Clan> _clans = new Dictionary<ObjectId, Clan>();
        private readonly Dictionary<ObjectId, War> _wars = new Dictionary<ObjectId, War>();
        private readonly ClanSerialization _clanSerialization = new ClanSerialization(LogFactory, new SerializationIo(), true, false);
        private readonly ClanWarSerialization _warSerialization = new ClanWarSerialization(LogFactory, new SerializationIo(), true);
        private long _serial;

        private void EnterChat(Connection connection)
        {
            connection.Send(19, 1, 4127362812u, w => w.Write7BitEncodedInt(250));
            connection.Send(19, 5, 1628601159u, w => w.WriteEnumerable(_chat, StoredMessageIo.WriteStoredMessage));
        }

        private void Chat(Player player, string text)
        {
            // A muted player's message reaches nobody.
            if (player.User?.Chat.MuteEnd > DateTime.UtcNow)
                return;
            // Its body is the sender's clan, as every chat row reads it.
            var message = Message(MessageType.ChatMessage, player, text, w => w.WriteObjectId(player.Clan?.Id ?? ObjectId.None));
            _chat.Add(message);
            foreach (var other in Players.Values.Where(p => p.Connection != null))
                other.Connection.Send(19, 2, 3385879776u, w => w.WriteStoredMessage(message));
        }

        /// <summary>
        /// Mute: the victim's chat is closed until it expires, and everyone online is told.
        /// </summary>
        private void Mute(Player actor, ObjectId victim, DateTime expires)
        {
            if (!Players.TryGetValue(victim, out var muted) || muted.User == null)
                return;
            muted.User.Chat.MuteEnd = expires;
            foreach (var other in Players.Values.Where(p => p.Connection != null))
                other.Connection.Send(19, 3, 2576312012u, w => { w.WriteObjectId(victim); w.WriteDateTime(expires); w.WriteObjectId(actor.Id); });
        }

        private static readonly TimeSpan ComplaintWindow = TimeSpan.FromDays(1);
        private const int ComplaintsInWindow = 3;

        /// <summary>
        /// A complaint, within the sender's count and window and naming a victim once, is counted
        /// on the victim; the sender is answered either way.
        /// </summary>
        private void Complaint(Player player, int command, ObjectId victim)
        {
            var reply = !Players.TryGetValue(victim, out var accused) || accused.User == null ? ComplaintReply.NoSuchMember
                : player.User.Chat.SendComplaint(command, victim, ComplaintWindow, ComplaintsInWindow);
            if (reply == ComplaintReply.Success)
                accused.User.Chat.ReceiveComplaint(player.Id, 1, ComplaintWindow);
            player.Connection.Send(19, 4, 183663715u, w => { w.Write7BitEncodedInt(command); w.Write7BitEncodedInt((int)reply); });
        }

        private StoredMessage Message(MessageType type, Player from, string text, Action<ByteWriter> body)
        {
            var writer = new ByteWriter();
            writer.WriteMessageHeader(type, from.Id, text);
            body?.Invoke(writer);
            return new StoredMessage(++_serial, DateTime.UtcNow, writer.MakeData());
        }

        /// <summary>
        /// A mail packet: the ids of removed mail up to 0 (none here), then the messages.
        /// </summary>
        private static void SendMail(Player player, IEnumerable<StoredMessage> mail)
        {
            player.Connection.Send(2, w =>
            {
                w.Write7BitEncodedLong(0);
                foreach (var message in mail)
                    w.WriteStoredMessage(message);
            });
        }

        /// <summary>
        /// Create (1), ChangeOptions (2), Dismiss (3), Invite (4), Join (5), RejectInvite (6),
        /// ChangeRank (7), AnswerJoin (8), ChatMessage (9), ChatReplay (10), RequestHelp (11),
        /// SendHelp (12), MailMessage (14) and TakeGift (17), done on the clan's model; the other
        /// clan calls go unanswered.
        /// </summary>
        private void Clan(Player player, int ordinal, ByteReader reader)
        {
            var connection = player.Connection;
            var clan = player.Clan;
            switch (ordinal)
            {
                case 1:
                case 5:
                    var serial = reader.Read7BitEncodedInt();
                    reader.ReadArray(r => r.ReadDateTime());
                    var joined = ordinal == 1 ? Create(player, reader.ReadClanOptions()) : Join(player, reader.ReadObjectId(), reader.Read7BitEncodedLong());
                    Reply(connection, serial, joined);
                    if (joined == ClanReply.Success)
                        SendClan(player);
                    break;
                case 2:
                    var optionsSerial = reader.Read7BitEncodedInt();
                    var options = reader.ReadClanOptions();
                    var changed = clan == null ? ClanReply.NoSuchMember : clan.Model.ChangeOptions(player.Id, options, false);
                    Reply(connection, optionsSerial, changed);
                    if (changed == ClanReply.Success && options.War)
                        StartWar(clan);
                    break;
                case 3:
                case 7:
                    // Dismiss (Leave is a dismissal of oneself) and ChangeRank; the clan's events
                    // tell whom they touch.
                    var actionSerial = reader.Read7BitEncodedInt();
                    var victim = reader.ReadObjectId();
                    var done = clan == null ? ClanReply.NoSuchMember
                        : ordinal == 3 ? clan.Model.RemoveMember(player.Id, victim)
                        : clan.Model.ChangeRank(player.Id, victim, (ClanRank)reader.Read7BitEncodedInt(), out _);
                    Reply(connection, actionSerial, done);
                    if (ordinal == 3 && done == ClanReply.Success)
                        Removed(player, clan, victim, reader.ReadString());
                    break;
                case 4:
                    var inviteSerial = reader.Read7BitEncodedInt();
                    Players.TryGetValue(reader.ReadObjectId(), out var invitee);
                    var invited = clan == null || invitee == null ? ClanReply.NoSuchMember : clan.Model.Invite(player.Id, invitee.Id);
                    Reply(connection, inviteSerial, invited);
                    if (invited == ClanReply.Success)
                        Deliver(invitee, Message(MessageType.MailInvitation, player, reader.ReadString(), w => w.WriteObjectId(clan.Id)));
                    break;
                case 6:
                    var rejectSerial = reader.Read7BitEncodedInt();
                    var invitation = Invitation(player, reader.Read7BitEncodedLong());
                    Reply(connection, rejectSerial, invitation.Data == null ? ClanReply.InvitationRequired : ClanReply.Success);
                    player.Mail.Remove(invitation);
                    if (invitation.Data != null && Players.TryGetValue(invitation.MakeHeader().From, out var inviter))
                        Deliver(inviter, Message(MessageType.MailInviteRejected, player, string.Empty, w => w.WriteObjectId(InvitedTo(invitation))));
                    break;
                case 8 when clan != null:
                    var answerSerial = reader.Read7BitEncodedInt();
                    var line = clan.Model.Message(reader.Read7BitEncodedLong());
                    var requester = line.Data != null && line.Type == (int)MessageType.ClanChatJoinRequest ? Players[line.MakeHeader().From] : null;
                    var answered = requester == null ? ClanReply.NoSuchRequest : !ClanPermissions.CanInvite(player.Rank) ? ClanReply.Denied
                        : !reader.ReadBool() ? ClanReply.Success : requester.Clan != null ? ClanReply.InOtherClan : Joined(requester, clan, player.Id);
                    Reply(connection, answerSerial, answered);
                    if (requester == null || answered == ClanReply.Denied)
                        break;
                    if (requester.Clan == clan && requester.Connection != null)
                        SendClan(requester);
                    // An accepted request's line goes, the join line tells it; a rejected one reads who rejected it.
                    if (requester.Clan != clan)
                        Replace(clan, line, Message(MessageType.ClanChatJoinRequest, requester, line.MakeHeader().Text, w => { w.WriteObjectId(clan.Id); w.WriteObjectId(player.Id); }));
                    else
                    {
                        clan.Model.DeleteMessage(line.Id);
                        ToMembers(clan, 6, 4273075721u, w => w.Write7BitEncodedLong(line.Id));
                    }
                    break;
                case 10 when clan != null:
                    var text = reader.ReadString();
                    if (!_battles.TryGetValue(reader.ReadObjectId(), out var battle))
                        break;
                    var summary = battle.Summary;
                    Post(clan, Message(MessageType.ClanChatReplay, player, text, w =>
                    {
                        w.WriteObjectId(clan.Id);
                        w.WriteObjectId(battle.Id);
                        w.Write7BitEncodedInt(summary.LogicVersion);
                        w.WriteUInt32SWithLen(summary.ConfigSigns);
                        w.WriteDateTime(summary.Expires);
                    }));
                    break;
                case 14 when clan != null:
                    var mailSerial = reader.Read7BitEncodedInt();
                    var sendable = clan.Model.CanSendMail(player.Id);
                    Reply(connection, mailSerial, sendable);
                    if (sendable != ClanReply.Success)
                        break;
                    var mail = Message(MessageType.MailClan, player, reader.ReadString(), w => w.WriteObjectId(clan.Id));
                    foreach (var member in MembersOf(clan))
                    {
                        member.Mail.Add(mail);
                        if (member.Connection != null)
                            SendMail(member, new[] { mail });
                    }
                    break;
                case 11 when clan != null:
                    // Its cost and time are taken on the player's copy as the client takes them.
                    var helpSerial = reader.Read7BitEncodedInt();
                    Complete(player.User, reader.ReadArray(r => r.ReadDateTime()));
                    var weapons = player.User.City.Weapons;
                    var space = player.User.City.Buildings.ClanBunker().ClanBunkerLevelDescription.UnitCapacity - weapons.ClanUnits.Weight;
                    var request = Message(MessageType.ClanChatHelpRequest, player, reader.ReadString(), w => { w.WriteObjectId(clan.Id); w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(space); });
                    var helpCost = weapons.ImmediateRequestHelpCost();
                    var asked = helpCost.Value != 0 && !reader.ReadBool() ? ClanReply.TooEarly
                        : player.User.City.Resources.CanPay(helpCost) ? ClanReply.Success : ClanReply.NoResources;
                    Reply(connection, helpSerial, asked);
                    if (asked != ClanReply.Success)
                        break;
                    player.User.City.Resources.Take(helpCost, ResourceChangeReason.RequestHelp);
                    weapons.SetLastHelpRequest(player.User.Now);
                    clan.Model.InteractiveMessages.AddHelpRequest(Post(clan, request).Id, player.Id, space, 0);
                    break;
                case 12 when clan != null:
                    // A clan mate's unit goes to the one who asked, as ReceivedHelp; the request's
                    // line, with its new count, goes again to the members.
                    var sendSerial = reader.Read7BitEncodedInt();
                    reader.ReadArray(r => r.ReadDateTime());
                    var helpLine = clan.Model.Message(reader.Read7BitEncodedLong());
                    var asker = helpLine.Data != null && helpLine.Type == (int)MessageType.ClanChatHelpRequest ? Players[helpLine.MakeHeader().From] : null;
                    var unit = reader.Read7BitEncodedInt();
                    var paid = reader.ReadBool();
                    var weight = Config.Unit[unit].Weight;
                    var sent = asker != null && asker != player && asker.Clan == clan ? clan.Model.InteractiveMessages.Lock(player.Id, helpLine.Id, weight).Value : ClanReply.NoSuchRequest;
                    Reply(connection, sendSerial, sent);
                    if (sent != ClanReply.Success)
                        break;
                    Donated(player, asker, unit, paid);
                    asker.Connection?.Send(17, 8, 4127266885u, w => { w.WriteObjectId(player.Id); w.Write7BitEncodedInt(unit); w.Write7BitEncodedInt(player.User.City.Research.UnitLevel(unit)); });
                    var help = clan.Model.InteractiveMessages.Commit(player.Id, helpLine.Id, weight);
                    clan.Model.Donation(player.Id, asker.Id, weight);
                    Replace(clan, helpLine, Message(MessageType.ClanChatHelpRequest, asker, helpLine.MakeHeader().Text, w =>
                    {
                        w.WriteObjectId(clan.Id);
                        w.Write7BitEncodedInt(help.Used);
                        w.Write7BitEncodedInt(help.Total);
                        w.WriteArray(help.Donated, UserDonationsIo.WriteUserDonations);
                    }));
                    break;
                case 13:
                    Unlocked(player.User, reader);
                    break;
                case 17 when clan != null:
                    var giftSerial = reader.Read7BitEncodedInt();
                    var gift = clan.Model.InteractiveMessages.TakeGift(player.Id, reader.Read7BitEncodedLong(), out var taken);
                    Reply(connection, giftSerial, gift != null ? ClanReply.Success : taken < 0 ? ClanReply.TooMany : ClanReply.NoSuchRequest);
                    if (gift != null)
                        player.User.City.Resources.Give(new Cost(ResourceId.Gems, gift.Gems), ResourceChangeReason.ClanGift);
                    break;
                case 9 when clan != null:
                    var message = Message(MessageType.ClanChatMessage, player, reader.ReadString(), w => w.WriteObjectId(clan.Id));
                    Post(clan, message);
                    break;
            }
        }

        /// <summary>
        /// A gift of the config's gems for each member, posted in the clan's chat.
        /// </summary>
        private void Gift(Player player)
        {
            var clan = player.Clan;
            var members = clan.Model.Members.Count;
            var message = Message(MessageType.ClanChatGifts, player, string.Empty, w => { w.WriteObjectId(clan.Id); w.Write7BitEncodedInt(members); w.Write7BitEncodedInt(Config.Misc.ClanGifts); });
            clan.Model.InteractiveMessages.AddGift(Post(clan, message).Id, members, Config.Misc.ClanGifts);
        }

        private ClanReply Create(Player player, ClanOptions options)
        {
            if (player.Clan != null)
                return ClanReply.InOtherClan;
            // Paid on the player's copy as the client pays it.
            if (!player.User.City.Resources.CanPay(Config.Misc.ClanCost))
                return ClanReply.NoResources;
            player.User.City.Resources.Take(Config.Misc.ClanCost, ResourceChangeReason.CreateClan);
            var clan = new Clan(new ObjectId(++_serial), new ClanModel(_clanSerialization));
            clan.Model.Init(new ClanData { Leader = player.Id, LeaderData = MemberData(player), Options = options });
            // The clan's own events reach the members they concern.
            clan.Model.MemberChanged += member => ToMembers(clan, 10, 3471839042u, w => w.WriteClanMember(member, false));
            clan.Model.RankChanged += (member, oldRank, who) =>
            {
                var ranked = Players[member.User];
                ranked.User.ChangeClan(clan.Id, member.Rank, DateTime.MinValue);
                ranked.Connection?.Send(17, 7, 1735259191u, w => w.Write7BitEncodedInt((int)member.Rank));
                Post(clan, Message(MessageType.ClanChatRankChanged, Players[who], string.Empty, w =>
                {
                    w.WriteObjectId(clan.Id);
                    w.WriteObjectId(member.User);
                    w.WriteUInt8((int)member.Rank);
                    w.WriteUInt8((int)oldRank);
                }));
            };
            clan.Model.MemberRemoved += id =>
            {
                var removed = Players[id];
                removed.Clan = null;
                removed.User.ChangeClan(ObjectId.None, ClanRank.Newbie, DateTime.MinValue);
                removed.Connection?.Send(17, 2, 2467075341u, w => InfoIo.WriteClanInfo(w, clan.Info));
                ToMembers(clan, 9, 3544733320u, w => w.WriteObjectId(id));
            };
            _clans.Add(clan.Id, clan);
            player.Clan = clan;
            return ClanReply.Success;
        }

        /// <summary>
        /// Joining with an invitation has its sender as the inviter; without one, a closed clan
        /// gets a join request in its chat.
        /// </summary>
        private ClanReply Join(Player player, ObjectId id, long invitationId)
        {
            if (!_clans.TryGetValue(id, out var clan))
                return ClanReply.ServerFailure;
            if (player.Clan != null)
                return ClanReply.InOtherClan;
            var invitation = Invitation(player, invitationId);
            var reply = Joined(player, clan, invitation.Data != null ? invitation.MakeHeader().From : ObjectId.None);
            if (reply == ClanReply.InvitationRequired)
                Post(clan, Message(MessageType.ClanChatJoinRequest, player, string.Empty, w => w.WriteObjectId(clan.Id)));
            else if (reply == ClanReply.Success)
                player.Mail.Remove(invitation);
            return reply;
        }

        private ClanReply Joined(Player player, Clan clan, ObjectId inviter)
        {
            var reply = clan.Model.Join(player.Id, MemberData(player), inviter).Key;
            if (reply != ClanReply.Success)
                return reply;
            player.Clan = clan;
            Post(clan, Message(MessageType.ClanChatJoin, player, string.Empty, w => { w.WriteObjectId(clan.Id); w.WriteObjectId(inviter); }));
            return reply;
        }

        private static StoredMessage Invitation(Player player, long id) => player.Mail.FirstOrDefault(m => m.Id == id && m.Type == (int)MessageType.MailInvitation);

        // The clan an invitation's body names.
        private static ObjectId InvitedTo(StoredMessage invitation)
        {
            var reader = new ByteReader(invitation.Data);
            reader.ReadMessageHeader();
            return reader.ReadObjectId();
        }

        // Leaving is told in the clan's chat; a dismissal too, and the one dismissed gets the reason.
        private void Removed(Player player, Clan clan, ObjectId victim, string reason)
        {
            if (victim == player.Id)
            {
                Post(clan, Message(MessageType.ClanChatLeave, player, string.Empty, w => w.WriteObjectId(clan.Id)));
                return;
            }
            Post(clan, Message(MessageType.ClanChatDismiss, player, string.Empty, w => { w.WriteObjectId(clan.Id); w.WriteObjectId(victim); }));
            Deliver(Players[victim], Message(MessageType.MailYouDismissed, player, reason, w => w.WriteObjectId(clan.Id)));
        }

        private static MemberData MemberData(Player player)
        {
            return new MemberData { Level = player.User.Level, Rating = player.User.Rating, HqLevel = player.User.HqLevel };
        }

        /// <summary>
        /// The player's clan and rank (on entering, the city has them: a clan change would mark its chat read),
        /// chat and war status (a clan that never fought has one too), on joining and on entering.
        /// </summary>
        private void SendClan(Player player, bool entering = false)
        {
            var clan = player.Clan;
            var war = clan.Model.War;
            if (!entering)
            {
                player.User.ChangeClan(clan.Id, player.Rank, war.End);
                player.Connection.Send(17, 3, 2171550035u, w => { InfoIo.WriteClanInfo(w, clan.Info); w.Write7BitEncodedInt((int)player.Rank); w.WriteDateTime(war.End); });
            }
            var interactive = clan.Model.InteractiveMessages;
            player.Connection.Send(17, 4, 17060148u, w =>
            {
                w.Write7BitEncodedLong(clan.Model.FirstChatMessage);
                w.WriteEnumerable(clan.Model.ChatMessages(), StoredMessageIo.WriteStoredMessage);
                w.WriteEnumerable(interactive.ShortHelp(), WriteCount);
                w.WriteEnumerable(interactive.ShortGifts(), WriteCount);
            });
            player.Connection.Send(17, 11, 631652304u, w => WriteWar(w, war));
        }

        /// <summary>
        /// Joining wars puts the clan, when it isn't at war, into a war day with another clan in
        /// wars that isn't at war either; the war status goes to the members of both.
        /// </summary>
        private void StartWar(Clan clan)
        {
            var now = DateTime.UtcNow;
            var enemy = _clans.Values.FirstOrDefault(c => c != clan && c.Model.Options.War && c.Model.Members.Count > 0 && c.Model.War.End <= now);
            if (clan.Model.War.End > now || enemy == null)
                return;
            var end = now + ClanWarUtils.DayLength(DebugWars);
            var war = new War(LogFactory, new ObjectId(++_serial), _warSerialization);
            war.MakeNew(new[] { clan, enemy }.Select(Participant).ToArray(), end, 0);
            _wars.Add(war.Id, war);
            foreach (var side in new[] { clan, enemy })
            {
                side.Model.SetWar(war.Id, end);
                ToMembers(side, 11, 631652304u, w => WriteWar(w, side.Model.War));
            }
        }

        private static ClanWarParticipant Participant(Clan clan)
        {
            var status = clan.Model.War;
            var participant = new ClanWarParticipant
            {
                Id = clan.Id,
                Defenders = clan.Model.Members.Select(m => new ClanWarDefender { Id = m.User, Points = ClanWarUtils.UserPoints(m), HqLevel = m.HqLevel }).ToArray()
            };
            participant.SetRating(status.ClanWarRating, status.League, status.Stability);
            return participant;
        }

        // WarStatus carries the status as its versioned form does, without the version in front.
        private static void WriteWar(ByteWriter writer, ClanWarStatus war)
        {
            var status = new ByteWriter();
            SerializationIo.WriteClanWarStatusVersioned(status, war);
            writer.WriteBytes(status.Data, 1, status.Position - 1);
        }

        private IEnumerable<Player> MembersOf(Clan clan) => clan.Model.Members.Select(m => Players[m.User]);

        // The answer to a clan call, by its serial.
        private static void Reply(Connection connection, int serial, ClanReply reply)
        {
            connection.Send(17, 1, 390866722u, w => { w.Write7BitEncodedInt(serial); w.Write7BitEncodedInt((int)reply); });
        }

        // A clan event to every member online.
        private void ToMembers(Clan clan, int ordinal, uint hash, Action<ByteWriter> args)
        {
            foreach (var member in MembersOf(clan).Where(p => p.Connection != null))
                member.Connection.Send(17, ordinal, hash, args);
        }

        // A message kept in the clan's chat, under the id the clan gives it.
        private StoredMessage Post(Clan clan, StoredMessage message)
        {
            message = clan.Model.AddChatMessage(message);
            ToMembers(clan, 5, 4219856271u, w => w.WriteStoredMessage(message));
            return message;
        }

        // A kept line given the message's body, under the line's id and time.
        private void Replace(Clan clan, StoredMessage line, StoredMessage message)
        {
            message = new StoredMessage(line.Id, line.Time, message.Data);
            clan.Model.ReplaceMessage(message);
            ToMembers(clan, 5, 4219856271u, w => w.WriteStoredMessage(message));
        }

        // A help request's or a gift's count, by its line's id.
        private static void WriteCount(ByteWriter writer, KeyValuePair<long, int> count)
        {
            writer.Write7BitEncodedLong(count.Key);
            writer.Write7BitEncodedInt(count.Value);
        }
    }
}
