namespace StatsMonitor
{
  // used by StatsMonitor's views (buttons, dialogs etc.) to specify what parts of the view need to be refreshed
  internal enum SMViewInvalidationType : byte
  {
    /// <summary>Invalidates any data.</summary>
    All,
    /// <summary>Invalidates only style-based data e.g. sprites.</summary>
    Style,
    /// <summary>Invalidates only layout-based data e.g. RectTransform stuff.</summary>
    Layout
  }
}
