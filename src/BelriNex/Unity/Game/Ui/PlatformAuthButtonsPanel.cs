/*
 * Shows the platform sign-in buttons chosen by the caller and starts a login when one is clicked.
 * Init stores the callback that every click handler hands to PlatformLoginUtils, so Init has to
 * run before any button is pressed.
 */
namespace BelriNex.Unity.Game.Ui
{
    using System;
    using Common;
    using BelriNex.Unity.Game.Common;
    using UnityEngine;
    using global::Unity.Social;

    public class PlatformAuthButtonsPanel : MonoBehaviour
    {
        public GameObject ButtonGooglePlay;
        public GameObject ButtonGameCenter;
        public GameObject ButtonFacebook;
        private Action<bool> _onLogin;

        /// <summary>
        /// Each flag shows or hides its button; the callback replaces any one from an earlier Init.
        /// </summary>
        public void Init(bool showGoogle, bool showGameCenter, bool showFacebook, Action<bool> onLogin)
        {
            ButtonGooglePlay.SetActive(showGoogle);
            ButtonGameCenter.SetActive(showGameCenter);
            ButtonFacebook.SetActive(showFacebook);
            _onLogin = onLogin;
        }

        public void OnGooglePlayClick()
        {
            Debug.Log("Platform auth: Panel GooglePlay click: try login to GooglePlay");
            // Google Play login also receives the adapter's LastAuthenticate value along with the
            // shared callback.
            PlatformLoginUtils.GooglePlayLogin(this._onLogin, null, GooglePlayAdapter.LastAuthenticate);
        }

        public void OnGameCenterClick()
        {
            Debug.Log("Platform auth: Panel GameCenter click: try login to GameCenter");
            PlatformLoginUtils.GameCenterLogin(this._onLogin, null);
        }

        public void OnFacebookClick()
        {
            Debug.Log("Platform auth: Panel Facebook click: try login to Facebook");
            // Facebook login gets the shared callback and a false flag.
            PlatformLoginUtils.FacebookLogin(this._onLogin, false);
        }
    }
}
