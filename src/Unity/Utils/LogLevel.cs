namespace Unity.Utils
{
    /// <summary>
    /// Log levels from the most verbose; a logger keeps its level and every level above it.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
