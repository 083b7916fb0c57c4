/*
 * Provides string extension methods that treat the string as a localization key and resolve it
 * through Lang.Instance, so "Key".Lang(x) is the same as Lang.Instance.Format("Key", x). LangGroup
 * groups Application.systemLanguage into four language families plus English and derives integer
 * ids from the group and the language.
 */
using UnityEngine;

namespace Unity.Localization
{
    public static class LangUtils
    {
        /// <summary>
        /// A missing key yields an empty string, as with the Lang indexer.
        /// </summary>
        public static string Lang(this string s)
        {
            return Unity.Localization.Lang.Instance[s];
        }

        public static string Lang<TArg0>(this string s, TArg0 arg0)
        {
            return Unity.Localization.Lang.Instance.Format(s, arg0);
        }

        public static string Lang<TArg0, TArg1>(this string s, TArg0 arg0, TArg1 arg1)
        {
            return Unity.Localization.Lang.Instance.Format(s, arg0, arg1);
        }

        public static string Lang<TArg0, TArg1, TArg2>(this string s, TArg0 arg0, TArg1 arg1, TArg2 arg2)
        {
            return Unity.Localization.Lang.Instance.Format(s, arg0, arg1, arg2);
        }

        /// <summary>
        /// Calls with one to three arguments bind to the generic overloads above, and only other
        /// argument counts reach this array form.
        /// </summary>
        public static string Lang(this string s, params object[] args)
        {
            return Unity.Localization.Lang.Instance.Format(s, args);
        }
    }

    public static class LangGroup
    {
        /// <summary>
        /// Returns the group's enum value, except for languages that fall through to the English
        /// group without being English, which all share 100.
        /// </summary>
        public static int GetLanguageGroupId()
        {
            var language = Application.systemLanguage;
            var group = GetLanguageGroup();
            if (group == SystemLanguage.English && language != SystemLanguage.English)
            {
                return 100;
            }
            return (int)group;
        }

        /// <summary>
        /// A language that heads its own group returns its enum value. Any other language returns
        /// 100 plus its enum value, for example Portuguese gives 100 +
        /// (int)SystemLanguage.Portuguese.
        /// </summary>
        public static int GetLanguageId()
        {
            var language = Application.systemLanguage;
            var group = GetLanguageGroup();
            if (language == group)
            {
                return (int)group;
            }
            return 100 + (int)language;
        }

        /// <summary>
        /// Maps the language to the head of its family. Every language not listed falls into
        /// English.
        /// </summary>
        private static SystemLanguage GetLanguageGroup()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Spanish:
                case SystemLanguage.Portuguese:
                    return SystemLanguage.Spanish;
                case SystemLanguage.Czech:
                case SystemLanguage.German:
                case SystemLanguage.Norwegian:
                case SystemLanguage.Faroese:
                case SystemLanguage.Danish:
                case SystemLanguage.Polish:
                    return SystemLanguage.German;
                case SystemLanguage.Belarusian:
                case SystemLanguage.Russian:
                case SystemLanguage.Lithuanian:
                case SystemLanguage.Latvian:
                case SystemLanguage.Estonian:
                case SystemLanguage.Ukrainian:
                    return SystemLanguage.Russian;
                case SystemLanguage.Afrikaans:
                case SystemLanguage.Basque:
                case SystemLanguage.French:
                case SystemLanguage.Turkish:
                    return SystemLanguage.French;
                default:
                    return SystemLanguage.English;
            }
        }
    }
}
