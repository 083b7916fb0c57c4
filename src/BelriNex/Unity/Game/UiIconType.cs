/*
 * Names UI icon kinds; implicit values run from CollectGold at 0 to SelectedBuildingName at 11,
 * the one bot entry.
 */
namespace BelriNex.Unity.Game {

    public enum UiIconType {
        // Game
        CollectGold,
        CollectSteam,
        BuildProgressbar,
        Crowded,
        Barracks,
        Spell,
        Laboratory,
        PveShip,
        AddResource,
        Observatory,
        VideoAds,

        //Bot
        SelectedBuildingName,
    }
}
