/*
 * Turns a clan's member list into leaderboard rows ranked from 1 by rating, then hands them to the
 * base list keyed by the clan id.
 */
using System.Collections.Generic;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Ui.Scroll;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// A clan's members, best rating first; a clan shown again keeps its scroll position.
    /// </summary>
    public class ClanMembersScrollOptimizer : LeaderboardScrollOptimizer
    {
        public void SetItems(ObjectId clanId, List<ClanMember> members)
        {
            // Sorts a copy so the caller's list keeps its order; a null list gives an empty board.
            var sorted = members != null ? new List<ClanMember>(members) : new List<ClanMember>();
            // Sorts in descending order. List.Sort is not stable, so members with equal ratings
            // can appear in any order.
            sorted.Sort((a, b) => b.Rating.CompareTo(a.Rating));
            var contents = new List<LeaderboardItemContent>();
            for (int i = 0; i < sorted.Count; i++)
                contents.Add(new LeaderboardItemContent(RowSize, clanId, sorted[i], i + 1));
            // Set to -1 before SetContent, as the journal list does when nothing is unread.
            ItemIdToScroll = -1;
            SetContent(contents, clanId.ToString());
        }
    }
}
