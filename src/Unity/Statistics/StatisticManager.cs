/*
 * Builds the analytics clients at startup and forwards the IStatisticClient calls to them. Init
 * derives install identity from PlayerPrefs and passes it to a StatisticClientVallator. That
 * identity is a session counter, install and update ids that change on first run and on a version
 * change, and stored install times. Every event-sending overload records the action name before
 * forwarding and raises OnAction. GetSystemParameters gathers device details as string pairs,
 * which StatisticClientFlurry.SendSystemStatistics reads.
 */
using System;
using System.Collections.Generic;
using Unity.Localization;
using UnityEngine;

namespace Unity.Statistics
{
    /// <summary>
    /// Fans every call out to the Flurry and Vallator clients, skipping whichever is null, and
    /// keeps the last three action names.
    /// </summary>
    public class StatisticManager : MonoBehaviour, IStatisticClient
    {
        private StatisticClientFlurry _flurry;
        private StatisticClientVallator _vallator;

        private string _trachingId;
        /// <summary>
        /// Holds the most recent action first; slots stay null until that many actions have been
        /// recorded.
        /// </summary>
        private readonly string[] _prevActions = new string[3];


        /// <summary>
        /// The setter pushes the value only to clients that already exist, so a client created by a
        /// later Init does not receive it.
        /// </summary>
        public string TrackingId
        {
            get => _trachingId;
            set
            {
                _trachingId = value;
                if (_flurry != null)
                {
                    _flurry.TrackingId = value;
                }
                if (_vallator != null)
                {
                    _vallator.TrackingId = value;
                }
            }
        }


        /// <summary>
        /// Handlers get the live _prevActions array, not a copy.
        /// </summary>
        public event Action<string[]> OnAction;


        /// <summary>
        /// Always MinValue here; each client keeps its own time.
        /// </summary>
        public DateTime LastEventTime => DateTime.MinValue;


        public void Init(string deviceId, string vallatorAppId, string appVersion, string store,
            bool waitForDeviceId = false, bool debug = false)
        {
            _flurry = null;

            // The count read here is this session's number and goes to the client, and the
            // incremented value is stored at the end for the next launch: the first launch sends 0
            // and the next sends 1.
            int sessionNum = PlayerPrefs.GetInt("SessionNum", 0);

            // Vallator only runs in Android, Windows and iOS players; in the editor and on other
            // platforms _vallator stays null and events go nowhere.
            if ((Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.IPhonePlayer) && !Application.isEditor)
            {
                GetInstallId(appVersion, out long installId, out long updateId, out bool firstRun,
                    out bool firstRunAfterUpdate);

                // Each time is written only when no value is stored yet, so both keep the first
                // launch's moment, one in UTC and one in local time.
                DateTime installTimeUtc = GetInstallTime("InstallTimeUTC", DateTime.UtcNow);
                DateTime installTime = GetInstallTime("InstallTime", DateTime.Now);

                _vallator = new StatisticClientVallator(this, "http://stats.example/ev/dt.php",
                    deviceId, vallatorAppId, appVersion, installId,
                    updateId, installTimeUtc, installTime, store, sessionNum, firstRun,
                    firstRunAfterUpdate, waitForDeviceId, debug);
            }
            else
            {
                _vallator = null;
            }

            PlayerPrefs.SetInt("SessionNum", sessionNum + 1);
        }


        /// <summary>
        /// No stored version or a missing id counts as both a first run and a first run after
        /// update. A different version, such as stored "1.0" and current "1.1", is only a first run
        /// after update. The same version is neither.
        /// </summary>
        private static void GetInstallId(string appVersion,
            out long installId, out long updateId, out bool firstRun, out bool firstRunAfterUpdate)
        {
            string prevVersionKey = "PrevVersion";
            // Windows players use a separate "pc_"-prefixed key for the stored version.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                prevVersionKey = "pc_" + prevVersionKey;
            }

            string prevAppVersion = PlayerPrefs.GetString(prevVersionKey, string.Empty);

