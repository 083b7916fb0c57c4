/*
 * Shows one lazily created popup inviting the player to the mobile apps and stores in PlayerPrefs
 * when it was shown, so CheckTime can throttle it. Show reuses the layer, stores the close
 * callback and activates it. Activation loads the background sprite and deactivation unloads it.
 * Closing through the header or Ok runs the callback, and when the don't-show toggle is on, it
 * first pushes the saved time 10000 days ahead.
 */
using System;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class InviteToMobileLayer : UiLayerWithFrame
    {
        public Image BgImage;
        public Toggle DontShow;
        private Action _onOk;
        private static InviteToMobileLayer _layer;

        public static void Show(Action onClose)
        {
            if (_layer == null)
            {
                _layer = Share.UiLayerManager.InstantiateLayer<InviteToMobileLayer>(LayerUiMode.Popup);
            }
            _layer.gameObject.SetActive(false);
            _layer.Init();
            _layer.SetOk(onClose);
            _layer.Active = true;
        }

        public static void ForceClose()
        {
            if (_layer != null && _layer.Active)
            {
                _layer.Active = false;
            }
        }

        public LayeredScene<InviteToMobileLayer> Init()
        {
            Header.SetClose(Close);
            // Every display resets the throttle clock to now.
            SaveTime(DateTime.UtcNow);
            return Scene as LayeredScene<InviteToMobileLayer>;
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                Share.ImageManager.LoadShapeSprites(BgImage);
            }
            else
            {
                Share.ImageManager.UnloadSpriteFromImage(BgImage);
            }
        }

        private void Close()
        {
            if (DontShow.isOn)
            {
                // A saved time far in the future makes UtcNow minus it negative, so CheckTime
                // stays false for about 27 years.
                SaveTime(DateTime.UtcNow + TimeSpan.FromDays(10000));
            }
            if (_onOk != null) _onOk();
            Active = false;
        }

        public void OnGoogle()
        {
            RateBelriNex.OpenGooglePlayWin();
        }

        public void OnApple()
        {
            RateBelriNex.OpenAppStoreWin();
        }

        public void OnOk()
        {
            Close();
        }

        public static void SaveTime(DateTime time)
        {
            PlayerPrefs.SetString("LastMobileInvite", time.ToBinary().ToString());
        }

        public static bool CheckTime()
        {
            var lastTimeString = PlayerPrefs.GetString("LastMobileInvite", "0");
            // A missing key gives "0", which FromBinary turns into tick 0 (year 1), so the first
            // check is true; ToBinary keeps the Kind, so UTC round-trips.
            var lastTime = DateTime.FromBinary(long.Parse(lastTimeString));
            // True only after more than 6 hours; e.g. shown at 09:00, true from just after 15:00.
            return DateTime.UtcNow - lastTime > TimeSpan.FromHours(6);
        }

        public void SetOk(Action onOk)
        {
            _onOk = onOk;
        }
    }
}
