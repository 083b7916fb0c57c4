/*
 * Dto struct carrying a clan-war defence snapshot: reserve units, points and the defending clan
 * id. ToString formats the unit array through Output.Enumerable.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Clan
{
    [Dto]
    public struct WarDefenceData
    {
        public Weapon[] ReserveUnits;
        public int Points;
        public ObjectId DefenderClanId;

        public override string ToString()
        {
            return string.Format(
                "WarDefenceData: Points {0}, DefenderClan {1}, Units {2}",
                Points,
                DefenderClanId,
                Output.Enumerable(ReserveUnits));
        }
    }
}
