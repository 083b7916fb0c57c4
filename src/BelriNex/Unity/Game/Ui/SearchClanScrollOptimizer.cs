using System.Collections.Generic;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Ui.Scroll;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Clans found by a search, in the order found, each with its number of members.
    /// </summary>
    public class SearchClanScrollOptimizer : LeaderboardScrollOptimizer
    {
        public void SetItems(IList<ClanInfo> clans)
        {
            var contents = new List<LeaderboardItemContent>();
            if (clans != null)
            {
                for (int i = 0; i < clans.Count; i++)
                    contents.Add(new LeaderboardItemContent(RowSize, clans[i].Id, true, i + 1, clans[i].Members, clans[i].League));
            }
            ItemIdToScroll = -1;
            SetContent(contents);
        }
    }
}
