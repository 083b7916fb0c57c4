/*
 * Drives a building's timer badge from one UpdateInfo call per refresh: it picks which of the
 * error, crowded, idle and normal-progress views are active and, for the normal view, passes a
 * percentage and a formatted remaining-time string to the progress bar. Start hides all four
 * views, so nothing shows until the first UpdateInfo call. Any view reference may be unassigned,
 * and each one is null-checked. SetActive and sprite changes run only when the wanted value
 * differs from the current one.
 */
using System;
using Common.Nexus;
using Unity.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BarracksTimer : MonoBehaviour
    {
        public GameObject Error;
        public GameObject Crowded;
        public GameObject Idle;
        public GameObject NormalContainer;
        public Image TimerIcon;
        public BuildingProgressBar ProgressBar;

        int _lastSeconds;
        string _lastStr;

        public void Start()
        {
            if (Error != null)
            {
                Error.SetActive(false);
            }

            if (Crowded != null)
            {
                Crowded.SetActive(false);
            }

            if (Idle != null)
            {
                Idle.SetActive(false);
            }

            if (NormalContainer != null)
            {
                NormalContainer.SetActive(false);
            }
        }

        public void UpdateInfo(bool error, bool crowded, bool idle, float percent, TimeSpan leftTime, Sprite iconSprite = null)
        {
            if (Error != null && Error.activeSelf != error)
            {
                Error.SetActive(error);
            }

            // Error outranks crowded only when an Error view exists; with Error unassigned, a
            // crowded state still shows.
            bool needCrowded = crowded && (!error || Error == null);
            if (Crowded != null && Crowded.activeSelf != needCrowded)
            {
                Crowded.SetActive(needCrowded);
            }

            // Idle yields to crowded but not to error, so the error and idle views can be active
            // together.
            bool needIdle = idle && !needCrowded;
            if (Idle != null && Idle.activeSelf != needIdle)
            {
                Idle.SetActive(needIdle);
            }

            // Uses the raw flags, so any of the three states hides the progress view even when
            // that state's own view is unassigned.
            bool needNormal = !error && !crowded && !idle;
            if (NormalContainer != null && NormalContainer.activeSelf != needNormal)
            {
                NormalContainer.SetActive(needNormal);
            }

            if (needNormal && ProgressBar != null)
            {
                // The text is rebuilt only when the whole-second value changes; for example, 61.9
                // s and 61.2 s both truncate to 61, so the cached string is reused.
                int seconds = (int)leftTime.TotalSeconds;
                if (seconds != _lastSeconds)
                {
                    _lastSeconds = seconds;
                    _lastStr = leftTime.ToUiString(null, false, true);
                }

                ProgressBar.UpdateInfo(percent, _lastStr);
            }

            if (iconSprite != null && TimerIcon != null && TimerIcon.sprite != iconSprite)
            {
                TimerIcon.sprite = iconSprite;
            }
        }
    }
}
