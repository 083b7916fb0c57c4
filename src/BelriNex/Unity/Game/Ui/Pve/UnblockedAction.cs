/*
 * Actions allowed on the PvE map, implicitly numbered 0 to 6 starting at Any.
 */
namespace BelriNex.Unity.Game.Ui.Pve {
    internal enum UnblockedAction {
        Any, None, Home, Reveal, Campaign, MakePath, RevealTutorial
    }
}
