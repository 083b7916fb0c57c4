/*
 * Base class that recolours a graphic in step with its parent Button's hover and press states,
 * while subclasses supply how the colour is read and written. SourceColor is the resting colour,
 * and the hover and press colours are SourceColor multiplied by the button's tints.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public abstract class UiButtonEventListener : MonoBehaviour
	{
		public Button ParentButton;
		public Color SourceColor;

		private bool _hovered = false;
		private bool _pressed = false;

		private Color _buttonHighlightedColor;
		private Color _buttonPressedColor;

		private Color HighlightedColor { get { return SourceColor * _buttonHighlightedColor; } }
		private Color PressedColor { get { return SourceColor * _buttonPressedColor; } }

		[Button("FindComponents")]
		public bool SetComponents;

		public virtual void FindComponents()
		{
			ParentButton = GetComponentInParent<Button>();
			UpdateColor();
		}

		protected abstract void SetColor(Color color);
		protected abstract Color GetColor();

		public float Multiplier = 1f;

		void Awake()
		{
			// Multiplier blends from white (0, no tint) to the button's own tint (1). A highlight
			// of grey 0.8 with Multiplier 0.5 gives a tint of 0.9. ParentButton must be assigned
			// before Awake.
			_buttonHighlightedColor = Color.Lerp(Color.white, ParentButton.colors.highlightedColor, Multiplier);
			_buttonPressedColor = Color.Lerp(Color.white, ParentButton.colors.pressedColor, Multiplier);
		}

		public void OnHover(bool value)
		{
			// Leaving the hover restores SourceColor even while the button is pressed. Entering it
			// shows the pressed colour if a press is still held.
			SetColor(!value ? SourceColor : (!_pressed ? HighlightedColor : PressedColor));
			_hovered = value;
		}

		public void OnClick(bool value)
		{
			SetColor(!value ? (!_hovered ? SourceColor : HighlightedColor) : PressedColor);
			_pressed = value;
		}

		public void UpdateColor()
		{
			SourceColor = GetColor();
		}
	}
}
