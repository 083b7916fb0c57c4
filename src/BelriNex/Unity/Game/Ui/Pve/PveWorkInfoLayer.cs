/*
 * Tooltip for a PvE work point. Set fills the title, duration and reward from the work at that
 * cell. Each frame UpdateStatus asks the client whether the work can start there, shows either the
 * start button or a localized error, and decides whether the inherited route button is needed.
 * OnButton checks again before starting the work through the callback from Set.
 */
using BelriNex.Model.Config;
using TMPro;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui.Pve
{
    using System;
    using global::Common.Geometry;
    using Model.Types;
    using Model.User;
    using Resources = BelriNex.Model.Types.Resources;
    using UnityEngine;

    /// <summary>
    /// Слой с информацией о работе.
    /// </summary>
    public class PveWorkInfoLayer : PveTipLayerWithRouteButton
    {
        #region Fields

        public TextMeshProUGUI TimeText;
        public TextMeshProUGUI TitleText;
        public ResourceAmount Reward;
	    public GameObject Button;
        public TextMeshProUGUI Error;
        private Vector _workPoint;
        private Action<Vector> _onStart;
        /// <summary>
        /// Localization key of the error last shown, so the text is localized again only when the
        /// key changes.
        /// </summary>
        private String _lastText = null;

        #endregion

        #region Properties

        public override Vector RoutePos
        {
            get { return _workPoint; }
        }

        #endregion

        #region Functions

        public void Set(Vector workpoint, Action<Vector> onStart)
        {
            _workPoint = workpoint;
            _onStart = onStart;
            var work = Share.User.Pve.Map[workpoint].Content as PveWork;
            // A cell without a PveWork is logged and the method returns after storing the point
            // and callback, leaving the texts as they were.
            if (work == null)
            {
                Debug.LogError("Undefined PveWork at " + workpoint);
                return;
            }
            TimeText.text = work.Time.ToUiString(null, false, false);
            TitleText.text = Lang.Instance.GetOrDefault("Work.Name", work.Name, work.Name);
            Resources rew = work.Reward;
            // Only the first non-zero resource of the reward is shown.
            Reward.Set(rew.FirstNonZero(), rew[rew.FirstNonZero()], false);
            UpdateStatus();
        }

        public void OnButton()
        {
            // Status is refreshed first, so the click acts only if the work can still start now;
            // the layer hides before the callback runs.
            UpdateStatus();
            if (Button.activeSelf)
            {
                Active = false;
                _onStart(_workPoint);
            }
        }

        public override void Update()
        {
            // Runs before base.Update, so the route button's visibility is settled before the base
            // tints it.
            UpdateStatus();
            base.Update();
        }

        private void UpdateStatus()
        {
            var work = Share.Client.Pve.Work(_workPoint, false);

            String error = null;
            bool button = false;

            if (work == PveReply.TooFar)
            {
                // Too far is shown as an error only when there is no route button, since that
                // button offers the trip instead.
                if (RouteButton == null)
                    error = "Pve.ErrorToFar";
            }
            else if (work == PveReply.Sailing)
            {
                error = "Pve.ErrorSailing";
            }
            else if (work == PveReply.NotAvailable)
            {
                error = "Pve.ErrorWorkNotAvailable";
            }
            else if (work == PveReply.Success)
            {
                button = true;
            }
            else
            {
                // Any reply not listed above counts as not available.
                error = "Pve.ErrorWorkNotAvailable";
            }
            if (Button.activeSelf != button)
            {
                Button.SetActive(button);
            }
            if (error == null)
            {
                if (Error.gameObject.activeSelf)
                {
                    Error.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!Error.gameObject.activeSelf)
                {
                    Error.gameObject.SetActive(true);
                }
                if (error != _lastText)
                {
                    _lastText = error;
                    Error.text = LangUtils.Lang(error);
                }
            }

            if (RouteButton != null)
            {
                bool visible = !button && !QuestsUtils.InTutorial();
                // Если мы уже около точки работы - то и кнопка не нужна
                if (visible)
                {
                    Vector dist = Share.PveAnimator.GetPosition() - _workPoint;
                    // Manhattan distance: a ship at (4,5) and work at (5,5) give 1 + 0 = 1, which
                    // hides the button.
                    if (Mathf.Abs(dist.X) + Mathf.Abs(dist.Y) == 1)
                    {
                        visible = false;
                    }
                }

                if (RouteButton.activeSelf != visible)
                {
                    RouteButton.SetActive(visible);
                }
            }
        }
        #endregion
    }
}
