namespace Unity.GameEngine
{
    /// <summary>
    /// The canvas layer a UI layer is put under, from the back to the front.
    /// </summary>
    public enum LayerUiMode
    {
        Background,
        Base,
        Popup,
        Topmost,
    }
}
