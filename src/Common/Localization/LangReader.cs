using System;
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Localization
{
  /// <summary>
  /// LangReader is a reader of lang.txt files which enumerates all translations from a file.
  /// LangReader is IEnumerable&lt;KeyValuePair&lt;string, string&gt;&gt;.
  /// </summary>
  public class LangReader : IEnumerable<KeyValuePair<string, string>>
  {
    private readonly ILogger _log;
    private readonly string[] _lines;

    /// <summary>
    /// Initializes a new instance of the <see cref="LangReader"/> class.
    /// </summary>
    /// <param name="logFactory">The log factory.</param>
    /// <param name="text">The text of lang.txt.</param>
    public LangReader(LogMaker.Factory logFactory, string text)
    {
      if (logFactory != null)
        _log = LogMaker.GetClassLogger(logFactory, typeof (LangReader));
      // Stripping '\r' before splitting lets files with Windows or Unix line endings yield the
      // same lines. A null text throws here.
      _lines = text.Replace("\r", string.Empty).Split('\n');
    }

    /// <summary>
    /// Return enumerator which provides keys and translations from a lang file.
    /// </summary>
    public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
    {
      // Lines are parsed lazily on each enumeration, so the reader can be walked more than once.
      for (int li = 0, lines = _lines.Length; li < lines; li++)
      {
        string line = _lines[li];
        int len = line.Length;
        // Lines of two characters or fewer cannot hold a key, a colon and a value, so they are
        // skipped silently.
        if (len <= 2)
          continue;
        // start of key
        int start = 0;
        while (start < len && line[start] <= ' ') ++start;

        // Blank lines are skipped, and so are lines whose first non-space character is '/' or
        // lower, such as '#', '!' or '-'. This is how comment lines are written.
        if (start >= len || line[start] <= '/')
          continue;
        // end of key
        int end, colon = end = line.IndexOf(':', start);
        // A missing colon (-1) or a colon as the first character (empty key) is logged and the
        // line is dropped.
        if (colon <= start)
        {
          if (_log != null)
            _log.Error("Wrong line: {0}", line);
          continue;
        }
        --end;
        while (end > start && line[end] <= ' ') --end;

        // Only leading blanks of the value are trimmed; trailing ones are kept.
        ++colon;
        // trim left values
        while (colon < len && line[colon] <= ' ')
          colon++;
        string value = line.Substring(colon);
        if (value.Length > 0)
        {
          // check for multiline value
          while (value[value.Length - 1] == '\\' && li + 1 < lines) // end with slash - read next line
            value = value.Substring(0, value.Length - 1) + "\n" + _lines[++li];
        }
        // The key keeps only the characters between its trimmed start and its trimmed end before
        // the colon.
        line = line.Substring(start, end - start + 1);
        yield return new KeyValuePair<string, string>(line, value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
