/*
 * Clan label for clan war views, showing the icon, name, a division icon and the division level
 * text. Set records the clan and level and registers with UserLabelUpdater, which passes the
 * ClanInfo back through the IUserLabel ShowInfo. ShowInfo(ClanInfo, int) fills the label directly.
 * The level is kept in _divisionLevel because the interface callback does not carry it.
 */
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    using ClanInfo = Model.Clan.ClanInfo;
    using UserInfo = Model.Types.UserInfo;

    public class ClanDivisionScript : MonoBehaviour, IUserLabel
    {
        public Image ClanIcon;
        public ClanLeagueIcon DivisionIcon;
        public TextMeshProUGUI DivisionLevel;
        public TextMeshProUGUI ClanName;
        public ClanInfo Info { get; private set; }

        private int _divisionLevel;
        private ObjectId _clanId = ObjectId.None;

        public void Set(ObjectId clanId, int divisionLevel)
        {
            // Clear resets _divisionLevel to 0, so it must run before the new level is stored.
            Clear();
            var updating = _clanId;
            _clanId = clanId;
            _divisionLevel = divisionLevel;
            UserLabelUpdater.Instance.RegisterClan(_clanId, this, updating);
        }

        public void Clear()
        {
            Info = null;
            if (ClanIcon != null)
            {
                ClanIcon.gameObject.SetActive(false);
            }

            if (DivisionIcon != null)
            {
                DivisionIcon.gameObject.SetActive(false);
            }

            if (DivisionLevel != null)
            {
                DivisionLevel.text = string.Empty;
            }

            _divisionLevel = 0;
        }

        public void ShowInfo(ClanInfo clanInfo, int divisionLevel)
        {
            Info = clanInfo;
            // A null info or an invalid id blanks the label instead of reaching ShowInfo(UserInfo,
            // ClanInfo), which reads info fields.
            if (Info == null || Info.Id.Invalid)
            {
                Clear();
                return;
            }

            _divisionLevel = divisionLevel;
            ShowInfo(default(UserInfo), clanInfo);
        }

        public void ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            Info = info;
            if (ClanIcon != null)
            {
                ClanIconHelper.SetImage(ClanIcon, info.Icon);
                ClanIcon.gameObject.SetActive(true);
            }

            if (DivisionIcon != null)
            {
                // The division icon shows only for a level above 0. A level of 0 or less gives the
                // no-division text; any other level is written through ToRoman.
                DivisionIcon.gameObject.SetActive(_divisionLevel > 0);
                DivisionIcon.Set(_divisionLevel);
            }

            if (ClanName != null)
            {
                ClanName.text = info.Name;
            }

            if (DivisionLevel != null)
            {
                DivisionLevel.text = _divisionLevel <= 0
                    ? LangUtils.Lang("ClanWar.NoClanDevision")
                    : LangUtils.Lang("ClanWar.DevisionLevel", _divisionLevel.ToRoman());
            }
        }
    }

}
