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
        private const int UserKind = 1, ClanKind = 2;
        private readonly LeagueSerialization _leagueSerialization = new LeagueSerialization(LogFactory, true, false);

        /// <summary>
        /// GetInfo (1), Profile (2) of a player, RecommendedClans (3) and FindClans (4).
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
            else if (kind == UserKind && player?.User != null)
                InfoIo.WriteUserInfo(writer, player.User.CreateInfo());
            else if (kind == ClanKind && _clans.TryGetValue(id, out var clan))
                InfoIo.WriteClanInfo(writer, clan.Info);
            // An id it doesn't hold is answered with no data, a player's profile too: the client
            // marks it missing.
            if (ordinal == 1 || writer.Position == 0 && kind == UserKind)
                connection.Send(20, 1, 4274225317u, w => { w.Write7BitEncodedInt(kind); w.WriteObjectId(id); w.WriteBytesWithLen(writer.Position > 0 ? writer.MakeData() : null); });
        }

        /// <summary>
        /// League.Get: every player it holds, by rating, in this round's league.
        /// </summary>
        private void League(Connection connection, ByteReader reader)
        {
            var serial = reader.Read7BitEncodedInt();
            var league = new League(_leagueSerialization, int.MaxValue, false);
            league.ChangeRound(BelriNex.Model.League.CalcRound(DateTime.UtcNow));
            foreach (var player in Players.Values.Where(p => p.User != null))
                league.Update(new LeagueMember(player.Id, player.User.Rating, 0, 0));
            var writer = new ByteWriter();
            BlockSerializationUtils.WriteAll(_leagueSerialization, league, writer);
            connection.Send(22, 1, 937806655u, w => { w.Write7BitEncodedInt(serial); w.WriteBytesWithLen(writer.Data, 0, writer.Position); });
        }
    }
}
