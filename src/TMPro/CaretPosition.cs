namespace TMPro
{
    /// <summary>
    /// Set of possible caret position types
    /// </summary>
    public enum CaretPosition { None, Left, Right };
}
