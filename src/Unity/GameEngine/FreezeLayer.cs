/*
 * A blocking UI layer that stays active while any freeze reason, loading reason or gem purchase
 * wait is pending. Freeze and ShowLoading add integer reasons to separate lists and ignore
 * duplicates. Every change ends in UpdateActive, which sets the Active flag and decides which of
 * the opaque, transparent and loading children are shown. Update also polls each frame, closing
 * the gem wait five seconds after it began and showing delayed loading once its time arrives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    public class FreezeLayer : UiLayerBase
    {
        public GameObject Opaque;
        public GameObject Transparent;
        public GameObject Loading;
        public GameObject GemsWaiting;
        public GameObject PurchaseProcessingText;

        float _closeGemsWaitAfter;

        bool _opaque;

        float _loadingShowTime;

        readonly List<int> _reasons = new List<int>();
        readonly List<int> _loadingReasons = new List<int>();

        protected override bool HaveCloseAnimation
        {
            get
            {
                return false;
            }
        }

        public void Freeze(int reason, bool opaque = true)
        {
            if (_reasons.Contains(reason))
            {
                return;
            }

            _reasons.Add(reason);
            // Opacity sticks: once any freeze asks for opaque, it stays until every freeze reason
            // is removed or Reset runs.
            _opaque |= opaque;
            UpdateActive();
        }

        public void Unfreeze(int reason)
        {
            if (!_reasons.Contains(reason))
            {
                return;
            }

            _reasons.Remove(reason);
            if (_reasons.Count == 0)
            {
                _opaque = false;
            }

            UpdateActive();
        }

        public void ShowLoading(int reason)
        {
            if (_loadingReasons.Contains(reason))
            {
                return;
            }

            _loadingReasons.Add(reason);
            UpdateActive();
        }

        public bool HasLoading(int reason)
        {
            return _loadingReasons.Contains(reason);
        }

        public void HideLoading(int reason)
        {
            if (_loadingReasons.Remove(reason))
            {
                UpdateActive();
            }
        }

        /// <summary>
        /// Clears the freeze reasons, the loading delay and the gem wait, but keeps the loading
        /// reasons, so a pending ShowLoading still holds the layer active.
        /// </summary>
        public void Reset()
        {
            _reasons.Clear();
            _opaque = false;
            _loadingShowTime = 0;
            SetWaitGemsBuy(false, false);
            UpdateActive();
        }

        public void SetLoadingTimeout(float showLoadingAfter)
        {
            // Stores the real time after which loading may appear; zero or a negative value means
            // no delay. UpdateActive clears it whenever the layer becomes inactive.
            _loadingShowTime = showLoadingAfter <= 0 ? 0 : Time.realtimeSinceStartup + showLoadingAfter;
        }

        public bool Freezed()
        {
            return Active;
        }

        public bool Freezed(int reason)
        {
            return Active && _reasons.Contains(reason);
        }

        public void Update()
        {
            // The deadline uses Time.time, which is scaled game time, while the loading delay uses
            // realtimeSinceStartup.
            if (_closeGemsWaitAfter > 0 && _closeGemsWaitAfter < Time.time)
            {
                SetWaitGemsBuy(false, false);
            }

            UpdateActive();
        }

        protected override void BackButtonPressed()
        {
        }

        public void WaitGemsBuy(bool wait, bool showText)
        {
            SetWaitGemsBuy(wait, showText);
            UpdateActive();
        }

        void SetWaitGemsBuy(bool wait, bool showText)
        {
            // Sets a deadline five seconds of game time ahead, or 0 to turn off the automatic
            // close.
            _closeGemsWaitAfter = wait ? Time.time + 5 : 0;

            if (GemsWaiting.activeSelf != wait)
            {
                GemsWaiting.SetActive(wait);
            }

            if (PurchaseProcessingText.activeSelf != showText)
            {
                PurchaseProcessingText.SetActive(showText);
            }
        }

        void UpdateActive()
        {
            bool hasLoading = _loadingReasons.Count > 0;
            // A visible gem wait or purchase text keeps the layer active even with no reasons.
            bool active = GemsWaiting.activeSelf || PurchaseProcessingText.activeSelf || _reasons.Count > 0 || hasLoading;
            // With no freeze reasons, both backdrops are hidden and loading shows only when it was
            // requested and any delay has passed.
            if (_reasons.Count == 0)
            {
                Opaque.SetActive(false);
                Transparent.SetActive(false);
                Loading.SetActive(_loadingShowTime <= 0 ? hasLoading : _loadingShowTime <= Time.realtimeSinceStartup && hasLoading);
            }
            else
            {
                Opaque.SetActive(_opaque);
                Transparent.SetActive(!_opaque);
                // With freeze reasons, loading also shows once a set delay has passed, even
                // without a loading reason, unless the gem wait is visible.
                Loading.SetActive(hasLoading || (_loadingShowTime > 0 && _loadingShowTime <= Time.realtimeSinceStartup && !GemsWaiting.activeSelf));
            }

            Active = active;
            if (!active)
            {
                _loadingShowTime = 0;
            }
        }

        public void OnApplicationPause(bool paused)
        {
            // When the application resumes, an open gem wait is closed.
            if (!paused && GemsWaiting.activeSelf)
            {
                WaitGemsBuy(false, false);
            }
        }
    }
}
