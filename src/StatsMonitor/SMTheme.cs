namespace StatsMonitor
{
  /// <summary>
  /// The enum is backed by byte. Default is 0 and is the default theme.
  /// </summary>
  public enum SMTheme : byte
  {
    /// <summary>Traditional light theme.</summary>
    Default,
    /// <summary>Traditional dark theme.</summary>
    Plain,
    /// <summary>No transparency, black background.</summary>
    Opaque,
    /// <summary>No transparency, grey background.</summary>
    Oblique
  }
}
