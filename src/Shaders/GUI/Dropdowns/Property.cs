namespace Shaders.GUI.Dropdowns {
  /// <summary>
  /// One dropdown: the labels shown and the values they stand for.
  /// </summary>
  public class Property {
    public readonly string[] Labels;
    public readonly int[] Values;

    public Property(string[] labels, int[] values) {
      Labels = labels;
      Values = values;
    }
  } // class
} // ns
