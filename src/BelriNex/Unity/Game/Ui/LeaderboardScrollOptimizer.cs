/*
 * Turns league members into leaderboard rows, numbering places from 1 in list order, and hands
 * them to the shared vertical scroll list under the league type's name, so reopening the same
 * league keeps its scroll position.
 */
using System.Collections.Generic;
using BelriNex.Model;
using BelriNex.Unity.Game.Ui.Scroll;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Ranking list, in the order given, first place on top.
    /// </summary>
    public class LeaderboardScrollOptimizer : VerticalScrollOptimizer<LeaderboardItemContent, LeaderboardItem>
    {
        public GameObject Prefab;
        public Vector2 RawSize = new Vector2(707f, 100f);

        public void SetItems(List<LeagueMember> members, LeagueType type)
        {
            // Clan and clan war tops list clans; every other league type lists players.
            var isClan = type == LeagueType.ClanTop || type == LeagueType.ClanWarTop;
            var contents = new List<LeaderboardItemContent>();
            ItemIdToScroll = -1;
            if (members != null)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    var content = new LeaderboardItemContent(RowSize, members[i].Id, isClan, i + 1, members[i].Rating);
                    // If several rows are the viewer's own, the last one becomes the scroll
                    // target; with none the list opens at the top.
                    if (content.Own)
                        ItemIdToScroll = i;
                    contents.Add(content);
                }
            }
            SetContent(contents, type.ToString());
        }

        protected Vector2 RowSize
        {
            get { return Prefab != null ? ItemSize(Prefab, RawSize) : RawSize; }
        }

        protected override LeaderboardItem GetNewEntry()
        {
            return GetNewEntry(Prefab, 4);
        }
    }
}
