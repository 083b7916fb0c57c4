namespace StatsMonitor
{
  /**
   * Defines the positioning options for the Stats Monitor
   */
  public enum SMAlignment : byte
  {
    /// <summary>
    /// The enum is backed by byte, so it can hold at most 256 values.
    /// </summary>
    UpperLeft,
    UpperCenter,
    UpperRight,
    MiddleRight,
    LowerRight,
    LowerCenter,
    LowerLeft,
    MiddleLeft
  }
}
