using System;
using System.Collections.Generic;
using BelriNex.Common.Net;
using TMPro;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Loading screen of the connect scene: what is awaited, a progress bar that creeps on while
    /// nothing is downloading, rotating hints and the wait for a battle against the player.
    /// </summary>
    public class LoadingLayer : UiLayerBase
    {
        /// <summary>
        /// Seconds in which the progress bar fills to about two thirds while nothing reports
        /// progress.
        /// </summary>
        private const float ExpectedSeconds = 10f;

        public float HintDuration = 9.0f;
        public TextMeshProUGUI Label;
        public TextMeshProUGUI Hint;
        public Image ProgressBar;
        public TextMeshProUGUI WaitForBattle;

        private DateTime _progressStart;
        private float _lastHintTime;
        private List<int> _hints;
        private int _hintIndex;

        protected override bool HaveCloseAnimation
        {
            get { return false; }
        }

        public void Init(DateTime startTime)
        {
            _progressStart = startTime;
            WaitForBattle.gameObject.SetActive(false);
            InitHints(Hint, ref _hints, HintDuration, ref _lastHintTime, true);
            UpdateStatus(false, false, false);
        }

        public void RestartProgress()
        {
            _progressStart = DateTime.UtcNow;
            ProgressBar.fillAmount = 0f;
            WaitForBattle.gameObject.SetActive(false);
        }

        public void UpdateStatus(bool cityReady, bool bundlesReady, bool prerendering)
        {
            if (cityReady && bundlesReady && !prerendering)
                return;
            var reason = !cityReady ? LoadingReason.LoadingInfoFromServer : LoadingReason.WaitForDownloadBundles;
            Label.text = global::Unity.Localization.Lang.Instance.GetOrDefaultKey("Loading", reason.ToString(), "Loading");
        }

        /// <summary>
        /// While the player is being attacked the server lets nobody in; the wait shows how long
        /// that battle has run.
        /// </summary>
        public void EnterFailed(FailureReason reason, TimeSpan battleStart)
        {
            WaitForBattle.gameObject.SetActive(true);
            WaitForBattle.text = reason == FailureReason.Defending
                ? LangUtils.Lang("Loading.WaitForBattle", (int)battleStart.TotalSeconds)
                : global::Unity.Localization.Lang.Instance.GetOrDefaultKey("EnterFailed", reason.ToString(), "Failed");
        }

        public void Update()
        {
            var elapsed = (float)(DateTime.UtcNow - _progressStart).TotalSeconds;
            var progress = 1f - Mathf.Exp(-elapsed / ExpectedSeconds);
            if (BundleUtils.HasDownloading)
                progress = Mathf.Max(progress, BundleUtils.DownloadProgress);
            ProgressBar.fillAmount = progress;

            if ((Time.time - _lastHintTime) > HintDuration)
            {
                _lastHintTime = Time.time;
                if (_hints != null && _hints.Count > 0)
                {
                    _hintIndex = (_hintIndex + 1) % _hints.Count;
                    Hint.text = global::Unity.Localization.Lang.Instance[string.Format("Loader.Hint{0}", _hints[_hintIndex])];
                }
            }
        }

        /// <summary>
        /// Gathers the numbers of the hints the language has (Loader.Hint1, Loader.Hint2, ...) and
        /// empties the hint, timed so that the next update shows one.
        /// </summary>
        public static void InitHints(TextMeshProUGUI hint, ref List<int> hints, float hintDuration, ref float lastHintTime, bool shuffle)
        {
            if (hints == null)
                hints = new List<int>();
            hints.Clear();
            for (int i = 1; global::Unity.Localization.Lang.Instance.ContainsKey(string.Format("Loader.Hint{0}", i)); i++)
                hints.Add(i);
            if (shuffle)
            {
                for (int i = hints.Count - 1; i > 0; i--)
                {
                    int j = UnityEngine.Random.Range(0, i + 1);
                    int t = hints[i];
                    hints[i] = hints[j];
                    hints[j] = t;
                }
            }
            hint.text = string.Empty;
            lastHintTime = Time.time - hintDuration - 1f;
        }
    }
}
