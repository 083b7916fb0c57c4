using System.Collections.Generic;
using BelriNex.Model.Config;

namespace BelriNex.Unity.Game.Ui
{
    public static class BuildCostStatistics
    {
        /// <summary>
        /// Reports a build or upgrade that lacked resources: what it was, how much it cost, and
        /// whether the player paid the missing part with gems.
        /// </summary>
        public static void CantBuild(this Description description, int cost, bool paid)
        {
            if (Share.Statistic == null)
                return;
            Share.Statistic.SendEvent("cant_build", new Dictionary<string, string>
            {
                { "name", description.Name },
                { "cost", cost.ToString() },
                { "paid", paid.ToString() },
            });
        }
    }
}
