/*
 * Shows one clan war at a time, either the current war or a past one, with clans in rating order
 * and the members of a selected clan. A signed index picks the war: 0 is the current war, and
 * negative values walk back through the past wars that the client utilities load. UpdateWar
 * resolves that index to a war and its clan infos, fills the clan slots through SetWar, then
 * refreshes the selection, the arrow buttons and the date text. Selection is held as a clan id, so
 * it carries over when the shown war changes.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar
{
    using System;
    using BelriNex.Unity.Game.Common;
    using global::Common.Nexus;
    using static global::BelriNex.Model.User.Layout;
    using Model.ClanWar;
    using Model.Config;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using global::Unity.Localization;
    using global::Unity.Utils;

    public class ClanWarsRatingsPanel : MonoBehaviour
    {
        public TextMeshProUGUI DateText;
        public GameObject NoWarsRoot;
        public GameObject WarInfoRoot;
        public GameObject RatingRoot;
        public ClanWithRating[] Clans;
        public GameObject LeftButton;
        public GameObject RightButton;
        public GameObject MemberPrefab;
        public Transform MembersContent;
        public ClanWarMembersScrollOptimizer Scroll;

        /// <summary>
        /// 0 means the current war. A negative value n maps to PastWarsInfos[PastWarsCount + n], so
        /// -1 is the last entry and -PastWarsCount is the first.
        /// </summary>
        private int _warId;
        private ClanInWarInfo[] _clanInfos;
        private ClanWar _currentWar;
        private ClanWar _selectedWar;
        private ObjectId _selectedClan;

        public void Init()
        {
            for (int i = 0; i < Clans.Length; i++)
                Clans[i].ChangeSelectState(false);
            SelectClan(ObjectId.None);

            UpdateButtons();

            // Without a known current war, the view starts at index -1 instead.
            _warId = _currentWar != null ? 0 : -1;

            // UpdateWar runs at once with whatever is already cached. If it found a war, finishing
            // the past-war load only refreshes the arrows; otherwise UpdateWar is tried again
            // after the load.
            Action onLoad = UpdateWar(true)
                ? (Action)UpdateButtons
                : () => UpdateWar();
            ClanWarClientUtils.LoadPastWars(onLoad);
        }

        public void UpdateCurrentWar(ClanWar war)
        {
            // When a new war replaces the one being viewed, or none does, the old current war becomes
            // the newest past war. Stepping the index back keeps the old war on screen.
            if (_warId == 0 && _currentWar != null && (war == null || _currentWar.Id != war.Id))
                _warId--;

            _currentWar = war;
            if (_warId == 0)
                UpdateWar(false);
            else
                UpdateButtons();
        }

        private void SetWar(ClanWar war, ClanInWarInfo[] infos)
        {
            _selectedWar = war;
            _clanInfos = infos;

			Config config = Share.ConfigCity;

            // Clans with no fights fill slots from the end of Clans, in infos order. With 4
            // participants and one such clan, that clan goes to Clans[3].
            int noFights = 0;
            int prevRanking = war.Info.Participants.Length;
            for (int i = 0; i < infos.Length; i++)
            {
                ClanInWarInfo info = infos[i];
                if (info.TotalFights == 0)
                {
                    Clans[prevRanking - noFights - 1].Set(info.ClanId, ClanWarClientUtils.GetLeagueForWar(war, info), SelectClan);
                    ++noFights;
                }
            }
            int prevRating = 0;
            int curRanking = war.Info.Participants.Length;
            int noRating = 0;
            // Walks infos from the end. Each rated clan goes to slot i minus the zero-fight clans
            // before it, which packs the rated clans at the front. A rating equal to the one just
            // processed reuses its rank. Example with 4 participants, ratings 50, 30, 30 and a
            // zero-fight clan last: i=2 gets rank 3, i=1 keeps rank 3, and i=0 gets rank 1.
            for (int i = war.Info.Participants.Length - 1; i >= 0; i--)
            {
                ClanInWarInfo info = infos[i];
                if (info.TotalFights == 0)
                {
                    ++noRating;
                }
                else
                {
                    int rating = info.TotalRating;
                    int ranking = rating != prevRating ? i - noFights + noRating + 1 : curRanking;

                    int league = ClanWarClientUtils.GetLeagueForWar(war, info);
                    int myLeague = ClanWarClientUtils.GetMyLeagueForWar(war);

					// The reward for each rank is looked up with the user's own league, not with
					// the league of the listed clan.
					int reward = config.Raid.GetClanWarReward(myLeague, ranking).Key;
                    Clans[i - noFights + noRating].Set(ranking, info.ClanId, league, rating, reward, SelectClan);
                    prevRating = rating;
                    curRanking = ranking;
                }
            }
        }

        public void SelectClan(ObjectId clanId)
        {
            // _clanInfos is only assigned in SetWar, so nothing is listed until a war has been
            // shown.
            if (_clanInfos == null) return;
            _selectedClan = clanId;
            var info = _clanInfos.FirstOrDefault((c) => c.ClanId == clanId);
            // A clan missing from the infos passes a null member list. The last argument joins the
            // war index and the clan id into one string.
            Scroll.SetItems(_selectedWar, clanId, info == null ? null : info.MemberInfos.Values.ToList(), _warId + "." + clanId);

            for (int i = 0; i < Clans.Length; i++)
                Clans[i].ChangeSelectState(Clans[i].Clan == clanId);
        }

        public void OnLeft()
        {
            // Stops once the index reaches the oldest loaded past war.
            if (-_warId >= ClanWarClientUtils.PastWarsCount) return;
            _warId--;
            UpdateWar();
        }

        public void OnRight()
        {
            // Index 0, the current war, is the right-hand limit.
            if (_warId >= 0) return;
            _warId++;
            UpdateWar();
        }

        private bool UpdateWar(bool updateSelection = true)
        {
            // Without updateSelection the previous selection is kept; UpdateCurrentWar uses this
            // when it refreshes the shown war.
            if (updateSelection) _selectedClan = Share.User.Clan;
            ClanWar mainWar;
            ClanInWarInfo[] warInfos;
            if (_warId == 0)
            {
                mainWar = _currentWar;
                warInfos = ClanWarClientUtils.TodayWarInfos;
            }
            else if (ClanWarClientUtils.PastWarsInfos != null && -_warId <= ClanWarClientUtils.PastWarsCount)
            {
                // Example: with 5 past wars, _warId -1 reads index 4 and -5 reads index 0.
                int index = ClanWarClientUtils.PastWarsCount + _warId;
                var item = ClanWarClientUtils.PastWarsInfos[index];
                mainWar = item.Key;
                warInfos = item.Value;
            }
            else
            {
                // Reached when past wars are not loaded yet or the index is outside them; the war
                // and rating roots are then hidden.
                mainWar = null;
                warInfos = null;
            }
            var hasWar = mainWar != null;
            if (hasWar) SetWar(mainWar, warInfos);
            // The no-wars notice depends on the client clan having any current or past war, not on
            // whether this index resolved to a war.
            bool hasClanWars = Share.Client != null && Share.Client.Clan != null &&
                (Share.Client.Clan.War.Id.Valid || Share.Client.Clan.War.PastWars.Count > 0);
            NoWarsRoot.SetActive(!hasClanWars);
            WarInfoRoot.SetActive(hasWar);
            RatingRoot.SetActive(hasWar);
            SelectClan(_selectedClan); // update list.
            UpdateButtons();
            UpdateDateText(mainWar);
            return hasWar;
        }
        
        private void UpdateButtons()
        {
			LeftButton.SetActive(_warId > -ClanWarClientUtils.PastWarsCount);
            // The right arrow shows while a newer past war exists, or at -1 when there is a
            // current war to go back to.
            RightButton.SetActive(_warId < -1 || (_warId == -1 && _currentWar != null));
        }

        private void UpdateDateText(ClanWar war)
        {
            if (war != null)
            {
                if (_currentWar != null && war.Id == _currentWar.Id)
                {
                    DateText.text = "ClanWar.CurrentWar".Lang();
                }
                else
                {
                    // Past wars show a short date taken 12 hours before the end time, formatted
                    // with the app culture.
                    var date = war.Info.End - TimeSpan.FromHours(12);
                    DateText.text = date.ToString("d", CultureUtils.CultureInfo);
                }
            }
            else
            {
                DateText.text = string.Empty;
            }
        }

        public void Close()
        {
        }
    }
}