            installId = PlayerPrefs.GetInt("InstallId", -1);
            updateId = PlayerPrefs.GetInt("UpdateId", -1);

            if (installId < 0 || updateId < 0 || string.IsNullOrEmpty(prevAppVersion))
            {
                firstRun = true;
                firstRunAfterUpdate = true;
            }
            else
            {
                if (prevAppVersion != appVersion)
                {
                    firstRun = false;
                    firstRunAfterUpdate = true;
                }
                else
                {
                    firstRun = false;
                    firstRunAfterUpdate = false;
                }
            }

            // The current version is saved here, so the next launch with the same version reports
            // neither flag.
            PlayerPrefs.SetString(prevVersionKey, appVersion);

            // A first run draws a new install id and reuses it as the update id; an update alone
            // keeps the install id and draws a new update id. Ids are stored through an int cast
            // because PlayerPrefs holds ints.
            if (firstRun)
            {
                installId = Common.Nexus.Random.Next();
                updateId = installId;
                PlayerPrefs.SetInt("InstallId", (int)installId);
                PlayerPrefs.SetInt("UpdateId", (int)updateId);
            }
            else
            {
                if (firstRunAfterUpdate)
                {
                    updateId = Common.Nexus.Random.Next();
                    PlayerPrefs.SetInt("UpdateId", (int)updateId);
                }
            }
        }


        /// <summary>
        /// Reads the value stored under the key as a ToBinary long, which keeps the DateTime Kind;
        /// when the value is missing or unparsable, it stores defaultValue and returns it.
        /// </summary>
        private static DateTime GetInstallTime(string playerPrefsKey, DateTime defaultValue)
        {
            string installTimeFromPlayerPrefs = PlayerPrefs.GetString(playerPrefsKey, string.Empty);
            long installTime;
            if (!string.IsNullOrEmpty(installTimeFromPlayerPrefs) &&
                long.TryParse(installTimeFromPlayerPrefs, out installTime))
            {
                return DateTime.FromBinary(installTime);
            }

            PlayerPrefs.SetString(playerPrefsKey, defaultValue.ToBinary().ToString());

            return defaultValue;
        }


        /// <summary>
        /// Shifts the history right and puts the new name first, so after "a" then "b" the array
        /// holds "b", "a", null.
        /// </summary>
        private void Action(string action)
        {
            for (int i = _prevActions.Length - 1; i >= 1; i--)
            {
                _prevActions[i] = _prevActions[i - 1];
            }
            _prevActions[0] = action;
            if (OnAction != null)
            {
                OnAction(_prevActions);
            }
        }

        /// <summary>
        /// Returns the internal array itself, so the caller sees later updates.
        /// </summary>
        public IEnumerable<string> LastActions()
        {
            return _prevActions;
        }


        /// <summary>
        /// Has no effect when Init created no Vallator client.
        /// </summary>
        public void SetDataPatcher(Action<string, Dictionary<string, string>> patcher)
        {
            if (_vallator != null)
            {
                _vallator.DataPatcher = patcher;
            }
        }


        public void SessionStart(string appVersion, string deviceUniqueIdentifier, string language)
        {
            if (_flurry != null)
            {
                _flurry.SessionStart(appVersion, deviceUniqueIdentifier, language);
            }
            if (_vallator != null)
            {
                _vallator.SessionStart(appVersion, deviceUniqueIdentifier, language);
            }
        }


        public void SessionEnd()
        {
            if (_flurry != null)
            {
                _flurry.SessionEnd();
            }
            if (_vallator != null)
            {
                _vallator.SessionEnd();
            }
        }


        public void Split(string s)
        {
            if (_flurry != null)
            {
                _flurry.Split(s);
            }
            if (_vallator != null)
            {
                _vallator.Split(s);
            }
        }


        public void SendSystemStatistics()
        {
            if (_flurry != null)
            {
                _flurry.SendSystemStatistics();
            }
            if (_vallator != null)
            {
                _vallator.SendSystemStatistics();
            }
        }


