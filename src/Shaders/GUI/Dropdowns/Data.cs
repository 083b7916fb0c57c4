using System.Collections.Generic;

namespace Shaders.GUI.Dropdowns {
  /// <summary>
  /// Dropdowns of a shader's material inspector, by shader property name.
  /// </summary>
  public class Data {
    public Dictionary<string, Property> props = new Dictionary<string, Property>();
  } // class
} // ns
