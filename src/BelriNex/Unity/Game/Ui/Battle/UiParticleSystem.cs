using Unity.Utils.UiGraphics;

namespace BelriNex.Unity.Game.Ui.Battle
{
    /// <summary>
    /// Particles drawn on the canvas as a UI graphic, so their sprite comes through ImageManager
    /// like an image's.
    /// </summary>
    public class UiParticleSystem : GraphicWithTextureAndSprite
    {
    }
}
