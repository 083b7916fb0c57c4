/*
 * Holds one language's string table keyed by dotted names. Exact lookups go straight to the flat
 * table. Prefix lookups go through a second index that is built on first need: MakeWithPrefix
 * groups each key by the text before its last dot, and AllWithPrefix, the two-argument Contains
 * and the prefixed GetKey all call it first. A failed lookup is logged once per missing key unless
 * the caller asks for silence.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;

namespace Common.Localization {
  public class Vocabulary {
    readonly ILogger _log;
    readonly string _language;
    readonly Dictionary<string, string> _text;
    readonly HashSet<string> _reportedAbsent = new HashSet<string>();
    
    Dictionary<string, Dictionary<string, string>> _textWithPrefix;
    
    public Vocabulary(LogMaker.Factory logFactory, IEnumerable<KeyValuePair<string, string>> values, string langId) {
      _log = LogMaker.GetClassLogger(logFactory, typeof(Vocabulary));
      _language = langId;
      _text = new Dictionary<string, string>();
      foreach (var kv in values) {
        // A duplicate key is logged first, and then Dictionary.Add throws ArgumentException, so
        // the constructor fails on it.
        if (_text.ContainsKey(kv.Key)) {
          _log.Error("Duplicate \"{0}\" at lang={1}", kv.Key, langId);
        }
        _text.Add(kv.Key, kv.Value);
      }
    }

    public IEnumerable<string> Keys {
      get { return _text.Keys; }
    }

    public string this[string s] {
      get { return _text[s]; }
      // Writes only the flat table; a prefix index that is already built is not updated by this.
      set { _text[s] = value; }
    }

    public string Language {
      get { return _language; }
    }

    /// <summary>
    /// Returns the full keys of exactly this group. For keys "menu.ok" and "menu.sub.x", prefix
    /// "menu" yields only "menu.ok", since "menu.sub.x" sits under "menu.sub". An unknown prefix
    /// gives an empty array.
    /// </summary>
    public string[] AllWithPrefix(string prefix) {
      MakeWithPrefix();
      var words = _textWithPrefix.FindOrDefault(prefix);
      if (words != null) {
        prefix += ".";
        var result = new string[words.Count];
        var index = 0;
        foreach (var key in words.Keys) {
          result[index] = prefix + key;
          ++index;
        }
        return result;
      }
      return new string[0];
    }

    public bool Contains(string key) {
      return _text.ContainsKey(key);
    }

    public bool Contains(string prefix, string key) {
      MakeWithPrefix();
      Dictionary<string, string> dict;
      return _textWithPrefix.TryGetValue(prefix, out dict) && dict.ContainsKey(key);
    }
    
    public bool GetKey(string key, out string result, bool silent = false) {
      if (_text.TryGetValue(key, out result)) {
        return true;
      }
      Absent(silent, key);
      return false;
    }

    /// <summary>
    /// The prefix "" finds keys that contain no dot.
    /// </summary>
    public bool GetKey(string prefix, string key, out string result, bool silent = false) {
      MakeWithPrefix();
      if (_textWithPrefix.TryGetValue(prefix, out var words) && words.TryGetValue(key, out result)) {
        return true;
      }
      result = null;
      // The missing key is reported by its full dotted name.
      Absent(silent, prefix + "." + key);
      return false;
    }

    void Absent(bool silent, string key) {
      if (!silent) {
        // HashSet.Add returns false for a key already reported, so each missing key is logged at
        // most once per Vocabulary.
        if (_reportedAbsent.Add(key)) {
          _log.Error("Undefined lang: {0}, property=\"{1}\"", _language, key);
        }
      }
    }

    /// <summary>
    /// Built once and kept. "a.b.c" goes to group "a.b" with tail "c", and "title" goes to group ""
    /// with tail "title".
    /// </summary>
    void MakeWithPrefix() {
      if (_textWithPrefix != null) {
        return;
      }
      
      _textWithPrefix = new Dictionary<string, Dictionary<string, string>>();
      foreach (var prefix in _text.Keys) {
        var sep = prefix.LastIndexOf(".", StringComparison.Ordinal);
        string startWith, key;
        if (sep < 0) {
          startWith = string.Empty;
          key = prefix;
        }
        else {
          startWith = prefix.Substring(0, sep);
          key = prefix.Substring(sep + 1);
        }
        
        if (!_textWithPrefix.TryGetValue(startWith, out var words)) {
          _textWithPrefix.Add(startWith, words = new Dictionary<string, string>());
        }
        
        // Cannot collide, because distinct full keys in the same group always have distinct tails.
        words.Add(key, _text[prefix]);
      }
    }
  }
}
