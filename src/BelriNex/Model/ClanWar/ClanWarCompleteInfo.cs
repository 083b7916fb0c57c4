/*
 * Dto summarising one clan's result in a war: rating, place, points, country and attacker ids.
 * Reward is created empty, so it is never null after construction.
 */
using Common.Nexus;
using BelriNex.Model.User;

namespace BelriNex.Model.ClanWar
{
    [Dto]
    public class ClanWarCompleteInfo
    {
        public ObjectId Id;
        public int WarRating;
        public int WarPlace;
        public int Points;
        public int Country;
        public ObjectId[] Attackers;
        public ClanWarReward Reward = new ClanWarReward();

        public ClanWarCompleteInfo() { }

        /// <summary>
        /// Attackers and Reward are not included in the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "id {0}, rating {1}, place {2}, points {3}, coutnry {4}",
                Id,
                WarRating,
                WarPlace,
                Points,
                Country);
        }
    }
}
