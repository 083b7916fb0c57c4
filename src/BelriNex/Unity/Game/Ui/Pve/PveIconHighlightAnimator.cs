/*
 * Pulses an icon's alpha and scale and moves an exclamation marker up and down, sampling animation
 * curves with global game time every frame.
 */
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	[RequireComponent(typeof(Image))]
	public class PveIconHighlightAnimator : MonoBehaviour
	{
		private Image _image;
		private Color _color = Color.white;
		private Vector3 _scale = Vector3.one;
		public AnimationCurve ScaleCurve;
		public AnimationCurve AlphaCurve;

		public RectTransform Exclamation;
		public AnimationCurve ExclamationCurve;

		private const float AnimationTime = 1.8f;
		private const float ExclamationAnimationTime = 0.9f;

		public void Start()
		{
			if (_image == null)
				_image = GetComponent<Image>();
		}

		public void Update()
		{
			if (AlphaCurve.length > 0)
			{
				// Time is divided by 1.8 s, so one curve unit lasts 1.8 s, and repetition depends
				// on the curve's wrap mode. A curve with no keys is skipped.
				_color.a = AlphaCurve.Evaluate(Time.time / AnimationTime);
				_image.color = _color;
			}
			if (ScaleCurve.length > 0)
			{
				var scale = ScaleCurve.Evaluate(Time.time / AnimationTime);
				_scale.x = _scale.y = scale;
				gameObject.RectTransform().localScale = _scale;
			}
			if (Exclamation != null && ExclamationCurve.length > 0)
			{
				var anchoredPosition = Exclamation.anchoredPosition;
				// Only the y of the anchored position changes, on a 0.9 s time scale.
				anchoredPosition.y = ExclamationCurve.Evaluate(Time.time / ExclamationAnimationTime);
				Exclamation.anchoredPosition = anchoredPosition;
			}
		}
	}
}
