/*
 * Fills one leaderboard row from its content and, when the row is clicked, opens the matching
 * player or clan info panel.
 */
using BelriNex.Unity.Game.Ui.ClanWar;
using TMPro;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    /// <summary>
    /// Ranking row: the place, then a player's label or a clan's row, and the points.
    /// </summary>
    public class LeaderboardItem : RealScrollItem<LeaderboardItemContent>
    {
        public TextMeshProUGUI Place;
        public UserLabelScript User;
        public ClanWarRewardMemberPanel Clan;
        public TextMeshProUGUI Points;
        public GameObject OwnBackground;

        protected override void ApplyContent()
        {
            Place.text = Content.Place.ToString();
            Points.text = Content.Points.ToStringWithSpaces();
            // Only one of the two labels is active, yet the user label's ClanMember below is set
            // for clan rows too.
            User.gameObject.SetActive(!Content.IsClan);
            Clan.gameObject.SetActive(Content.IsClan);
            if (Content.IsClan)
                Clan.SetClan(Content.Id, Content.Place, Content.League, Content.Points);
            else
                User.SetUser(Content.Id, Content.Clan, null, null);
            User.ClanMember = Content.Member;
            // OwnBackground is optional; when set, it marks the viewer's own row.
            if (OwnBackground != null)
                OwnBackground.SetActive(Content.Own);
        }

        public void OnRowClick()
        {
            // Clan rows open the clan info panel and player rows the profile panel, both for the
            // row's id.
            var panel = Content.IsClan ? Home.PanelType.ClanInfo : Home.PanelType.UserInfoAndSearch;
            Share.PrimaryScenes.InfoAndRatings.Layer.BindPanel(panel, Content.Id);
        }
    }
}
