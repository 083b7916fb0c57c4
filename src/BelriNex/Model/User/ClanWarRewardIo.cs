/*
 * Reads and writes ClanWarReward in a versioned binary layout of 7-bit encoded integers, object
 * ids and resources. The writer always emits version 11, and a missing reward is stored as a war
 * place of 0 and read back as null.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public static class ClanWarRewardIo
    {
        public static ClanWarReward ReadClanWarReward(this ByteReader data)
        {
            var version = data.Read7BitEncodedInt();
            // Below version 10 the leading integer is itself the war place, with no separate
            // version; e.g. a leading 3 means war place 3, and no war id or rating follow.
            var warPlace = version < 10 ? version : data.Read7BitEncodedInt();
            if (warPlace != 0)
            {
                var newPlace = data.Read7BitEncodedInt();
                var oldPlace = data.Read7BitEncodedInt();
                var newLeague = data.Read7BitEncodedInt();
                var oldLeague = data.Read7BitEncodedInt();
                var clan = data.ReadObjectId();
                var reward = data.ReadResources();
                // The war id exists from version 10 and the rating from version 11; older data
                // gets the default id and a rating of 0.
                var warId = version < 10 ? default(ObjectId) : data.ReadObjectId();
                var rating = version < 11 ? 0 : data.Read7BitEncodedInt();
                return new ClanWarReward{Clan = clan, NewLeague = newLeague, NewPlace = newPlace, OldLeague = oldLeague, OldPlace = oldPlace, WarPlace = warPlace, Reward = reward, WarId = warId, Rating = rating};
            }
            return null;
        }
        
        public static void WriteClanWarReward(this ByteWriter data, ClanWarReward value)
        {
            data.Write7BitEncodedInt(11);
            if (value == null || value.WarPlace == 0)
            {
                data.Write7BitEncodedInt(0);
            }
            else
            {
                // Field order must match ReadClanWarReward exactly: war place, new then old place,
                // new then old league, clan, reward, war id, rating.
                data.Write7BitEncodedInt(value.WarPlace);
                data.Write7BitEncodedInt(value.NewPlace);
                data.Write7BitEncodedInt(value.OldPlace);
                data.Write7BitEncodedInt(value.NewLeague);
                data.Write7BitEncodedInt(value.OldLeague);
                data.WriteObjectId(value.Clan);
                data.WriteResources(value.Reward);
                data.WriteObjectId(value.WarId);
                data.Write7BitEncodedInt(value.Rating);
            }
        }
        
        public static object RenderClanWarReward(this ClanWarReward member)
        {
            var rendered = new Dictionary<string, object>
            {
            };
            return rendered;
        }

        public static ClanWarReward ParseClanWarReward(this object input)
        {
            return new ClanWarReward();
        }
    }
}
