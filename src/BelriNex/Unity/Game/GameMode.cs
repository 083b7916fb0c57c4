namespace BelriNex.Unity.Game {
    /// <summary>
    /// Values run from 0 to 5 in declaration order. Inserting a member shifts every later one.
    /// </summary>
    public enum GameMode {
        // Which build?
        Debug,
        Editor,
        Release,

        // On Enter
        AdminEnter,
        AdminEnterEditor,
        Demo,
    }
}
