/*
 * Tip kinds, with None as the default 0.
 */
namespace BelriNex.Unity.Game.Ui {

    internal enum TipType {
        None,

        Constructing,

        Upgrading,

        New,
    }

}
