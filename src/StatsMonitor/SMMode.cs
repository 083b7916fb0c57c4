namespace StatsMonitor
{
  /**
   * Defines the options for user interactions with the StatsMonitor
   */
  public enum SMMode : byte
  {
    /// <summary>
    /// The enum is backed by byte. Active is 0 and is the default mode.
    /// </summary>
    Active,
    Inactive,
    Passive
  }
}
