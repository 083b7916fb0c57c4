using System;
using Common.Nexus;
using TMPro;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    /// <summary>
    /// A clan's slot in a war's ranking: its place, rating and the reward that place earns; a clan
    /// that has not fought shows no place. Clicking it selects the clan.
    /// </summary>
    public class ClanWithRating : MonoBehaviour
    {
        public ClanWarRewardMemberPanel Row;
        public TextMeshProUGUI Reward;
        public GameObject RewardBlock;
        public GameObject Selected;

        private Action<ObjectId> _onSelect;

        public ObjectId Clan { get; private set; }

        public void Set(ObjectId clanId, int league, Action<ObjectId> onSelect)
        {
            Set(0, clanId, league, 0, 0, onSelect);
        }

        public void Set(int ranking, ObjectId clanId, int league, int rating, int reward, Action<ObjectId> onSelect)
        {
            Clan = clanId;
            _onSelect = onSelect;
            Row.SetClan(clanId, ranking, league, rating, clanId == Share.User.Clan);
            if (RewardBlock != null)
                RewardBlock.SetActive(reward > 0);
            if (Reward != null)
                Reward.text = reward.ToStringWithSpaces();
        }

        public void ChangeSelectState(bool selected)
        {
            if (Selected != null)
                Selected.SetActive(selected);
        }

        public void OnClick()
        {
            if (_onSelect != null)
                _onSelect(Clan);
        }
    }
}
