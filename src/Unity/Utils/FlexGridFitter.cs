namespace Unity.Utils
{
    /// <summary>
    /// Which size of a FlexGridLayout is worked out from the other axis's cells.
    /// </summary>
    public enum FlexGridFitter
    {
        None,
        HorizontalFromVertical,
        VerticalFromHorizontal,
    }
}
