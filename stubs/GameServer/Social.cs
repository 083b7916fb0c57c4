// Stands in for the game's server: the chat and the clans, carrying back to their members what
// was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using Common.Nexus;
using Model.Messages;

namespace GameServer
{
    internal sealed class Clan
    {
        public readonly ClanInfo Info = new ClanInfo();
        public readonly List<Player> Members = new List<Player>();
    }

    internal sealed partial class World
    {
        private readonly List<StoredMessage> _chat = new List<StoredMessage>();
        private readonly Dictionary<ObjectId, Clan> _clans = new Dictionary<ObjectId, Clan>();
        private readonly Dictionary<long, Player> _helpRequests = new Dictionary<long, Player>();
        private long _serial;

        private void EnterChat(Connection connection)
        {
            connection.Send(19, 1, 4127362812u, w => w.Write7BitEncodedInt(250));
            connection.Send(19, 5, 1628601159u, w => w.WriteEnumerable(_chat, StoredMessageIo.WriteStoredMessage));
        }

        private void Chat(Player player, string text)
        {
            var message = Message(MessageType.None, player, text, null);
            _chat.Add(message);
            foreach (var other in Players.Values.Where(p => p.Connection != null))
                other.Connection.Send(19, 2, 3385879776u, w => w.WriteStoredMessage(message));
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
        /// Create (1), Join (5), ChatMessage (9), RequestHelp (11), SendHelp (12) and MailMessage
        /// (14); the other clan calls go unanswered.
        /// </summary>
        private void Clan(Player player, int ordinal, ByteReader reader)
        {
            var connection = player.Connection;
            switch (ordinal)
            {
                case 1:
                case 5:
                    var serial = reader.Read7BitEncodedInt();
                    reader.ReadArray(r => r.ReadDateTime());
                    Clan clan;
                    if (ordinal == 1)
                    {
                        var options = reader.ReadClanOptions();
                        clan = new Clan();
                        clan.Info.Id = new ObjectId(++_serial);
                        clan.Info.Name = options.Name;
                        clan.Info.Icon = options.Icon;
                        _clans.Add(clan.Info.Id, clan);
                    }
                    else if (!_clans.TryGetValue(reader.ReadObjectId(), out clan))
                    {
                        Reply(connection, serial, ClanReply.ServerFailure);
                        return;
                    }
                    clan.Members.Add(player);
                    clan.Info.Members = clan.Members.Count;
                    player.Clan = clan;
                    var rank = player.Rank = ordinal == 1 ? ClanRank.Leader : ClanRank.Newbie;
                    Reply(connection, serial, ClanReply.Success);
                    connection.Send(17, 3, 2171550035u, w => { InfoIo.WriteClanInfo(w, clan.Info); w.Write7BitEncodedInt((int)rank); w.WriteDateTime(DateTime.MinValue); });
                    break;
                case 14 when player.Clan != null:
                    var mailSerial = reader.Read7BitEncodedInt();
                    var mail = Message(MessageType.MailClan, player, reader.ReadString(), w => w.WriteObjectId(player.Clan.Info.Id));
                    Reply(connection, mailSerial, ClanReply.Success);
                    foreach (var member in player.Clan.Members)
                    {
                        member.Mail.Add(mail);
                        if (member.Connection != null)
                            SendMail(member, new[] { mail });
                    }
                    break;
                case 11 when player.Clan != null:
                    var helpSerial = reader.Read7BitEncodedInt();
                    reader.ReadArray(r => r.ReadDateTime());
                    var weapons = player.User.City.Weapons;
                    var space = player.User.City.Buildings.ClanBunker().ClanBunkerLevelDescription.UnitCapacity - weapons.ClanUnits.Weight;
                    var request = Message(MessageType.ClanChatHelpRequest, player, reader.ReadString(), w => { w.WriteObjectId(player.Clan.Info.Id); w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(space); });
                    _helpRequests[request.Id] = player;
                    Reply(connection, helpSerial, ClanReply.Success);
                    Post(player.Clan, request);
                    break;
                case 12 when player.Clan != null:
                    // A clan mate's unit goes to the one who asked, as ReceivedHelp.
                    var sendSerial = reader.Read7BitEncodedInt();
                    reader.ReadArray(r => r.ReadDateTime());
                    _helpRequests.TryGetValue(reader.Read7BitEncodedLong(), out var asker);
                    var unit = reader.Read7BitEncodedInt();
                    var paid = reader.ReadBool();
                    var sent = asker != null && asker != player && asker.Clan == player.Clan ? ClanReply.Success : ClanReply.NoSuchRequest;
                    Reply(connection, sendSerial, sent);
                    if (sent == ClanReply.Success)
                        Donated(player, asker, unit, paid);
                    if (sent == ClanReply.Success && asker.Connection != null)
                        asker.Connection.Send(17, 8, 4127266885u, w => { w.WriteObjectId(player.Id); w.Write7BitEncodedInt(unit); w.Write7BitEncodedInt(player.User.City.Research.UnitLevel(unit)); });
                    break;
                case 13:
                    Unlocked(player.User, reader);
                    break;
                case 9 when player.Clan != null:
                    var message = Message(MessageType.ClanChatMessage, player, reader.ReadString(), w => w.WriteObjectId(player.Clan.Info.Id));
                    Post(player.Clan, message);
                    break;
            }
        }

        // The answer to a clan call, by its serial.
        private static void Reply(Connection connection, int serial, ClanReply reply)
        {
            connection.Send(17, 1, 390866722u, w => { w.Write7BitEncodedInt(serial); w.Write7BitEncodedInt((int)reply); });
        }

        // A message in the clan's chat, to every member online.
        private static void Post(Clan clan, StoredMessage message)
        {
            foreach (var member in clan.Members.Where(p => p.Connection != null))
                member.Connection.Send(17, 5, 4219856271u, w => w.WriteStoredMessage(message));
        }
    }
}
