/*
 * Scene that owns a single UI layer of type TLayer, created in the constructor through the given
 * manager. Back-button presses and the NoWarnings check are passed to the layer, and the scene
 * creates no input state for touches.
 */
using System.Collections.Generic;

namespace Unity.GameEngine
{
    public class LayeredScene<TLayer> : SceneBase where TLayer : UiLayerBase
    {
        public readonly TLayer Layer;

        public LayeredScene(UiLayerManager manager, string name, BackingSceneMode backing = BackingSceneMode.Transparent, LayerUiMode mode = LayerUiMode.Base)
            : base(name, backing)
        {
            Layer = this.InstantiateLayer<TLayer>(manager, mode, true);
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            return null;
        }

        protected override void BackButtonPressed()
        {
            Layer.OnBackButtonPressed();
        }

        public override bool NoWarnings(bool red)
        {
            return Layer.NoWarnings(red);
        }
    }
}
