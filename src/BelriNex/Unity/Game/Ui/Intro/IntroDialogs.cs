/*
 * Shows one intro dialog state at a time and makes the button clickable only while one is shown.
 * Hide lets states that have a QuestDialogLayerElement hide themselves instead of being
 * deactivated.
 */
using BelriNex.Unity.Game.Ui.Pve;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Intro {
	public class IntroDialogs : MonoBehaviour {
		public GameObject[] States;
		public Button Button;

		public void Show(int id) {
			Hide();

			States[id].SetActive(true);

			Button.interactable = true;
		}

		public void Hide() {
			Button.interactable = false;
			for (int i = 0; i < States.Length; i++) {
				var state = States[i];
				var ld = state.GetComponent<QuestDialogLayerElement>();
				if (ld != null) {
					ld.Hide();
				}
				else {
					state.SetActive(false);
				}
			}
		}
	}
}
