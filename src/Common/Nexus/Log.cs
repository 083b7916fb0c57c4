namespace Common.Nexus
{
    /// <summary>
    /// Shortcuts to DebugLog.Log.
    /// </summary>
    public static class Log
    {
        public static void Info(string format, params object[] args)
        {
            DebugLog.Log.Info(format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            DebugLog.Log.Warn(format, args);
        }

        public static void Error(string format, params object[] args)
        {
            DebugLog.Log.Error(format, args);
        }
    }
}
