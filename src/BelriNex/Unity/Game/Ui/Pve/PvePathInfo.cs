/*
 * Refreshes three PvE panel labels at most once per 0.3 seconds of real time: the sail time
 * (remaining or planned), the revealed percent and the artifact count. Each value is cached, and
 * its label is rewritten only when the value changes.
 */
using System;
using Common.Geometry;
using WELVALIO.Extensions;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
    public class PvePathInfo: MonoBehaviour
    {
        private const float CheckPeriod = 0.3f;

        public TMPro.TextMeshProUGUI Percent;
        public TMPro.TextMeshProUGUI Timer;
        public TMPro.TextMeshProUGUI Artefact;

        private bool _inited;
        private float _nextTimeCheck;
        private TimeSpan _lastLeft;
        /// <summary>
        /// Starts at int.MinValue so that the first real percent always differs from it and gets
        /// written.
        /// </summary>
        private int _lastPercent = int.MinValue;
        private int _lastArtifact = -1;

        public PvePath PvePath { get { return Share.User.Pve.Map.Path; } }

        public void Update()
        {
            if (Time.realtimeSinceStartup < _nextTimeCheck)
                return;
            _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
            PvePath path = PvePath;

            // Because && binds tighter than ||, the planned edit length is shown whenever the path
            // is idle, or in edit mode once it is nonzero; otherwise the running path's remaining
            // time is shown.
            TimeSpan left = path.Status == PveStatus.Idle || Share.PveAnimator.EditMode && Share.PveAnimator.EditPathTimelength != TimeSpan.Zero
                ? Share.PveAnimator.EditPathTimelength
                : path.TimeLeft();
            // _inited forces the first write even when left equals the default zero in _lastLeft.
            if (_lastLeft != left || !_inited)
            {
                _inited = true;
                _lastLeft = left;
                Timer.text = left > TimeSpan.Zero ? TimeUtils.ToUiString(left) : string.Empty;
            }

            int percent = Share.PveAnimator.RevealedPercent;
            if (_lastPercent != percent)
            {
                _lastPercent = percent;
                Percent.text = percent < 0 ? string.Empty : (percent + "%");
            }

            // Each set bit of the quest artifact mask counts once, so a mask with bits 0 and 2 set
            // shows "2/6".
            int artifact = global::Common.Nexus.Utils.NumberOfSetBits(Share.Quests.Artifact);
            if (_lastArtifact != artifact)
            {
                _lastArtifact = artifact;
                Artefact.text = "{0}/6".Formatted(artifact);
            }
        }

        public void OnArtifactClick()
        {
            Share.PrimaryScenes.ShowArtifactScene(false);
        }
    }
}
