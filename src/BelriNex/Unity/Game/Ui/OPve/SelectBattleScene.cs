/*
 * The scene that hosts SelectBattleLayer. It creates and initialises the layer once, when the
 * scene is built. Show pushes the scene onto the scene stack, activation turns off backgrounds,
 * and no input state is created for it.
 */
using System.Collections.Generic;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.OPve
{
    /// <summary>
    /// Сцена выбора врага для атаки
    /// </summary>
    public class SelectBattleScene : SceneBase
    {
        /// <summary>
        /// Используемый слой
        /// </summary>
        private readonly SelectBattleLayer _layer;

        /// <summary>
        /// Создать
        /// </summary>
        public SelectBattleScene()
            : base("SelectBattle", BackingSceneMode.Default)
        {
            // The layer is created once per scene instance, so its islands are bound to it only
            // once.
            _layer = InstantiateLayer<SelectBattleLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
            _layer.Init();
        }

        public void Show()
        {
            Share.Scenes.Push(this);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            Share.Graphics.DisableBackgrounds();
        }

        #region [Parents]
        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            // Returns null, so no input state is set up for this scene.
            return null;
        }
        #endregion
    }
}
