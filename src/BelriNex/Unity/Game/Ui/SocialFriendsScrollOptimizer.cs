/*
 * Builds leaderboard rows from a friends list and passes them to the base scroll view, replacing
 * whatever it showed before.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game.Ui.Scroll;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// The player's friends, ranked by rating.
    /// </summary>
    public class SocialFriendsScrollOptimizer : LeaderboardScrollOptimizer
    {
        public void SetItems(List<SocialFriendWithUserId> friends)
        {
            var contents = new List<LeaderboardItemContent>();
            if (friends != null)
            {
                for (int i = 0; i < friends.Count; i++)
                    contents.Add(new LeaderboardItemContent(RowSize, friends[i].UserId, false, i + 1, friends[i].Rating));
            }
            ItemIdToScroll = -1;
            SetContent(contents);
        }
    }
}
