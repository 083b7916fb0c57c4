/*
 * Clan shield in clan war views. Init fills the name, icon, league and rating from a ClanInfo and
 * keeps a click callback. Alpha fades the panel through its CanvasGroup. OnButtonClick closes
 * ClanMemberMenuLayer and then hands this panel to the callback.
 */
using System;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    using ClanInfo = Model.Clan.ClanInfo;

    public class ClanShieldPanel : MonoBehaviour
    {
        const float ScaleUpDuration = 0.6f;
        const float ScaleUpValue = 0.2f;

        public TextMeshProUGUI Name;
        public TextMeshProUGUI Rating;
        public Image Icon;
        public ClanLeagueIcon LeagueIcon;
        public GameObject Shine;

        private CanvasGroup _alphaGroup;

        private Action<ClanShieldPanel> _onClick;

        public void Awake()
        {
            _alphaGroup = GetComponent<CanvasGroup>();
        }

        public void Init(ClanInfo clanInfo, int rating, Action<ClanShieldPanel> onClick)
        {
            _onClick = onClick;
            // With a null clanInfo only the callback is replaced; the labels keep their previous
            // values.
            if (clanInfo != null)
            {
                ClanIconHelper.SetImage(Icon, clanInfo.Icon);
                // The league icon is hidden for league 0 or less, so a previous clan's league does
                // not remain.
                if (clanInfo.League > 0)
                {
                    LeagueIcon.Set(clanInfo.League);
                    LeagueIcon.gameObject.SetActive(true);
                }
                else
                {
                    LeagueIcon.gameObject.SetActive(false);
                }

                Name.text = clanInfo.Name;
                Rating.text = rating.ToString();
            }
        }

        public float Alpha
        {
            get
            {
                return _alphaGroup.alpha;
            }

            // The setter looks up the CanvasGroup itself when Awake has not run yet; the getter
            // relies on Awake's lookup.
            set
            {
                if (_alphaGroup == null)
                {
                    _alphaGroup = GetComponent<CanvasGroup>();
                }
                _alphaGroup.alpha = value;
            }
        }

        public void OnButtonClick()
        {
            ClanMemberMenuLayer.Close();
            if (_onClick != null)
            {
                _onClick(this);
            }
        }
    }
}
