namespace BelriNex.Unity.Game.Ui.Scroll {
    /// <summary>
    /// None is 0 and is the default item type.
    /// </summary>
    public enum ClanScrollItemType {
        None,
        /// <summary> Scroll item is a group title with different background. </summary>
        Title,
        /// <summary> Scroll item contains 1 or 2 buttons. </summary>
        Buttons,
    }
}
