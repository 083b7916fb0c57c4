/*
 * Opens this app's store page. Some methods build store-app URL schemes from the app's bundle
 * identifier or a given numeric store id and pass them to Application.OpenURL. Others build
 * web-store URLs and hand them to OpenLinkAtNewTab, which on the web platform opens them in a new
 * browser tab.
 */
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace Unity.GameEngine
{
    /// <summary>
    /// Utils for "Rate Me" game feature.
    /// </summary>
    public static class RateMeUtils
    {
        /// <summary>Открыть в красной Гугле по нашему пакету</summary>
        public static void GotoGooglePlayMarket()
        {
            // Market-scheme URL for the app's own identifier; the identifier is appended without
            // escaping.
            Application.OpenURL("market://details?id=" + Application.identifier);
        }

        /// <summary>Открыть в красном Амазоне по нашему пакету</summary>
        public static void GotoAmazonMarket()
        {
            Application.OpenURL("amzn://apps/android?p=" + Application.identifier);
        }

        /// <summary>Открыть в красном Самсунге по нашему пакету.
        /// http://developer.samsung.com/library/ko/technical-doc/techview/439</summary>
        public static void GotoSamsungMarket()
        {
            Application.OpenURL("samsungapps://ProductDetail/" + Application.identifier);
        }

        /// <summary>Открыть в голубом Эп-сторе по нашему пакету</summary>
        public static void GotoAppStore(string itunesId)
        {
            // Takes the store's numeric app id, not the bundle identifier.
            Application.OpenURL("itms-apps://itunes.apple.com/app/id" + itunesId);
        }

        public static void OpenGooglePlayWin()
        {
            OpenGooglePlayWin(Application.identifier);
        }

        public static void OpenGooglePlayWin(string identifier)
        {
            var googlePlayVideoUrl = "https://play.google.com/store/apps/details?id=" + identifier;
            OpenLinkAtNewTab(googlePlayVideoUrl);
        }

        public static void OpenAppStoreWin(string itunesId)
        {
            // The page language follows the system language as a lowercase two-letter code.
            var appStoreWinUrl = "https://itunes.apple.com/us/app/apple-store/id" + itunesId +
                               "?mt=8&l=" + Lang.Get2LetterIsoCodeFromSystemLanguage().ToLowerInvariant();

            OpenLinkAtNewTab(appStoreWinUrl);
        }

        public static void OpenLinkAtNewTab(string url)
        {
            // Null or empty URLs are ignored.
            if (string.IsNullOrEmpty(url))
                return;

            if (Platform.Web)
            {
                // On web builds the hosting page must define a JavaScript function named
                // OpenUrlAtNewTab that takes the URL; other platforms use Application.OpenURL.
                Application.ExternalCall("OpenUrlAtNewTab", url);
            }
            else
            {
                Application.OpenURL(url);
            }
        }
    }
}