        public void SetUserId(string id)
        {
            if (_flurry != null)
            {
                _flurry.SetUserId(id);
            }
            if (_vallator != null)
            {
                _vallator.SetUserId(id);
            }
        }


        public void SetDeviceId(string id)
        {
            if (_flurry != null)
            {
                _flurry.SetDeviceId(id);
            }
            if (_vallator != null)
            {
                _vallator.SetDeviceId(id);
            }
        }


        /// <summary>
        /// Records the action before forwarding, even when no client exists.
        /// </summary>
        public void SendEvent(string action, bool withTime = true)
        {
            Action(action);
            if (_flurry != null)
            {
                _flurry.SendEvent(action, withTime);
            }
            if (_vallator != null)
            {
                _vallator.SendEvent(action, withTime);
            }
        }


        public void SendEvent(string action, string param, string value, bool withTime = true)
        {
            Action(action);
            if (_flurry != null)
            {
                _flurry.SendEvent(action, param, value, withTime);
            }
            if (_vallator != null)
            {
                _vallator.SendEvent(action, param, value, withTime);
            }
        }


        /// <summary>
        /// The same dictionary instance is handed to each client in turn.
        /// </summary>
        public void SendEvent(string action, Dictionary<string, string> param, bool withTime = true)
        {
            Action(action);
            if (_flurry != null)
            {
                _flurry.SendEvent(action, param, withTime);
            }
            if (_vallator != null)
            {
                _vallator.SendEvent(action, param, withTime);
            }
        }


        public void SendRepeatingEvent(string action, Dictionary<string, string> param = null, bool withTime = true,
            bool withNum = true)
        {
            Action(action);
            if (_flurry != null)
            {
                _flurry.SendRepeatingEvent(action, param, withTime, withNum);
            }
            if (_vallator != null)
            {
                _vallator.SendRepeatingEvent(action, param, withTime, withNum);
            }
        }


        public void SetScene(string sceneName)
        {
            if (_flurry != null)
            {
                _flurry.SetScene(sceneName);
            }
            if (_vallator != null)
            {
                _vallator.SetScene(sceneName);
            }
        }

        public void SendException(string errorId, string message)
        {
            if (_flurry != null)
            {
                _flurry.SendException(errorId, message);
            }
            if (_vallator != null)
            {
                _vallator.SendException(errorId, message);
            }
        }


        /// <summary>
        /// Every value is a string, with "null" used where Unity returns a null string.
        /// </summary>
        public static Dictionary<string, string> GetSystemParameters()
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            string os = SystemInfo.operatingSystem ?? "null";
            // Keeps the text before the second space, so "A B C" becomes "A B"; with fewer than
            // two spaces the search returns -1 and the whole string is kept.
            int ind = os.IndexOf(' ');
            ind = os.IndexOf(' ', ind + 1);
            if (ind >= 0)
            {
                options.Add("OS", os.Substring(0, ind));
            }
            else
            {
                options.Add("OS", os);
            }
            os = SystemInfo.processorType ?? "null";
            // Keeps the last word of the processor name, or the whole name when it has no space,
            // after the core count: 4 cores and "X Y Z" give "4 x Z".
            ind = os.LastIndexOf(' ');
            options.Add("CPU", SystemInfo.processorCount + " x " + os.Substring(ind + 1));
            // systemMemorySize is in megabytes, and integer division by 100 turns 3950 into "39".
            options.Add("Memory", (SystemInfo.systemMemorySize / 100).ToString());
            // Screen.dpi is truncated to a whole number.
            options.Add("dpi", ((int)Screen.dpi).ToString());
            options.Add("screenW", Screen.width.ToString());
            options.Add("screenH", Screen.height.ToString());
            options.Add("lang", Lang.Get2LetterIsoCodeFromSystemLanguage());
            options.Add("GPU", SystemInfo.graphicsDeviceName ?? "null");
            options.Add("GPUMemory", SystemInfo.graphicsMemorySize.ToString());
            return options;
        }
    }
}
