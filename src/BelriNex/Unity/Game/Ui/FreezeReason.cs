/*
 * Reasons the UI is frozen, explicitly numbered 1 to 8, so 0 matches none.
 */
namespace BelriNex.Unity.Game.Ui {
    public enum FreezeReason {
        Revenge = 1,

        CloseAnimation = 2,

        WaitForBattleRelease = 3,

        LinkingDevice = 4,

        WaitForDownloadSprites = 5,

        WaitForDownloadSounds = 6,

        WaitInfoFromServer = 7,

        WaitJoinClanWars = 8,
    }
}
