using System;

namespace Common.Nexus
{
    /// <summary>
    /// Process-wide debug switches: the shared logger, whether debug mode is on, and where user
    /// visible warnings go.
    /// </summary>
    public static class DebugLog
    {
        public static ILogger Log = new ConsoleLogger("DebugLog");
        public static bool Debug;
        public static Action<string> Warning;
    }
}
