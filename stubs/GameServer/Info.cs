// Stands in for the game's server: the informer's and the league's answers, from the players and
// clans it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Common.Net.RPC;
using BelriNex.Model;
using BelriNex.Model.Clan;
using Common.Nexus;
using Common.Objects;

namespace GameServer
{
    internal sealed partial class World
    {
        private const int UserKind = 1, ClanKind = 2, ClanWarKind = 7;
        private readonly LeagueSerialization _leagueSerialization = new LeagueSerialization(LogFactory, true, false);

        /// <summary>
        /// GetInfo (1), Profile (2) of a player, a clan or a clan war, RecommendedClans (3) and
        /// FindClans (4).
        /// </summary>
        private void Informer(Connection connection, int ordinal, ByteReader reader)
        {
            if (ordinal == 3 || ordinal == 4)
            {
                var serial = reader.Read7BitEncodedInt();
                var tokens = ordinal == 4 ? reader.ReadEnumerable(r => r.ReadString()) : new string[0];
                var clans = _clans.Values.Select(c => c.Info).Where(c => tokens.All(t => c.Name.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0)).ToArray();
                connection.Send(20, 6, 1242875177u, w => { w.Write7BitEncodedInt(serial); w.WriteEnumerable(clans, InfoIo.WriteClanInfo); });
                return;
            }
            var kind = reader.Read7BitEncodedInt();
            var id = reader.ReadObjectId();
            if (ordinal == 2 && Replay(connection, kind, id))
                return;
            var writer = new ByteWriter();
            Players.TryGetValue(id, out var player);
            if (kind == UserKind && player?.User != null && ordinal == 2)
            {
                BlockSerializationUtils.WriteAll(UserSerialization, player.User, writer);
                connection.Send(20, 2, 3686212482u, w => { w.WriteObjectId(id); w.WriteBytesWithLen(writer.Data, 0, writer.Position); InfoIo.WriteClanInfo(w, player.Clan?.Info ?? new ClanInfo()); });
            }
            else if (kind == ClanKind && ordinal == 2 && _clans.TryGetValue(id, out var profiled))
                SendProfile(connection, 3, 2491697373u, id, w => BlockSerializationUtils.WriteAll(_clanSerialization, profiled.Model, w));
            else if (kind == ClanWarKind && _wars.TryGetValue(id, out var war))
                SendProfile(connection, 5, 3360539980u, id, w => BlockSerializationUtils.WriteAll(_warSerialization, war, w));
            else if (kind == UserKind && player?.User != null)
                InfoIo.WriteUserInfo(writer, player.User.CreateInfo());
            else if (kind == ClanKind && _clans.TryGetValue(id, out var clan))
                InfoIo.WriteClanInfo(writer, clan.Info);
            // An id it doesn't hold is answered with no data, a player's profile too: the client
            // marks it missing.
            if (ordinal == 1 || writer.Position == 0 && kind == UserKind)
                connection.Send(20, 1, 4274225317u, w => { w.Write7BitEncodedInt(kind); w.WriteObjectId(id); w.WriteBytesWithLen(writer.Position > 0 ? writer.MakeData() : null); });
        }

        private static void SendProfile(Connection connection, int ordinal, uint hash, ObjectId id, Action<ByteWriter> profile)
        {
            var writer = new ByteWriter();
            profile(writer);
            connection.Send(20, ordinal, hash, w => { w.WriteObjectId(id); w.WriteBytesWithLen(writer.Data, 0, writer.Position); });
        }

        /// <summary>
        /// League.Get of the league asked for (the call's object: its type, then the country or
        /// the league): the players it holds, or those of that league, by rating, or its clans by
        /// rating, or those in wars by war rating, in this round's league.
        /// </summary>
        private void League(Connection connection, ObjectId asked, ByteReader reader)
        {
            var serial = reader.Read7BitEncodedInt();
            var type = (LeagueType)asked.Hi;
            var league = new League(_leagueSerialization, int.MaxValue, false);
            league.ChangeRound(BelriNex.Model.League.CalcRound(DateTime.UtcNow));
            var members = type == LeagueType.ClanTop ? _clans.Values.Select(c => new LeagueMember(c.Id, c.Model.Rating, 0, 0))
                : type == LeagueType.ClanWarTop ? _clans.Values.Where(c => c.Model.Options.War).Select(c => new LeagueMember(c.Id, c.Model.War.ClanWarRating, 0, 0))
                : Players.Values.Where(p => p.User != null && (type != LeagueType.Regular || (((long)p.User.League << 32) ^ p.User.LeagueIndex) == asked.Lo))
                    .Select(p => new LeagueMember(p.Id, p.User.Rating, 0, 0));
            foreach (var member in members)
                league.Update(member);
            var writer = new ByteWriter();
            BlockSerializationUtils.WriteAll(_leagueSerialization, league, writer);
            connection.Send(22, 1, 937806655u, w => { w.Write7BitEncodedInt(serial); w.WriteBytesWithLen(writer.Data, 0, writer.Position); });
        }
    }
}
