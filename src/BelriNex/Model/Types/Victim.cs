/*
 * Victim describes a possible attack target as a DTO whose fields are grouped under Version
 * attributes running from 1 to 11. Rich and ResourcesNow estimate the target's gold and steam at a
 * given moment from a stored snapshot plus hourly production. VictimIo writes a short fixed-width
 * summary of a few of these fields.
 */
#region
using System;
using Common.Nexus;
using Model.Types;

#endregion

namespace BelriNex.Model.Types
{
    [Dto]
    public class Victim
    {
        [Version(1, 0)]
        public ObjectId Id;

        public int Rating;
        public DateTime Time;
        public bool RichGold;
        public bool RichSteam;

        [Version(2, 0)]
        public int HqLevel;

        /// <summary>
        /// A bitmask kept in a byte and tested through Has.
        /// </summary>
        [Version(3, 0)]
        public byte HasDefenceFlags;

        [Version(4, 0)]
        public int Level;

        [Version(5, 0)]
        public DateTime Shield;

        [Version(6, 0)]
        public int BotAttackRating;

        [Version(7, 0)]
        public ObjectId Clan;

        [Version(8, 0)]
        public long OnlineHours;

        [Version(9, 0)]
        public int Country;

        public int Language;
        public int GoldNow;
        public int GoldMax;
        public int SteamNow;
        public int SteamMax;
        public int Production;
        public DateTime ResourcesTime;

        [Version(10, 0)]
        public int GoldStorage;

        [Version(10, 0)]
        public int SteamStorage;

        public int AntiBotDefenceQuality;

        [Version(11, 0)]
        public int TowersSumLevel;

        public Victim()
        {
        }

        public bool Has(HasDefenceFlags flags)
        {
            // Returns true when any of the requested bits is set, not only when all are. Asking
            // for two flags at once succeeds if either one is present.
            return (HasDefenceFlags & (int) flags) != 0;
        }

        public bool Rich(int limit, DateTime now)
        {
            // The stored rich flags decide the answer before any production estimate is computed.
            if (RichGold || RichSteam)
                return true;
            int gold;
            int steam;
            ResourcesNow(now, out gold, out steam);
            // Strictly above the limit: a victim holding exactly limit gold and limit steam is not
            // rich.
            return gold > limit || steam > limit;
        }

        public void ResourcesNow(DateTime now, out int gold, out int steam)
        {
            gold = GoldNow;
            steam = SteamNow;
            // When now is at or before ResourcesTime, no production is added, but the caps below
            // still apply.
            if (now > ResourcesTime)
            {
                var elapsedhours = (now - ResourcesTime).TotalHours;
                if (elapsedhours < 0) elapsedhours = 0;
                // Accrual stops after 250 hours. With Production 40 and 300 hours elapsed, 250 ×
                // 40 = 10000 is added to both gold and steam before capping.
                if (elapsedhours > 250) elapsedhours = 250;
                // The cast truncates, so 1.5 hours at 3 per hour adds 4, not 4.5; gold and steam
                // grow by the same amount.
                var produced = (int) (elapsedhours * Production);
                gold += produced;
                steam += produced;
            }

            // The caps also trim a snapshot whose GoldNow or SteamNow already exceeds the maximum.
            if (gold > GoldMax) gold = GoldMax;
            if (steam > SteamMax) steam = SteamMax;
        }
    }

    public static class VictimIo
    {
        public static void WriteVictimStat(this ByteWriter writer, Victim value)
        {
            // Fixed-width layout with no version tag: a 64-bit id followed by six 32-bit ints. The
            // booleans are written as 1 or 0 and the flag byte is widened to an int.
            writer.WriteInt64(value.Id.Value);
            writer.WriteInt32(value.Rating);
            writer.WriteInt32(value.RichGold ? 1 : 0);
            writer.WriteInt32(value.RichSteam ? 1 : 0);
            writer.WriteInt32(value.HqLevel);
            writer.WriteInt32(value.HasDefenceFlags);
            writer.WriteInt32(value.Level);
        }
    }
}
