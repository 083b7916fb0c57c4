using System;
using BelriNex.Model.User;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// Offers the reward of the last clan war once the city holds one; the reward is collected
    /// when the player takes it.
    /// </summary>
    public static class ClanWarsRewardLayer
    {
        private static bool _showing;

        public static bool CheckShowClanWarsReward(Action onCollect = null)
        {
            if (_showing || Share.CityService.CollectClanWarReward(false) != ChangeCityReply.Success)
            {
                return false;
            }

            _showing = true;
            var reward = Share.City.Resources.ClanWarReward;
            GetResourcesLayer.Show(LangUtils.Lang("ClanWar.Reward", reward.WarPlace), reward.Reward, () =>
            {
                _showing = false;
                Share.CityService.CollectClanWarReward(true);
                if (onCollect != null)
                {
                    onCollect();
                }
            });
            return true;
        }
    }
}
