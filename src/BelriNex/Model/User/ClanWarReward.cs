/*
 * Plain data record of a clan war result: the reward resources, the clan and war ids, rating, war
 * place, and league and place before and after, with a ToString that lists them.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class ClanWarReward
    {
        public Resources Reward;
        public ObjectId Clan;
        public int Rating;
        public int WarPlace;
        public int OldLeague;
        public int OldPlace;
        public int NewLeague;
        public int NewPlace;
        public ObjectId WarId;

        public override string ToString()
        {
            return string.Format("Reward: {0}, warplace {6}, rating {7}, clan {1}, old league {2}, new league {3}, old place {4}, new place {5}, war {8}", Reward, Clan, OldLeague, NewLeague, OldPlace, NewPlace, WarPlace, Rating, WarId);
        }
    }
}
