/*
 * Lets the player choose between PvP and PvE, built on the PvE selection layer. SetAndActivate
 * loads the layer's image asynchronously and shows the layer only if the scene is still active
 * when loading ends; otherwise it frees the image. Hiding the layer always unloads the image and
 * clears the loading flag.
 */
using BelriNex.Unity.Game.Ui.Pve;
using System;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class PvpOrPveLayer : PveSelectLayer
    {
        public RawImage PvpOrPveImage;
        private Action<bool, bool> _onChoisePve;
        private bool _loading;

        public override void OnSceneActivated()
        {
            // Stays hidden on scene activation; SetAndActivate shows it.
            Active = false;
        }

        public void Init(Action onChoisePvp, Action<bool, bool> onChoisePve, Action onGoHome)
        {
            // The PvE callback isn't passed to the base; OnPve calls this layer's two-argument
            // callback instead.
            base.Init(onChoisePvp, null, onGoHome);
            _onChoisePve = onChoisePve;
        }

        public void SetAndActivate(bool pvpArrow, bool pveArrow)
        {
            // Calls made while a load is pending are ignored, arrow flags included.
            if (_loading) return;
            ShowNoobsArrows(pvpArrow, pveArrow);
            if (!Active)
            {
                _loading = true;
                Share.ImageManager.LoadPvpOrPveSprite(PvpOrPveImage, () =>
                {
                    if (Scene.Active)
                    {
                        Active = true;
                        // The home scene's own arrow is hidden whenever this layer shows one.
                        if (pvpArrow || pveArrow)
                            Share.PrimaryScenes.HomeScene.Layer.HideNoobsArrow();
                    }
                    else
                        UnloadImages();
                    _loading = false;
                });
            }
        }

        public override void OnPve()
        {
            base.OnPve();
            if (_onChoisePve != null)
                _onChoisePve(ArrowPvp, ArrowPve);
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (!value)
            {
                UnloadImages();
                _loading = false;
            }
        }

        private void UnloadImages()
        {
            Share.ImageManager.UnloadSpriteFromTexture(PvpOrPveImage);
        }
    }
}
