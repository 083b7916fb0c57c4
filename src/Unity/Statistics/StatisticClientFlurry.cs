/*
 * Sends analytics events to Flurry through FlurryWrapper and keeps per-install bookkeeping in
 * PlayerPrefs under the "flurry_" prefix. SessionStart loads the record of one-time event keys,
 * and MarkSent checks that record on later event calls, so SessionStart has to run first. Ordinary
 * events go through DoLogEvent, which logs each action name only the first time, as recorded in
 * PlayerPrefs. Repeating events and scene paths skip that check, and repeating events also keep a
 * stored counter. With debug set, no SDK call is made, but deduplication, counters and
 * LastEventTime still update.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using UnityEngine;

namespace Unity.Statistics
{
    public class StatisticClientFlurry : IStatisticClient
    {
        /// <summary>
        /// Scratch dictionary shared by several methods; each one clears it before filling it, so
        /// its contents only hold for one call.
        /// </summary>
        private readonly Dictionary<string, string> _tmpEvent = new Dictionary<string, string>();
        /// <summary>
        /// False in debug mode, and then every FlurryWrapper call is skipped.
        /// </summary>
        private bool _flurry;
        /// <summary>
        /// Concatenation of "{key}" markers for every one-time event already sent; SessionStart
        /// loads it, and it is null before that.
        /// </summary>
        private string _sent;


        public StatisticClientFlurry(bool debug = false)
        {
            _flurry = !debug;
        }


        public string TrackingId { get; set; }


        /// <summary>
        /// Held only in memory, so the t_sec value restarts from "0" on each launch.
        /// </summary>
        public DateTime LastEventTime { get; private set; } = DateTime.MinValue;


        private string PrefsPrefix => "flurry_";


        public void SessionStart(string appVersion, string deviceUniqueIdentifier, string language)
        {
            _sent = PlayerPrefs.GetString(PrefsPrefix + "sentflurry", string.Empty);

            if (_flurry)
            {
                FlurryWrapper.SetVersionName(appVersion);
                FlurryWrapper.SetLogEvents(true);
                FlurryWrapper.SetCaptureUncaughtExceptions(true);
                FlurryWrapper.SetLogLevel(FlurryWrapper.LogLevel.All);
                FlurryWrapper.SetLogEnabled(true);
                FlurryWrapper.OnStartSession(TrackingId);
                Debug.Log($"Start flurry {FlurryWrapper.IsSessionActive()} v={FlurryWrapper.GetAgentVersion()}");
            }
        }


        public void SessionEnd()
        {
            if (_flurry)
            {
                FlurryWrapper.OnEndSession();
                FlurryWrapper.Dispose();
            }
        }


        public void Split(string s)
        {
        }


        public void SetUserId(string id)
        {
            if (_flurry)
            {
                FlurryWrapper.SetUserId(id);
            }
        }


        public void SetDeviceId(string id)
        {
        }


        /// <summary>
        /// Whole seconds since the last logged event, truncated, so 90.7 s gives "90"; it returns
        /// "0" before any event this run.
        /// </summary>
        private string TimePassed()
        {
            if (LastEventTime == DateTime.MinValue)
            {
                return "0";
            }
            return ((int)(DateTime.UtcNow - LastEventTime).TotalSeconds).ToString();
        }


        public void SendRepeatingEvent(string action, Dictionary<string, string> param, bool withTime = true,
            bool withNum = true)
        {
            // Per-action counter persisted under "flurry_" + action, so the third call ever for an
            // action sends num "3".
            int num = PlayerPrefs.GetInt(PrefsPrefix + action, 0);
            num++;
            PlayerPrefs.SetInt(PrefsPrefix + action, num);
            _tmpEvent.Clear();

            if (param != null)
            {
                // Copies the caller's pairs so the caller's dictionary stays unchanged; the
                // indexer assignments below overwrite any t_sec or num it already held.
                foreach (string key in param.Keys)
                {
                    _tmpEvent.Add(key, param[key]);
                }
            }

            if (withTime)
            {
                _tmpEvent["t_sec"] = TimePassed();
            }

            if (withNum)
            {
                _tmpEvent["num"] = num.ToString();
            }

            // Passing repeating true bypasses MarkSent, so this event is sent on every call.
            if (DoLogEvent(action, _tmpEvent, true))
            {
                LastEventTime = DateTime.UtcNow;
            }

            PlayerPrefs.Save();
        }


        public void SendEvent(string action, bool withTime = true)
        {
            // With time, it goes through the dictionary overload to add t_sec; either way the
            // event passes the one-time check in DoLogEvent.
            if (withTime)
            {
                _tmpEvent.Clear();
                SendEvent(action, _tmpEvent);
            }
            else
            {
                if (DoLogEvent(action, null))
                {
                    LastEventTime = DateTime.UtcNow;
                }
            }
        }

        public void SendEvent(string action, string param, string value, bool withTime = true)
        {
            if (string.IsNullOrEmpty(param))
            {
                SendEvent(action, withTime);
            }
            else
            {
                _tmpEvent.Clear();
                _tmpEvent.Add(param, value);
                SendEvent(action, _tmpEvent, withTime);
            }
        }

        public void SendEvent(string action, Dictionary<string, string> param, bool withTime = true)
        {
            if (withTime)
            {
                // Adds into the caller's dictionary itself, so param must be non-null and must not
                // already hold t_sec, because Add throws on a duplicate key.
                param.Add("t_sec", TimePassed());
            }
            if (DoLogEvent(action, param))
            {
                LastEventTime = DateTime.UtcNow;
            }
        }


        public void SetScene(string sceneName)
        {
            // Each scene name is logged as a Path event only the first time it is seen, keyed as
            // "Path:" + name; the call below passes repeating true so the shared "Path" name is
            // not checked again.
            if (MarkSent("Path:" + sceneName))
            {
                _tmpEvent.Clear();
                if (!string.IsNullOrEmpty(sceneName))
                {
                    _tmpEvent.Add("Scene", sceneName);
                }
                if (DoLogEvent("Path", _tmpEvent, true))
                {
                    LastEventTime = DateTime.UtcNow;
                }
            }

            // The page view is reported on every call, whether or not the Path event was logged.
            if (_flurry)
            {
                FlurryWrapper.OnPageView();
            }
        }


        public void SendException(string errorId, string message)
        {
            if (_flurry)
            {
                FlurryWrapper.OnError(errorId, message);
            }
        }


        public void SendSystemStatistics()
        {
            Dictionary<string, string> options = StatisticManager.GetSystemParameters();
            // Not repeating, so the system parameters are sent only once.
            DoLogEvent("systemstat", options);
        }


        private bool DoLogEvent(string stat, Dictionary<string, string> data = null, bool repeating = false)
        {
            // Returns false for a one-time event already sent, and callers then leave
            // LastEventTime unchanged.
            if (!repeating && !MarkSent(stat))
            {
                return false;
            }

            if (_flurry)
            {
                // Also returns true in debug mode, so bookkeeping proceeds as if the event had
                // been sent.
                if (data == null || data.Count == 0)
                {
                    FlurryWrapper.LogEvent(stat);
                }
                else
                {
                    FlurryWrapper.LogEvent(stat, data);
                }
            }

            return true;
        }


        /// <summary>
        /// Records the key as sent; false when it already was.
        /// </summary>
        private bool MarkSent(string key)
        {
            // Keys are matched as "{key}" substrings of one growing string, saved at once: the
            // first MarkSent("Path:Menu") appends "{Path:Menu}" and returns true, and any later
            // call returns false.
            string search = "{" + key + "}";
            if (_sent.Contains(search))
            {
                return false;
            }

            _sent += search;
            PlayerPrefs.SetString(PrefsPrefix + "sentflurry", _sent);
            PlayerPrefs.Save();
            return true;
        }


        public IEnumerable<string> LastActions()
        {
            return null;
        }
    }
}
