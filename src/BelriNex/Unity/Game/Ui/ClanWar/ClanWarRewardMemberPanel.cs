/*
 * Shows one line of a clan war reward or rating list, for either a clan or a single user. SetClan
 * or SetUser clears the line, stores place, league, points and the background flag, and registers
 * the id with UserLabelUpdater, passing the previous id. The fill itself happens later in
 * ShowInfo, when the updater delivers a UserInfo and ClanInfo pair. Every widget is null-checked,
 * so prefabs that omit some of them still work.
 */
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    public class ClanWarRewardMemberPanel : MonoBehaviour, IUserLabel
    {
        public TextMeshProUGUI Place1;
        public TextMeshProUGUI Place3;
        public TextMeshProUGUI Name;
        public GameObject ClanBlock;
        public Image ClanIcon;
        public ClanLeagueIcon League;
        public TextMeshProUGUI Points;
        public GameObject Background;

        /// <summary>
        /// These fields carry values from SetClan or SetUser into the later fill, because the name
        /// and icon arrive only once the info is loaded.
        /// </summary>
        private int _league;
        private int _points;
        private bool _background;

        private global::Common.Nexus.ObjectId _clanId;
        private global::Common.Nexus.ObjectId _userId;

        /// <summary>
        /// Hides the optional blocks and empties the text, so a reused line shows nothing until its
        /// info arrives. It does not touch the stored ids.
        /// </summary>
        public void Reset()
        {
            if (Background != null)
            {
                Background.SetActive(false);
            }
            if (ClanBlock != null)
            {
                ClanBlock.SetActive(false);
            }
            if (League != null)
            {
                League.gameObject.SetActive(false);
            }
            if (Name != null)
            {
                Name.text = string.Empty;
            }
            if (Points != null)
            {
                Points.text = string.Empty;
            }

            _league = 0;
            _points = 0;
            _background = false;
        }

        public void SetClan(global::Common.Nexus.ObjectId id, int place, int league, int points, bool background = false)
        {
            Reset();

            _league = league;
            _points = points;
            _background = background;

            // Place labels are switched only when both exist; a place below 3 uses Place1 and any
            // other uses Place3. For example, place 2 shows in Place1 and place 3 in Place3.
            if (Place1 != null && Place3 != null)
            {
                if (place < 3)
                {
                    Place3.gameObject.SetActive(false);
                    Place1.gameObject.SetActive(true);
                    Place1.text = place.ToString();
                }
                else
                {
                    Place1.gameObject.SetActive(false);
                    Place3.gameObject.SetActive(true);
                    Place3.text = place.ToString();
                }
            }

            // The previous id is handed over so the updater can move this label from the old clan
            // to the new one. The user id is cleared so ShowInfo treats the line as a clan line.
            var prevClanId = _clanId;
            _clanId = id;
            _userId = global::Common.Nexus.ObjectId.None;

            UserLabelUpdater.Instance.RegisterClan(_clanId, this, prevClanId);
        }

        private void DoFillClan(Model.Clan.ClanInfo info)
        {
            if (ClanIcon != null)
            {
                ClanIconHelper.SetImage(ClanIcon, info.Icon, false);
            }

            // A league of 0 or less keeps the league icon hidden, as Reset left it.
            if (League != null && _league > 0)
            {
                League.gameObject.SetActive(true);
                League.Set(_league);
            }

            if (Name != null)
            {
                Name.text = info.Name;
            }

            if (Points != null)
            {
                Points.text = _points.ToStringWithSpaces();
            }

            if (ClanBlock != null)
            {
                ClanBlock.SetActive(true);
            }

            // The background shows only after info has been filled, never on the empty line.
            if (_background && Background != null)
            {
                Background.SetActive(true);
            }
        }

        public void SetUser(global::Common.Nexus.ObjectId id, int points, bool background = false)
        {
            Reset();

            _points = points;
            _background = background;
            
            // Mirrors SetClan: the clan id is cleared so only a matching user reply fills the
            // line.
            global::Common.Nexus.ObjectId prevUserId = _userId;
            _userId = id;
            _clanId = global::Common.Nexus.ObjectId.None;

            UserLabelUpdater.Instance.Register(_userId, this, prevUserId);
        }

        public void DoFillUser(Model.Types.UserInfo info)
        {
            if (Name != null)
            {
                // A user with an empty name is shown by the string form of the id.
                Name.text = !string.IsNullOrEmpty(info.Name) ? info.Name : info.Id.ToString();
            }

            if (Points != null)
            {
                Points.text = _points.ToStringWithSpaces();
            }

            if (_background && Background != null)
            {
                Background.SetActive(true);
            }
        }

        public void ShowInfo(Model.Types.UserInfo userInfo, Model.Clan.ClanInfo info)
        {
            // Only the info that matches the current id is applied, so a reply that arrives late
            // for an id set earlier is ignored. Clan lines are checked before user lines.
            if (_clanId.Valid && _clanId == info.Id)
            {
                DoFillClan(info);
            }
            else if (_userId.Valid && userInfo.Id == _userId)
            {
                DoFillUser(userInfo);
            }
        }
    }
}
