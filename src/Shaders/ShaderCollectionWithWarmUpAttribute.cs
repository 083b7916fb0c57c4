using System;

namespace Shaders
{
  /// <summary>
  /// Inspector marker: draws a shader variant collection with a button that warms it up.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ShaderCollectionWithWarmUpAttribute : Attribute
  {
  }
}
