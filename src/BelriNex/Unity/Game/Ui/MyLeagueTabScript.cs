/*
 * Shows the player's league tab in one of three states: a league-changed notice, a table of league
 * rating thresholds, or the current league with its members. Set chooses the state from Share.User
 * and first hides every child panel, so only the chosen panel stays visible. In the third state
 * Set only issues RequestMyLeague; ShowMyLeague fills that panel from a League once one is
 * supplied, and GetMembers builds the list passed to the scroll optimizer. FillLeaguesLevelsPanel
 * and UnloadImages share the LeagueImages arrays: the first loads sprites into them and the second
 * unloads them again.
 */
using System;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class MyLeagueTabScript : MonoBehaviour
    {
        public GameObject LeagueChangedPanel;
        public GameObject LeaguesLevelsPanel;
        public GameObject MyLeaguePanel;
        public LeagueIcon LeagueIcon;
        public TextMeshProUGUI LeagueName;
        public TextMeshProUGUI BonusGold;
        public TextMeshProUGUI BonusSteam;
        public TextMeshProUGUI MainText;
        public TextMeshProUGUI BronzeLeagueRating;
        public TextMeshProUGUI SilverLeagueRating;
        public TextMeshProUGUI GoldLeagueRating;
        public TextMeshProUGUI SuperLeagueRating; //следующая после золота
        public TextMeshProUGUI ElectricLeagueRating;
        public GameObject BackButton;

        public LeagueIcon MyLeagueIcon;
        public TextMeshProUGUI MyLeagueName;
        public TextMeshProUGUI MyLeagueRange;
        public TextMeshProUGUI SeasonEnds;
        public TextMeshProUGUI MyLeagueBunusGold;
        public TextMeshProUGUI MyLeagueBunusSteam;
        public TextMeshProUGUI NextLeagueName;
        public LeagueIcon NextLeagueIcon;
        public TextMeshProUGUI NextLeagueBonusGold;
        public TextMeshProUGUI NextLeagueBonusSteam;
        public Transform LeaguesPassedContent;
        public GameObject PassedLeaguePrefab;
        public LeaderboardScrollOptimizer MyLeagueScrollOptimizer;
        /// <summary>
        /// Parallel to LeagueImageDecorations: UnloadImages reads LeagueImageDecorations with the
        /// same index, so it needs at least as many entries as this array.
        /// </summary>
        public UnityEngine.UI.Image[] LeagueImages;
        public UnityEngine.UI.Image[] LeagueImageDecorations;

        /// <summary>
        /// Chooses which panel to show. A non-zero league with an unseen change shows the notice;
        /// league 0 shows the thresholds; any other league shows the member list.
        /// </summary>
        public void Set()
        {
            // Every child is hidden first, so each branch only has to switch on its own panel.
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetActive(false);
            }
            // The Max of league 0 is the lowest rating that places a player in a league. It drives
            // the low-rating text below.
            int minRating = Share.ConfigCity.Raid.Leagues[0].Max;
            // An unseen change into league 0 skips this branch and is handled in the next one
            // instead.
            if (Share.User.UnseenLeagueChange && Share.User.League != 0)
            {
                LeagueIcon.SetLeague(Share.User.League);
                string lName = Lang.Instance.TryGetText("League.Name",
                    Share.ConfigCity.Raid.Leagues[Share.User.League].Name);
                LeagueName.text = global::Unity.Localization.LangUtils.Lang("Leaderboard.MyLeague.League", lName);
                // Both reward labels get the same Reward value, formatted with spaces.
                BonusGold.text = BonusSteam.text =
                    TimeUtils.ToStringWithSpaces(Share.ConfigCity.Raid.Leagues[Share.User.League].Reward);

                LeagueChangedPanel.SetActive(true);
                gameObject.SetActive(true);
            }
            else if (Share.User.League == 0)
            {
                // Only this branch reports the change as seen. The notice branch above leaves the
                // flag set.
                if (Share.User.UnseenLeagueChange)
                {
                    Share.Client.SeenLeagueChange(Share.User.League, Share.User.LeagueIndex);
                }
                // Example: with a minimum of 400 and a rating of 350, the low-rating text is shown
                // with 400. At 400 or above, the attack text is shown instead.
                FillLeaguesLevelsPanel(Share.User.Rating < minRating
                    ? global::Unity.Localization.LangUtils.Lang("Leaderboard.MyLeague.LeaguesLevelsLowRating", minRating)
                    : global::Unity.Localization.LangUtils.Lang("Leaderboard.MyLeague.LeaguesLevelsAttackEnemy"));

                BackButton.SetActive(false);
                gameObject.SetActive(true);
            }
            else
            {
                MyLeaguePanel.SetActive(true);
                // The member list is not filled here. ShowMyLeague does that once it receives a
                // League.
                Share.Client.League.RequestMyLeague();
            }
        }

        /// <summary>
        /// Builds at most 100 rows: up to 99 other members, picked at random if there are more,
        /// with the current user last. Example: 150 entries including the user become 149, then 99
        /// after 50 random removals, then 100 once the user is added.
        /// </summary>
        private static System.Collections.Generic.List<LeagueMember> GetMembers(League league)
        {
            var members = System.Linq.Enumerable.ToList(league);
            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            // Every entry with the user's Id is removed, not just the first.
            for (int i = league.Count - 1; i >= 0; i--)
            {
                LeagueMember member = members[i];
                if (member.Id == Share.User.Id)
                {
                    members.RemoveAt(i);
                }
            }
            while (members.Count > 99)
            {
                members.RemoveAt(UnityEngine.Random.Range(0, members.Count));
            }
            var u = Share.User;
            int attackVictories = (int)u.Statistics[StatisticId.AttackVictories];
            int defenceVictories = (int)u.Statistics[StatisticId.DefenceVictories];
            // The user's row is rebuilt from live rating and statistics rather than taken from the
            // league data.
            members.Add(new LeagueMember(u.Id, u.Rating, attackVictories, defenceVictories));
            return members;
        }

        /// <summary>
        /// Expects Share.User.League to be at least 1, because the range reads the league one below
        /// it. Set only calls RequestMyLeague in that case.
        /// </summary>
        public void ShowMyLeague(League league)
        {
            int myLeagueIndex = Share.User.League;
            // Clamped to the last configured league, so in the top league the next league is the
            // current one.
            int nextLeagueIndex = Math.Min(Share.User.League + 1, Share.ConfigCity.Raid.Leagues.Length - 1);

            MyLeagueIcon.SetLeague(myLeagueIndex);
            MyLeagueName.text = Lang.Instance.TryGetText("League.Name",
                Share.ConfigCity.Raid.Leagues[myLeagueIndex].Name);
            // The range runs from the previous league's Max to this league's Max. Example: Max
            // values of 800 and 1200 show "800 - 1200".
            MyLeagueRange.text = string.Format("{0} - {1}",
                Share.ConfigCity.Raid.Leagues[myLeagueIndex - 1].Max,
                Share.ConfigCity.Raid.Leagues[myLeagueIndex].Max);
            // The remaining time is the season end, computed from the city's Now, minus the real
            // UTC time.
            SeasonEnds.text = global::Unity.Localization.LangUtils.Lang("Leaderboard.MyLeague.SeasonEnds",
                (League.SeasonEnd(Share.City.Now) - DateTime.UtcNow).ToUiString(null, false, true));
            MyLeagueBunusGold.text = MyLeagueBunusSteam.text =
                TimeUtils.ToStringWithSpaces(Share.ConfigCity.Raid.Leagues[myLeagueIndex].Reward);

            NextLeagueIcon.SetLeague(nextLeagueIndex);
            NextLeagueName.text = Lang.Instance.TryGetText("League.Name",
                Share.ConfigCity.Raid.Leagues[nextLeagueIndex].Name);
            NextLeagueBonusGold.text = NextLeagueBonusSteam.text =
                TimeUtils.ToStringWithSpaces(Share.ConfigCity.Raid.Leagues[nextLeagueIndex].Reward);

            // Existing rows are hidden and reused before new ones are created. Rows left over from
            // a higher league stay hidden.
            int childCount = LeaguesPassedContent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                LeaguesPassedContent.GetChild(i).gameObject.SetActive(false);
            }
            // Lists the passed leagues from the most recent one down to league 1; league 0 is
            // never listed. Example: in league 4, league 3 goes to child 0, league 2 to child 1
            // and league 1 to child 2.
            for (int i = myLeagueIndex - 1; i > 0; i--)
            {
                int childIndex = myLeagueIndex - i - 1;
                GameObject passedLeague;
                if (childIndex < childCount)
                {
                    passedLeague = LeaguesPassedContent.GetChild(childIndex).gameObject;
                    passedLeague.SetActive(true);
                }
                else
                {
                    // childIndex grows by one on each pass, so a newly parented instance lands at
                    // exactly that index.
                    passedLeague = Instantiate(PassedLeaguePrefab);
                    passedLeague.transform.SetParent(LeaguesPassedContent);
                    passedLeague.transform.localScale = Vector3.one;
                }
                passedLeague.FindRecursive("LeagueName").GetComponent<TextMeshProUGUI>().text =
                    Lang.Instance.TryGetText("League.Name", Share.ConfigCity.Raid.Leagues[i].Name);
                passedLeague.FindComponentRecursive<LeagueIcon>().SetLeague(i);
            }

            // The members are shown as a regular league in the scroll view.
            MyLeagueScrollOptimizer.SetItems(GetMembers(league), LeagueType.Regular);
        }

        public void OnLeagueChangedOk()
        {
            Share.PrimaryScenes.InfoAndRatings.Layer.BindPanel(Home.PanelType.Leaderboard, global::Common.Nexus.ObjectId.None, true);
        }

        public void OnInfoButtonClick()
        {
            MyLeaguePanel.SetActive(false);
            FillLeaguesLevelsPanel(global::Unity.Localization.LangUtils.Lang("Leaderboard.MyLeague.LeaguesLevelsInfo"));
            BackButton.SetActive(true);
        }

        public void OnLeaguesLevelsBackButton()
        {
            MyLeaguePanel.SetActive(true);
            LeaguesLevelsPanel.SetActive(false);
        }

        /// <summary>
        /// Fill panel data and start loading images
        /// </summary>
        /// <param name="mainPanelText"></param>
        private void FillLeaguesLevelsPanel(string mainPanelText)
        {
            // Reads fixed entries 0, 3, 6, 9 and 12, so the configuration must hold at least 13
            // leagues.
            BronzeLeagueRating.text = string.Format("{0}+", Share.ConfigCity.Raid.Leagues[0].Max);
            SilverLeagueRating.text = string.Format("{0}+", Share.ConfigCity.Raid.Leagues[3].Max);
            GoldLeagueRating.text = string.Format("{0}+", Share.ConfigCity.Raid.Leagues[6].Max);
            SuperLeagueRating.text = string.Format("{0}+", Share.ConfigCity.Raid.Leagues[9].Max);
            ElectricLeagueRating.text = string.Format("{0}+", Share.ConfigCity.Raid.Leagues[12].Max);

            // The panel is switched on only in the load callback, after the league images are
            // loaded. MainText is set right away.
            Share.ImageManager.SyncLoadLeagueIconImages(LeagueImages, LeagueImageDecorations, 1, () =>
            {
                LeaguesLevelsPanel.SetActive(true);
            });

            MainText.text = mainPanelText;
        }

        /// <summary>
        /// Hides the thresholds panel and releases the sprites that FillLeaguesLevelsPanel loaded.
        /// </summary>
        public void UnloadImages()
        {
            LeaguesLevelsPanel.SetActive(false);
            for (int i = 0; i < LeagueImages.Length; i++)
            {
                // A copy of the loop variable is needed because a C# for-loop shares one variable
                // across iterations. Without it, every callback would see the final index and go
                // out of range.
                var i1 = i;
                // After unloading, the callback puts back the built-in icon LeagueIcons[i + 1], so
                // image 0 gets icon 1.
                Share.ImageManager.UnloadSpriteFromImage(LeagueImages[i], false, true, 0f,
                    () => LeagueImages[i1].sprite = Share.PrefabLinks.UiLinks.Sprites.LeagueIcons[i1 + 1]);
                Share.ImageManager.UnloadSpriteFromImage(LeagueImageDecorations[i], false, transform);
            }
        }
    }
}
