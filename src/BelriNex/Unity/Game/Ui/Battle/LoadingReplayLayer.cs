/*
 * Holds the label and cancel button of the replay loading layer.
 */
using TMPro;
using Unity.GameEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public class LoadingReplayLayer : UiLayerBase
	{
		public TextMeshProUGUI Label;
		public Button CancelButton;
	}
}
