/*
 * Lets the base button listener tint a UI Image. GetColor returns white until FindComponents has
 * found the Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
	[RequireComponent(typeof (Image))]
	public class ImageEventListener : UiButtonEventListener {
		public Image Image;

		public override void FindComponents() {
			Image = GetComponent<Image>();
			base.FindComponents();
		}

		protected override void SetColor(Color color) {
			Image.color = color;
		}

		protected override Color GetColor() {
			return Image != null ? Image.color : Color.white;
		}
	}
}
