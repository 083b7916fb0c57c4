using System.Collections.Generic;

namespace Common.Localization
{
  /// <summary>
  /// Where configuration files come from (a folder, a bundle): JSON configs by path, and the
  /// files whose path starts with a prefix.
  /// </summary>
  public interface IConfigSource
  {
    IDictionary<string, object> ParseConfigJson(string path);
    IEnumerable<IConfigFile> List(string prefix, bool recursive);
  }

  public interface IConfigFile
  {
    string Name { get; }
    string ReadAsString();
  }
}
