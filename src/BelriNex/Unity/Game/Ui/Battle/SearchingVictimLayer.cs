/*
 * Holds the label and cancel button of the victim search layer.
 */
using TMPro;
using Unity.GameEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public class SearchingVictimLayer : UiLayerBase
	{
		public TextMeshProUGUI Label;
		public Button CancelButton;
	}
}
