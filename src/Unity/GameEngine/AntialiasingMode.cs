namespace Unity.GameEngine
{
    /// <summary>
    /// The antialiasing a scene asks for.
    /// </summary>
    public enum AntialiasingMode
    {
        Off,
        MediumQuality,
    }
}
