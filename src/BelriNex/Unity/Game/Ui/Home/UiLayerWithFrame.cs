/*
 * Adds sounds on top of the base layer's own: an open-window sound when the layer becomes active
 * and a close-click sound when it becomes inactive.
 */
using BelriNex.Unity.Game.Audio;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class UiLayerWithFrame : UiLayerBase
    {
        // ReSharper disable InconsistentNaming
        public WindowHeader Header;
        // ReSharper restore InconsistentNaming

        protected override void PlaySound(bool active)
        {
            base.PlaySound(active);

            if (active)
            {
                AudioSoundExt.PlaySingle(AudioSounds.ButtonOpenWindow, false);
            }
            else
            {
                AudioSoundExt.PlaySingle(AudioSounds.CloseButtonClick, true);
            }
        }
    }
}
