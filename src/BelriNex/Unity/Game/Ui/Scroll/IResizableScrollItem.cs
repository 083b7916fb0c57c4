namespace BelriNex.Unity.Game.Ui.Scroll {
    /// <summary> Scroll item, that can be resized. Is used while filling content of clans scroll. </summary>
    public interface IResizableScrollItem {
        /// <summary>
        /// Width comes first and height second. Both are floats, so swapping them still compiles.
        /// </summary>
        void ResetSize(float width, float height);
    }
}
