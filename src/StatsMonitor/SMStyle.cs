namespace StatsMonitor
{
  /// <summary>
  /// Values rise from Minimal = 0 to Full = 3 as more stats are shown.
  /// </summary>
  public enum SMStyle : byte
  {
    /// <summary>FPS + cmd. console button.</summary>
    Minimal,
    /// <summary>All but CPU, RAM, Clipboard button.</summary>
    StatsOnly,
    /// <summary>All stats and all buttons.</summary>
    Standard,
    /// <summary>Additional stats: CPU, RAM usage.</summary>
    Full
  }
}
