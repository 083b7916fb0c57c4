/*
 * Shows a popup asking the player to link their account to Facebook, Google Play or Game Center,
 * and decides when that popup should appear. CheckShow is the gate, and Show reuses one shared
 * layer instance. Show sets up the layer, picks which buttons to display, then loads its sprites
 * while the UI is frozen and activates the layer only once they arrive. Hiding the layer unloads
 * those sprites, and any successful link closes it.
 */
using System;
using TMPro;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Model.Types;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class PleaseLinkLayer : UiLayerWithFrame
    {
        public UnityEngine.UI.Image GirlImage;

        public UnityEngine.UI.Image BonusImage;
        public GameObject BonusPanel;
        public TextMeshProUGUI BonusText;

        public GameObject FacebookButton;
        public GameObject LinkPanel;
        public GameObject FacebookIcon;
        public GameObject GoogleIcon;
        public GameObject AppleIcon;

        private Action _onClose;

        /// <summary>
        /// One shared instance, created on the first Show and reused on every later call.
        /// </summary>
        private static PleaseLinkLayer _layer;

        public static void Show(Action onClose,bool onlyFacebook = false)
        {
            if (_layer == null)
            {
                _layer =
                    Share.UiLayerManager.InstantiateLayer<PleaseLinkLayer>(LayerUiMode.Popup);
            }

            // Kept hidden during setup so the layer only appears after
            // LoadImagesAndActivateLayer's callback.
            _layer.gameObject.SetActive(false);
            _layer.Init();
            _layer.SetClose(onClose);
            _layer.OnlyFacebook = onlyFacebook;
            _layer.LoadImagesAndActivateLayer();
        }

        public static void ForceClose()
        {
            if (_layer != null && _layer.Active)
            {
                _layer.Active = false;
            }
        }

        public LayeredScene<PleaseLinkLayer> Init()
        {
            Header.SetClose(Close);
            // Stores the current HQ level, so CheckShow stays silent until the HQ level changes.
            PlayerPrefs.SetInt("LastPleaseLinkHq",BuildingsUtils.HqLevel(Share.City.Buildings));
            return (LayeredScene<PleaseLinkLayer>)Scene;
        }

        public bool OnlyFacebook
        {
            set
            {
                FacebookButton.SetActive(value);
                // Exactly one of the Facebook button or the multi-platform panel is visible; the
                // platform icons are only adjusted when the panel shows.
                LinkPanel.SetActive(!value);
                if (LinkPanel.activeSelf)
                {
                    GoogleIcon.SetActive(Platform.AndroidWithEditor);
                    AppleIcon.SetActive(Platform.IPhoneWithEditor);
                }
            }
        }

        public void SetClose(Action onClose)
        {
            _onClose = onClose;
        }

        protected override void ActiveChanged(bool value)
        {
            if (value)
            {
                var quest = Share.ConfigCity.Quest[QuestsUtils.AssignFacebookQuest];
                // The displayed bonus is the gem reward of the Facebook-assignment quest config.
                BonusText.text = "PleaseLink.Bonus".Lang(quest.Reward[ResourceId.Gems]);
            }
            else
            {
                // Sprites are released on every hide; the next Show reloads them.
                UnloadImages();
            }
        }

        private void UnloadImages()
        {
            Share.ImageManager.UnloadSpriteFromImage(GirlImage);
            Share.ImageManager.UnloadSpriteFromImage(BonusImage);
        }

        private void LoadImagesAndActivateLayer()
        {
            // Input stays frozen under WaitForDownloadSprites until the load callback activates
            // the layer and unfreezes.
            Share.UiEngine.Freezer.Freeze((int)FreezeReason.WaitForDownloadSprites, true);
            Share.ImageManager.LoadLinkLayerImages(GirlImage, "helper_1", BonusImage, () =>
            {
                Active = true; //Enabled with images
                Share.UiEngine.Freezer.Unfreeze((int)FreezeReason.WaitForDownloadSprites);
            });
        }

        public void OnFacebookButton()
        {
            // An account that is already linked just closes the popup without starting a login.
            if(PlatformLoginUtils.Linked2Facebook){
                Close();
                return;
            }
            PlatformLoginUtils.FacebookLogin(OnPlatformLogin);
        }

        public void OnGoogleButton()
        {
            if(PlatformLoginUtils.Linked2GooglePlay){
                Close();
                return;
            }
            PlatformLoginUtils.GooglePlayLogin(OnPlatformLogin);
        }

        public void OnAppleButton()
        {
            if(PlatformLoginUtils.Linked2GameCenter){
                Close();
                return;
            }
            PlatformLoginUtils.GameCenterLogin(OnPlatformLogin);
        }

        private void OnPlatformLogin(bool result)
        {
            // A failed login leaves the popup open so the player can retry.
            if(result){
                Close();
            }
        }

        private void Close()
        {
            if (_onClose != null)
            {
                // The caller's callback runs before the layer deactivates.
                _onClose();
            }
            Active = false;
        }

        public static bool CheckShow(Action onClose)
        {
            if(Share.IsEditor){
                return false;
            }
            if (!Platform.MobileWithEditor)
            {
                return false;
            }
            var hqLevel = BuildingsUtils.HqLevel(Share.City.Buildings);
            // For example, HQ level 2 never shows the popup, while HQ level 3 can.
            if (hqLevel < 3)
            {
                return false;
            }
            if (!PlatformLoginUtils.LinkedToAny)
            {
                var lastHq = PlayerPrefs.GetInt("LastPleaseLinkHq",0);
                if(lastHq != hqLevel)
                {
                    // On the first prompt, lastHq is 0, so only the Facebook button shows. At HQ 3
                    // the stored value becomes 3, so later checks at HQ 3 return false. At HQ 4
                    // the full panel shows, except on Amazon or Samsung, which stay Facebook-only.
                    Show(onClose,lastHq == 0 || GamePlatform.Current == GamePlatformType.Amazon || GamePlatform.Current == GamePlatformType.Samsung);
                    return true;
                }
            }
            return false;
        }
    }
}
