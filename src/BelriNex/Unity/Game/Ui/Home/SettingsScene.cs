/*
 * A settings scene drawn over a transparent backing: the constructor creates its single
 * SettingsLayer, Update forwards to that layer, Init does nothing and no input state is created.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class SettingsScene : SceneBase
	{
		private readonly SettingsLayer _layer;

		public SettingsScene() : base("Settings", BackingSceneMode.Transparent)
		{
			_layer = InstantiateLayer<SettingsLayer>(Share.UiLayerManager, LayerUiMode.Base);
		}

		public override void Update()
		{
			_layer.Update();
		}

		protected override void Init()
		{
		}

		protected override IInputState CreateInputState(IList<Touch> touches)
		{
			return null;
		}
	}
}
