// Stands in for the Google Play Games plugin (GooglePlayGames): there is no Play Games service here, so sign-in answers
// not signed in, no achievement is unlocked and no server auth code is given.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public bool RequiresServerAuthCode { get; private set; }
        public bool RequiresIdToken { get; private set; }

        public class Builder
        {
            readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();
            /// <summary>
            /// The forceRefresh argument is ignored here, whereas the plugin's builder keeps it in
            /// the configuration.
            /// </summary>
            public Builder RequestServerAuthCode(bool forceRefresh) { config.RequiresServerAuthCode = true; return this; }
            public Builder RequestIdToken() { config.RequiresIdToken = true; return this; }
            public PlayGamesClientConfiguration Build() => config;
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static bool DebugLogEnabled { get; set; }
    }

    public class PlayGamesHelperObject : MonoBehaviour
    {
        static PlayGamesHelperObject instance;
        public static void RunCoroutine(IEnumerator action)
        {
            if (instance == null)
            {
                var go = new GameObject("PlayGames_HelperObject");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PlayGamesHelperObject>();
            }
            instance.StartCoroutine(action);
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public BasicApi.PlayGamesClientConfiguration Configuration { get; private set; }

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) => Instance.Configuration = configuration;
        public bool IsAuthenticated() => false;
        public string GetUserId() => "0";
        public string GetServerAuthCode() => null;
        /// <summary>
        /// The callback runs at once with false and silent is ignored, whereas the plugin tries to
        /// sign in, silently when asked, and answers later.
        /// </summary>
        public void Authenticate(Action<bool> callback, bool silent) => callback?.Invoke(false);
        public void SignOut() { }
        public void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
        public void ReportProgress(string achievementId, double progress, Action<bool> callback) => callback?.Invoke(false);
    }
}
