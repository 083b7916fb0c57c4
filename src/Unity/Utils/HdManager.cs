/*
 * Keeps a graphics quality choice as two bits in one PlayerPrefs integer: bit 0 is HD and bit 1
 * marks a manual choice. The value is read lazily into _value by Get, and Set writes both the
 * cache and PlayerPrefs. Start is meant to run at launch. On the first run it picks a value with
 * AutoDetect. Later, if the choice was not manual and the fps stored by Fps on a previous run is
 * below 22, it drops out of HD. Change raises HdChanged only when the HD bit actually flips.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
    public static class HdManager
    {
        public static event Action<bool, bool> HdChanged;
        private const string Key = "grHD";
        private const string LastFps = "lastFps";
        private const string Mali400 = "Mali-400";

        public static bool Hd
        {
            get
            {
                Get();
                return (_value & 1) != 0;
            }
        }

        public static bool Manual
        {
            get
            {
                Get();
                return (_value & 2) != 0;
            }
        }

        public static void Change(bool hd, bool manual)
        {
            Get();
            // If only the manual flag differs, nothing is written and no event is raised.
            if (hd == Hd)
                return;

            // Once set, the manual bit stays set. Calling Change(false, false) on a stored 3
            // writes 2.
            Set((hd ? 1 : 0) + (manual || Manual ? 2 : 0));

            HdChanged?.Invoke(Hd, manual);
        }

        /// <summary>
        /// -1 means PlayerPrefs has not been read yet. A missing key reads as 0, that is, non-HD
        /// and automatic.
        /// </summary>
        private static int _value = -1;

        public static bool Start()
        {
            if (!PlayerPrefs.HasKey(Key))
            {
                Change(AutoDetect(), false);
            }
            else if (!Manual && Hd)
            {
                // With no stored fps, 30 is used, so no downgrade happens.
                int lastFps = PlayerPrefs.GetInt(LastFps, 30);
                if (lastFps < 22)
                {
                    Change(false, false);
                    // Returns true only when this call lowered the quality.
                    return true;
                }
            }

            return false;
        }

        public static void Fps(int val)
        {
            PlayerPrefs.SetInt(LastFps, val);
        }

        /// <summary>
        /// Web builds get false and other non-mobile platforms get true. Mobile devices get false
        /// with under 1800 MB of system memory, or with a GPU named exactly Mali-400 or starting
        /// with "Mali-400 ".
        /// </summary>
        private static bool AutoDetect()
        {
            if (Platform.Web)
            {
                return false;
            }
            if (!Platform.Mobile)
            {
                return true;
            }
            if (SystemInfo.systemMemorySize < 1800)
            {
                return false;
            }
            string g = SystemInfo.graphicsDeviceName;
            if (Mali400.Equals(g))
            {
                return false;
            }
            if (g != null && g.StartsWith(Mali400 + " "))
            {
                return false;
            }
            return true;
        }

        private static void Get()
        {
            if (_value == -1)
                _value = PlayerPrefs.GetInt(Key);
        }

        private static void Set(int v)
        {
            _value = v;
            PlayerPrefs.SetInt(Key, v);
        }
    }
} // Namespace Unity.Utils
