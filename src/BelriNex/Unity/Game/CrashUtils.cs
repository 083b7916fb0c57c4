/*
 * Forwards client state for crash diagnosis: scene changes, recent actions and pause state reach
 * Share.Client.Auth only on Android outside the Editor, and outside Init only while a session is
 * active. Init formats Share.User's name, id and level, so the user must be loaded first.
 */
using System;
using Common.Nexus;
using BelriNex.Model.User;
using Unity.Utils;

namespace BelriNex.Unity.Game
{
    /// <summary> Поставляет динамические данные в crashlytics для изучения причины сбоя. </summary>
    public static class CrashUtils
    {
        public static void SetKeyValue(string key, string value)
        {
        }

        public static void SetUserName(string name)
        {
        }

        private static bool Need()
        {
            return Platform.Android && !Platform.Editor;
        }

        public static void TopSceneChanged(string name)
        {
            SetKeyValue ("topscene", name);
            if (Need() && Share.Client != null && Share.Client.SessionActive)
            {
                Share.Client.Auth.Status(name + " " + Output.Enumerable<string>(Share.Statistic.LastActions()));
            }
            // Scene changes are also recorded in statistics, but only when the HQ is at level 2
            // and QuestsUtils.InTutorial() is false.
            if (BuildingsUtils.HqLevel(Share.City.Buildings) == 2 && !QuestsUtils.InTutorial())
                StatisticUtils.SceneChange(name);
        }

        public static void LastStat(string[] lastActions)
        {
            if (Need() && Share.Client != null && Share.Client.SessionActive)
            {
                Share.Client.Auth.Status(Output.Enumerable<string>(lastActions).ToString());
            }
        }

        public static void Init()
        {
            if (Need())
            {
                long avail;
                long total;
                AndroidUtils.GetMemoryParameters(out total, out avail);
                // Both values are divided by 1048576 (1024×1024); for a byte count, 3221225472
                // becomes 3072.
                avail /= 1048576;
                total /= 1048576;
                // {6}, the app version, is printed right after the level, ahead of the device
                // model and the two memory figures.
                Share.Client.Auth.Header(String.Format("{0}({1})[{2}] {6} {3} {4} {5}",
                    Share.User.Name, Share.User.Id, Share.User.Level,
                    UnityEngine.SystemInfo.deviceModel, avail, total, Share.AppVersion));
            }
            SetUserName(String.Format("{0}({1})[{2}]",
                Share.User.Name, Share.User.Id, Share.User.Level));
        }

        public static void Paused(bool value)
        {
            if (Need() && Share.Client != null && Share.Client.SessionActive)
            {
                Share.Client.Auth.Paused(value);
            }
        }
    }
}
