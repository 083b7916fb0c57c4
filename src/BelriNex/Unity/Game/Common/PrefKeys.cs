/*
 * Names player preference keys; values are implicit, so reordering changes the number of each key.
 */
namespace BelriNex.Unity.Game.Common {
    public enum PrefKeys {
        OfferLastId, OfferLastStart, LastHqCheck,
        LastHqTime, ArmyPickerVisit, DontShowLooseShield,
        PvpStartPressed, ZorgsAttacked, PveHomeTip,
        IntroChoice, ResetCameraClicked, TipClicksCount,
        ConstructionRegistry,
    }
}
