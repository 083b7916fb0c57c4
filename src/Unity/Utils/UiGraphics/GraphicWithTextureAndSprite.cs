/*
 * A MaskableGraphic that keeps the inherited drawing and adds public texture and sprite fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils.UiGraphics
{
    public class GraphicWithTextureAndSprite : MaskableGraphic
    {
        public Texture texture;

        public Sprite sprite;
    }
}
