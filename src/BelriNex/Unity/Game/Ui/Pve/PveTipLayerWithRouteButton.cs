using System;
using Common.Geometry;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// Базовый класс для тултипов, в который можно добавить кнопку перехода в точку работы или мини-босса.
    /// </summary>
    public abstract class PveTipLayerWithRouteButton : TipLayer
    {
		#region Fields

        public GameObject RouteButton;

        private Action<Vector> _onClickFlyTo;
        private Func<Vector, bool> _enabledButton;
        private Image _routeButtonImage;

		#endregion

		#region Properties

        public abstract Vector RoutePos { get; }

		#endregion

		#region Functions

        public void InitRouteButton(Action<Vector> onClickFlyTo, Func<Vector, bool> enabledButton)
        {
            _onClickFlyTo = onClickFlyTo;
            _enabledButton = enabledButton;
        }

        /// <summary>
        /// A tip whose route button was not given a fly-to callback by InitRouteButton hides the
        /// button at start and clears its reference, so every RouteButton check then fails.
        /// </summary>
        public void Start()
        {
            if (RouteButton != null && _onClickFlyTo == null)
            {
                RouteButton.SetActive(false);
                RouteButton = null;
            }
        }

        public void OnClickButtonRoute()
        {
            // The tooltip closes before the fly-to callback runs.
            Active = false;
            if (_onClickFlyTo != null)
            {
                _onClickFlyTo(RoutePos);
            }
        }

        public virtual void Update()
        {
            // The Image is found once and kept; a missing callback counts as enabled.
            if (RouteButton != null && RouteButton.activeSelf)
            {
                if (_routeButtonImage == null)
                {
                    _routeButtonImage = RouteButton.GetComponent<Image>();
                }

                if (_routeButtonImage != null)
                {
                    // Greys the button out when the callback rejects the target; the button stays
                    // clickable.
                    _routeButtonImage.SetDisabledImage(_enabledButton != null && !_enabledButton(RoutePos));
                }
            }
        }

		#endregion
    }
}
