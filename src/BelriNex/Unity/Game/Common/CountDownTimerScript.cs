/*
 * A Unity component that counts down to To and writes the remaining time into a TextMeshPro text
 * on the same object. It can also drive a progress bar and a percentage measured from _from to To,
 * and it fires OnZero once when the remaining time reaches zero. Time comes from NowFunc if set,
 * otherwise city time when a client exists, otherwise local DateTime.Now. The chainable Set
 * overloads restart counting, Start can self-start from StartSecs, and AnimatingChange eases a
 * sudden jump in remaining time over a duration.
 */
using System;
using Common.Nexus;
using Model.Types;
using BelriNex.Client;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Common
{
    public class CountDownTimerScript : MonoBehaviour
    {
        public DateTime To { get; private set; }
        private DateTime _from;
        public CountDownTimerOptions option;
        public int StartSecs;
        /// <summary>
        /// Last displayed unit value; -1 forces the text to redraw after a Set.
        /// </summary>
        private int _prevsec = -1;
        private bool _counting = true;
        private TMPro.TextMeshProUGUI _textpro;

        public Image ProgressBar;
        public TMPro.TextMeshProUGUI Percents;
        /// <summary>
        /// -1 forces the first percentage to be written.
        /// </summary>
        private int _lastPercents = -1;

        public Func<DateTime> NowFunc;

        public Action OnZero;

        public bool Updating
        {
            get { return _counting; }
        }

        private DateTime Now()
        {
            return NowFunc != null ? NowFunc() : Share.Client == null ? DateTime.Now : Share.City.Now;
        }

        public CountDownTimerScript SetNow(Func<DateTime> nowFunc)
        {
            NowFunc = nowFunc;
            return this;
        }

        public CountDownTimerScript Set(DateTime from, TimeSpan length)
        {
            Set(from, from + length);
            return this;
        }

        public CountDownTimerScript SetAction(Action a)
        {
            OnZero = a;
            return this;
        }

        public CountDownTimerScript Set(DateTime from, DateTime to)
        {
            // Leaves the timer alone when the range is unchanged and it is still counting, so the
            // display and any animation are kept.
            if (_from == from && to == To && _counting)
                return this;
            _from = from;
            Set(to);
            return this;
        }

        public CountDownTimerScript Set(DateTime to)
        {
            To = to;
            _prevsec = -1;
            _counting = true;
            // When the object has no text component, only the progress display updates.
            _textpro = gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            // Renders immediately instead of waiting a frame; OnZero can fire right here if To is
            // already past.
            Update();
            return this;
        }

        public CountDownTimerScript Set(TimeSpan time, bool updating)
        {
            Set(Now() + time);
            // Applied after the first render, so a paused timer still shows its starting value.
            _counting = updating;
            return this;
        }

        private bool _animatingStart;
        private float _animatingStartTime;
        private float _animatingDuration;
        private float _animatingAddon;
        private TimeSpan _animatingStartDiff;

        public void AnimatingChange(float duration)
        {
            _animatingStart = true;
            _animatingDuration = duration;
            // Records the remaining time now so the next Update can measure how far it jumped.
            _animatingStartDiff = To - Now();
        }

        public void SetUpdating(bool updating)
        {
            _counting = updating;
        }

        /// <summary>
        /// Clearing StartSecs makes a later Start do nothing; counting stops only when disable is
        /// true.
        /// </summary>
        public void Stop(bool disable = false)
        {
            StartSecs = 0;
            if (disable)
                _counting = false;
        }

        public void Start()
        {
            if (StartSecs > 0)
            {
                // _from is reset only when a progress display needs it.
                if (ProgressBar != null || Percents != null)
                    _from = Now();
                Set(Now() + TimeSpan.FromSeconds(StartSecs));
            }
        }

        public void Update()
        {
            if (!_counting)
            {
                _animatingStart = false;
                _animatingStartTime = 0;
                return;
            }

            TimeSpan remainingTime = To - Now();
            if (remainingTime < TimeSpan.Zero)
                remainingTime = TimeSpan.Zero;

            if (_animatingStart)
            {
                _animatingStart = false;
                // The jump is how much the remaining time dropped since AnimatingChange. Jumps
                // under 2 seconds, or a non-positive duration, are shown instantly.
                _animatingAddon = (float)(_animatingStartDiff - remainingTime).TotalMilliseconds;
                _animatingStartTime = _animatingAddon < 2 * 1000f || _animatingDuration <= 0 ? 0 : UnityEngine.Time.time;
            }

            if (_animatingStartTime > 0)
            {
                float value = (UnityEngine.Time.time - _animatingStartTime) / _animatingDuration;
                if (value >= 1f)
                {
                    _animatingStartTime = 0;
                }
                else
                {
                    // Adds back the part of the jump not yet animated. Example: a 10000 ms jump
                    // halfway through the duration shows 5000 ms extra.
                    remainingTime += TimeSpan.FromMilliseconds(_animatingAddon * (1f - value));
                }
            }

            // Tested after the animation offset is added, so an active animation delays OnZero.
            bool zero = remainingTime == TimeSpan.Zero && OnZero != null;

            string str = null;
            int sec;
            if (option == CountDownTimerOptions.MinSec || option == CountDownTimerOptions.Detailed)
            {
                sec = remainingTime.Seconds;
                // Text is rebuilt only when the displayed unit changes, to avoid formatting every
                // frame.
                if (sec != _prevsec)
                {
                    _prevsec = sec;
                    str = option == CountDownTimerOptions.MinSec ? TimeUtils.ToUiStringMinSec(remainingTime) : remainingTime.ToUiString(string.Empty, true, true);
                }
            }
            else if (option == CountDownTimerOptions.TwoLeading)
            {
                sec = TimeUtils.NumberForNotDetailedUiString(remainingTime);
                if (sec != _prevsec)
                {
                    _prevsec = sec;
                    str = remainingTime.ToUiString(string.Empty, false, true);
                }
            }

            if (str != null && _textpro != null)
                _textpro.text = str;

            UpdateProgress();

            if (zero)
            {
                // Cleared before the call so it fires once, and the action may install a new
                // OnZero.
                Action action = OnZero;
                OnZero = null;
                action();
            }
        }

        public void OnDisable()
        {
            _animatingStart = false;
            _animatingStartTime = 0;
        }

        private void UpdateProgress()
        {
            if (ProgressBar != null)
            {
                // Fraction of the span that has elapsed. Example: 30 s into a 120 s span gives
                // 0.25.
                ProgressBar.fillAmount = (float) ((Now() - _from).TotalMilliseconds / (To - _from).TotalMilliseconds);
            }

            if (Percents != null)
            {
                TimeSpan timeSpan = Now() - _from;
                // Integer percent, truncated, and written only when it changes.
                int percents = (int)(timeSpan.TotalMilliseconds * 100 / (To - _from).TotalMilliseconds);
                if (percents != _lastPercents)
                {
                    Percents.text = string.Format("{0}%", percents);
                    _lastPercents = percents;
                }
            }
        }
    }
}
