/*
 * Rating prompt. On activation it loads an NPC image under a freezer lock and shows the layer only
 * then; without an image field it shows at once. Good records a positive rating, while Close,
 * Later and Bad postpone the prompt based on the user's registration time converted to client
 * time. Each choice logs its label to statistics and closes the scene.
 */
using System;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class RateMeLayer : UiLayerWithFrame
    {
        public Image GirlImage;

        /// <summary>
        /// Binds the header close button to Close, which postpones the prompt, and returns the
        /// scene cast to its layered type.
        /// </summary>
        public LayeredScene<RateMeLayer> Init()
        {
            Header.SetClose(Close);
            return (LayeredScene<RateMeLayer>)Scene;
        }

        public void Good()
        {
            RateBelriNex.DoRate(true);
            StatisticUtils.RateMe("good");
            Scene.Close();
        }

        private DateTime RegTime()
        {
            return Share.Client.ServerToClientTime(Share.User.Registered);
        }

        public override void OnSceneActivated()
        {
            LoadImagesAndActivateLayer();
        }

        public override void OnSceneDeactivated()
        {
            base.OnSceneDeactivated();
            // Releases the sprite loaded by LoadImagesAndActivateLayer.
            Share.ImageManager.UnloadSpriteFromImage(GirlImage);
        }

        public void Close()
        {
            RateBelriNex.Postpone(RegTime());
            StatisticUtils.RateMe("close");
            Scene.Close();
        }

        public void Later()
        {
            RateBelriNex.Postpone(RegTime());
            StatisticUtils.RateMe("later");
            Scene.Close();
        }

        public void Bad()
        {
            RateBelriNex.Postpone(RegTime());
            StatisticUtils.RateMe("bad");
            Scene.Close();
        }

        private void LoadImagesAndActivateLayer()
        {
            if (GirlImage == null)
            {
                Active = true;
                return;
            }

            // Input stays frozen under the RateMe lock until the sprite has loaded and the layer
            // is active.
            Share.UiEngine.Freezer.Freeze(UiFreezerLock.RateMe, true);
            Share.ImageManager.LoadNpcSprite("helper_1", GirlImage, () =>
            {
                Active = true;
                Share.UiEngine.Freezer.Unfreeze(UiFreezerLock.RateMe);
            });
        }
    }
}
