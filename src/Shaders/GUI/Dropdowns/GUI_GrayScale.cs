using System.Collections.Generic;

namespace Shaders.GUI.Dropdowns {
  /// <summary>
  /// Dropdown data for the grayscale amount source: four labels paired with the values 1 to 4.
  /// </summary>
  public class GUI_GrayScale : Data {

    #region Constructors

    public GUI_GrayScale() {
      props = new Dictionary<string, Property> {
        { "amount_src", new Property( new[] {"Following Slider", "Vertex R", "Vertex G", "Vertex B"}, new[] {1, 2, 3, 4}) },
      };
    }

    #endregion // Constructors
  } // class
} // ns
