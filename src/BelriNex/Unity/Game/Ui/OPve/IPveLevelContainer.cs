/*
 * Selects a PvE level and starts a battle for a campaign level.
 */
using BelriNex.Model.Config;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.OPve {
    public interface IPveLevelContainer {
        bool Select(OPveLevel level);
        void PveBattle(CampaignLevel level);
    }
}
