/*
 * Lazy singleton that holds the vocabulary for the active language, loaded from Unity Resources.
 * The constructor reads the lang/lang JSON config to get the default language, the known ids with
 * their display names, and an optional forced id. It chooses the language in this order: the
 * forced id, then the saved PlayerPrefs choice, then the system language. It then normalizes the
 * id and falls back to the default before calling LoadLanguage. Text lookups delegate to
 * Vocabulary and return an empty string when a key is missing. Assigning Language saves the choice
 * and reloads the vocabulary, which raises LanguageChanged.
 */
using System;
using System.Collections.Generic;
using Common.Localization;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Unity.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Unity.Localization
{
    public class Lang
    {
        /// <summary>
        /// _knownLang and _knownLangName are filled in the same loop, so index i in one corresponds
        /// to index i in the other.
        /// </summary>
        private readonly string[] _knownLang;
        private readonly string[] _knownLangName;
        private readonly string _defaultLang;
        private static Lang _inst;
        /// <summary>
        /// Maps ids, after they are lowercased, to a substitute id. For example, a Ukrainian system
        /// language gives "UK", which is lowercased to "uk" and then loaded as "ru".
        /// </summary>
        private readonly Dictionary<string, string> _replaceLang = new Dictionary<string, string>() { { "uk", "ru" }, { "by", "ru" } };

        internal Lang()
        {
            string forceLangId = string.Empty;
            // load config
            var configText = Resources.Load<TextAsset>("lang/lang");
            if (configText == null)
            {
                Debug.LogError("Undefined lang config in Resources");
            }
            else
            {
                // The config must hold a "default" string and a "known" object that maps each
                // language id to its display name.
                var config = (Dictionary<string, object>)Json.Deserialize(configText.text);
                _defaultLang = config["default"] as string;
                var known = (Dictionary<string, object>)config["known"];
                _knownLang = new string[known.Count];
                _knownLangName = new string[known.Count];
                int i = 0;
                foreach (var lang in known.Keys)
                {
                    _knownLang[i] = lang;
                    _knownLangName[i++] = (string)known[lang];
                }

                object force;
                // The "force" key is optional. When it is absent, the out value stays null and
                // forceLangId becomes null.
                config.TryGetValue("force", out force);
                forceLangId = force as string;
                if (!string.IsNullOrEmpty(forceLangId))
                {
                    Debug.LogFormat("Force language: {0}", forceLangId);
                }
            }

            string langId;
            if (string.IsNullOrEmpty(forceLangId))
            {
                // Outside play mode the saved preference is not read.
                langId = Application.isPlaying ? UserSelectedLanguage : string.Empty;
            }
            else
            {
                langId = forceLangId;
            }
            if (string.IsNullOrEmpty(langId) && Application.isPlaying)
            {
                // Used only when neither a forced id nor a saved preference is available.
                langId = Get2LetterIsoCodeFromSystemLanguage();
            }
            // Outside play mode this overrides everything, including a forced id, so editor code
            // always sees "ru".
            if (!Application.isPlaying)
            {
                langId = "ru";
            }

            langId = langId.ToLowerInvariant();
            if (_replaceLang != null && _replaceLang.ContainsKey(langId))
            {
                langId = _replaceLang[langId];
            }

            // The fallback to the default applies only when the config was loaded and names a
            // default language.
            if (_knownLang != null && !string.IsNullOrEmpty(_defaultLang) && Array.IndexOf(_knownLang, langId) < 0)
            {
                Debug.Log("Unknown lang=" + langId + " use default=" + _defaultLang);
                langId = _defaultLang;
            }

            LoadLanguage(langId);
        }

        /// <summary>Определяет, изменен ли язык.</summary>
        public event Action LanguageChanged;

        /// <summary>
        /// Created on first access, and that access runs the whole constructor, including the
        /// Resources loads.
        /// </summary>
        public static Lang Instance
        {
            get { return _inst ?? (_inst = new Lang()); }
        }

        public static string UserSelectedLanguage
        {
            get { return PlayerPrefs.GetString("Language"); }
            set { PlayerPrefs.SetString("Language", value); }
        }

        /// <summary>
        /// A missing key yields an empty string. The lookup passes silent as false, unlike
        /// TryGetText.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string r;
                return GetKey(key, out r) ? r : string.Empty;
            }
        }

        public string this[string prefix, string key]
        {
            get
            {
                string r;
                return GetKey(prefix, key, out r) ? r : string.Empty;
            }
        }

        public bool ContainsKey(string key)
        {
            return _vocabulary.Contains(key);
        }
        
        public bool ContainsKey(string prefix, string key)
        {
            return _vocabulary.Contains(prefix, key);
        }

        public string TryGetText(string key)
        {
            string r;
            return GetKey(key, out r, true) ? r : string.Empty;
        }

        public string TryGetText(string prefix, string key)
        {
            string r;
            return GetKey(prefix, key, out r, true) ? r : string.Empty;
        }
        
        /// <summary>
        /// On a miss this looks up defKey under the same prefix, non-silently, and returns an empty
        /// string if that key is also missing.
        /// </summary>
        public string GetOrDefaultKey(string prefix, string key, string defKey)
        {
            string r;
            return GetKey(prefix, key, out r, true) ? r : this[prefix, defKey];
        }
        
        public string GetOrDefault(string prefix, string key, string def)
        {
            string r;
            return GetKey(prefix, key, out r, true) ? r : def;
        }
        
        /// <summary>
        /// A null key returns def without querying the vocabulary.
        /// </summary>
        public string GetOrDefault(string key, string def = null)
        {
            string r;
            return key != null && _vocabulary.GetKey(key, out r, true) ? r : def;
        }

        /// <summary>
        /// A missing key returns an empty string without formatting. A template that references
        /// more arguments than were supplied makes string.Format throw FormatException.
        /// </summary>
        public string Format(string key, params object[] args)
        {
            string r;
            return GetKey(key, out r) ? string.Format(r, args) : string.Empty;
        }

        public string FormatP(string prefix, string key, params object[] args)
        {
            string r;
            return GetKey(prefix, key, out r) ? string.Format(r, args) : string.Empty;
        }

        public string Format<TArg0>(string key, TArg0 arg0)
        {
            string r;
            return GetKey(key, out r) ? string.Format(r, arg0) : string.Empty;
        }

        public string FormatP<TArg0>(string prefix, string key, TArg0 arg0)
        {
            string r;
            return GetKey(prefix, key, out r) ? string.Format(r, arg0) : string.Empty;
        }

        public string Format<TArg0, TArg1>(string key, TArg0 arg0, TArg1 arg1)
        {
            string r;
            return GetKey(key, out r) ? string.Format(r, arg0, arg1) : string.Empty;
        }

        public string FormatP<TArg0, TArg1>(string prefix, string key, TArg0 arg0, TArg1 arg1)
        {
            string r;
            return GetKey(prefix, key, out r) ? string.Format(r, arg0, arg1) : string.Empty;
        }

        public string Format<TArg0, TArg1, TArg2>(string key, TArg0 arg0, TArg1 arg1, TArg2 arg2)
        {
            string r;
            return GetKey(key, out r) ? string.Format(r, arg0, arg1, arg2) : string.Empty;
        }

        public string FormatP(string prefix, string key, object arg0, object arg1, object arg2)
        {
            string r;
            return GetKey(prefix, key, out r) ? string.Format(r, arg0, arg1, arg2) : string.Empty;
        }
    

        /// <summary>
        /// The setter always saves the value to PlayerPrefs. It reloads only when the value differs
        /// from the lowercase _language, so "RU" triggers a reload even while "ru" is active.
        /// </summary>
        public string Language
        {
            get { return _language; }
            set
            {
                UserSelectedLanguage = value;
                if (value != _language)
                {
                    LoadLanguage(value);
                }
            }
        }

        public string[] AllWithPrefix(string prefix)
        {
            return _vocabulary.AllWithPrefix(prefix);
        }

        public string[] KnownLangNames()
        {
            return _knownLangName;
        }

        public string[] KnownLangs()
        {
            return _knownLang;
        }

        /// <summary>
        /// Returns uppercase codes, which the constructor lowercases. Any system language not
        /// listed falls back to "EN".
        /// </summary>
        public static string Get2LetterIsoCodeFromSystemLanguage()
        {
            switch (Application.systemLanguage)
            {
                // list from unity sdk
                // https://docs.unity3d.com/ScriptReference/iOS.SystemLanguage.html
                case SystemLanguage.Afrikaans:
                    return "AF";
                case SystemLanguage.Arabic:
                    return "AR";
                case SystemLanguage.Basque:
                    return "EU";
                case SystemLanguage.Belarusian:
                    return "BY";
                case SystemLanguage.Bulgarian:
                    return "BG";
                case SystemLanguage.Catalan:
                    return "CA";
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    return "ZH";
                case SystemLanguage.Czech:
                    return "CS";
                case SystemLanguage.Danish:
                    return "DA";
                case SystemLanguage.Dutch:
                    return "NL";
                case SystemLanguage.English:
                    return "EN";
                case SystemLanguage.Estonian:
                    return "ET";
                case SystemLanguage.Faroese:
                    return "FO";
                case SystemLanguage.Finnish:
                    return "FI";
                case SystemLanguage.French:
                    return "FR";
                case SystemLanguage.German:
                    return "DE";
                case SystemLanguage.Greek:
                    return "EL";
                case SystemLanguage.Hebrew:
                    return "IW";
                case SystemLanguage.Hungarian:
                    return "HU";
                case SystemLanguage.Icelandic:
                    return "IS";
                case SystemLanguage.Indonesian:
                    return "IN";
                case SystemLanguage.Italian:
                    return "IT";
                case SystemLanguage.Japanese:
                    return "JA";
                case SystemLanguage.Korean:
                    return "KO";
                case SystemLanguage.Latvian:
                    return "LV";
                case SystemLanguage.Lithuanian:
                    return "LT";
                case SystemLanguage.Norwegian:
                    return "NO";
                case SystemLanguage.Polish:
                    return "PL";
                case SystemLanguage.Portuguese:
                    return "PT";
                case SystemLanguage.Romanian:
                    return "RO";
                case SystemLanguage.Russian:
                    return "RU";
                case SystemLanguage.SerboCroatian:
                    return "SH";
                case SystemLanguage.Slovak:
                    return "SK";
                case SystemLanguage.Slovenian:
                    return "SL";
                case SystemLanguage.Spanish:
                    return "ES";
                case SystemLanguage.Swedish:
                    return "SV";
                case SystemLanguage.Thai:
                    return "TH";
                case SystemLanguage.Turkish:
                    return "TR";
                case SystemLanguage.Ukrainian:
                    return "UK";
                case SystemLanguage.Vietnamese:
                    return "VI";
                default:
                    return "EN";
            }
        }

        /// <summary>
        /// Loads the text asset at "lang/lang_" plus the lowercased id. During the constructor
        /// _language is still null, so no event is raised there. Later loads raise LanguageChanged
        /// after the new vocabulary and _language are in place.
        /// </summary>
        private void LoadLanguage(string langId)
        {
            langId = langId.ToLower();
            var fileName = "lang/lang_" + langId;
            var isLanguageChanged = !string.IsNullOrEmpty(_language);

            var factory = UnityLog.Factory(LogLevel.Info);
            _vocabulary = new Vocabulary(factory,
                new LangReader(factory, Resources.Load<TextAsset>(fileName).text), langId);
            _language = langId;
            if (isLanguageChanged && LanguageChanged != null)
            {
                LanguageChanged();
            }
        }

        private Vocabulary _vocabulary;
        private string _language;

        private bool GetKey(string key, out string result, bool silent = false)
        {
            return _vocabulary.GetKey(key, out result, silent);
        }
        
        private bool GetKey(string prefix, string key, out string result, bool silent = false)
        {
            return _vocabulary.GetKey(prefix, key, out result, silent);
        }
    }
}
