/*
 * Loads one vocabulary per language from a config source and formats messages against them. The
 * constructor reads the "default" entry from lang/lang.txt, then parses each file listed under
 * lang/lang_ with LangReader into a Vocabulary and registers it, marking the one whose name
 * matches the default. Render chooses a vocabulary, resolves bracketed keys in the format and
 * string arguments, and fills placeholders with string.Format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Nexus;

namespace Common.Localization
{
  public class Translator
  {
    private readonly ILogger _log;
    private Vocabulary _default;
    public readonly string DefaultLang;

    readonly Dictionary<string, Vocabulary> _vocabularies = new Dictionary<string, Vocabulary>();

    public Translator(LogMaker.Factory logFactory, IConfigSource source = null)
    {
      _log = LogMaker.GetClassLogger(logFactory, typeof(Translator));
      
      if (source != null)
      {
        var cfg = source.ParseConfigJson("lang/lang.txt");
        var d = (string) cfg["default"];
        DefaultLang = d;
        _log.Info("Default lang: {0}", d);
        foreach (var l in source.List("lang/lang_", false))
        {
          var s = Path.GetFileNameWithoutExtension(l.Name);
          // Drops the first five characters of the file name, so "lang_en.txt" becomes "en".
          if (s != null) s = s.Substring(5);
          _log.Info("Lang found: {0}", s);
          var reader = new LangReader(logFactory, l.ReadAsString());
          var vocabulary = new Vocabulary(logFactory, reader, s);
          _log.Info("Found {0} records", vocabulary.Keys.Count());
          Add(s, vocabulary, s == d);
        }
      }
    }

    public void Add(string lang, Vocabulary vocabulary, bool def)
    {
      // Dictionary.Add throws if the same language name is added twice.
      _vocabularies.Add(lang, vocabulary);
      if (def)
        _default = vocabulary;
    }

    public string Render(string lang, string fmt, object[] args, bool translateArgs = true)
    {
      try
      {
        Vocabulary voc;
        // A null, empty or unregistered language falls back to the default vocabulary.
        if (string.IsNullOrEmpty(lang) || !_vocabularies.TryGetValue(lang, out voc))
          voc = _default;
        string str = (string)Parse(voc, fmt);
        if (args != null && args.Length > 0)
        {
          var ps = new object[args.Length];
          for (int i = 0; i != args.Length; i++)
          {
            string a = args[i] as string;
            if (a != null)
            {
              ps[i] = translateArgs ? Parse(voc, a) : a;
              continue;
            }
            var a1 = args[i] as ITranslatable;
            ps[i] = a1 != null ? a1.Translate(this, lang) : args[i].ToString();
          }
          return string.Format(str, ps);
        }
        return str;
      }
      catch (Exception e)
      {
        // Any failure, including a bad format string, is logged and turns into a null result.
        _log.Error("Render failed: {0}, {1}, {2}", fmt, args.Enumerable(), e);
        return null;
      }
    }

    private object Parse(Vocabulary vocabulary, string input)
    {
      // Only input wrapped in brackets is a lookup: "[hello]" searches "hello" in the chosen
      // vocabulary, then the default one; anything else, or a missing key, is returned unchanged.
      if (input.Length >= 2 && input[0] == '[' && input[input.Length - 1] == ']')
      {
        string s = input.Substring(1, input.Length - 2);
        string obj;
        if (vocabulary.GetKey(s, out obj, false) || _default.GetKey(s, out obj, false))
          return obj;
      }
      return input;
    }
  }
}
