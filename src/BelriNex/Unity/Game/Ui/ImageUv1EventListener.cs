/*
 * Lets the base button listener tint an ImageUv1 graphic. The component is found before the base
 * setup runs, and GetColor returns white while Image is null.
 */
using UnityEngine;
using Unity.Utils.UiGraphics;

namespace BelriNex.Unity.Game.Ui {
	[RequireComponent(typeof(ImageUv1))]
	public class ImageUv1EventListener : UiButtonEventListener {
		public ImageUv1 Image;

		public override void FindComponents() {
			Image = GetComponent<ImageUv1>();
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
