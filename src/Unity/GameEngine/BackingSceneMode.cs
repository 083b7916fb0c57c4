namespace Unity.GameEngine
{
    /// <summary>
    /// What a scene shows behind its layers: the world it generates itself, or a screenshot of the
    /// scene below it (Transparent).
    /// </summary>
    public enum BackingSceneMode
    {
        Default,
        Generate,
        Transparent,
    }
}
