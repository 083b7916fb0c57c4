/*
 * Draws a health bar whose fill width follows a 0..1 Hp value and turns red at or below
 * RedPercent, with an optional clan icon and an adjustable height.
 */
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public class HitPointsBar : MonoBehaviour 
	{
		public Image ClanIcon;
		public Image Fill;
		public float BiggerHeight = 20;
		public int RedPercent = 20;
		public Color RedColor = new Color(241/255f, 38/255f, 3/255f);

		private bool _inited;
		private Color _normalColor;
		private RectTransform _fillRect;
		private bool _redZone;
		private Vector2 _fillSizeDelta;
		private float _normalHeight;
		private float _hp = 1;

		public void Init(float scaleHeight, int clanImage)
		{
			var rect = (RectTransform)transform;
			var size = rect.sizeDelta;
			// The original colour, height and fill size are captured only once, so repeated Init
			// calls scale from the prefab values rather than from the last result. The Hp setter
			// relies on _fillRect being set here.
			if (!_inited)
			{
				_inited = true;
				_normalColor = Fill.color;
				_normalHeight = size.y;
				_fillRect = Fill.rectTransform;
				_fillSizeDelta = _fillRect.sizeDelta;
			}
			// A scaleHeight of 0 keeps the original height and 1 gives BiggerHeight; Mathf.Lerp
			// clamps the factor to that range.
			rect.sizeDelta = new Vector2(size.x, Mathf.Lerp(_normalHeight, BiggerHeight, scaleHeight));
			if (ClanIcon != null)
				if (clanImage == -1)
				{
					ClanIcon.gameObject.SetActive(false);
				}
				else
				{
					ClanIcon.gameObject.SetActive(true);
					ClanIconHelper.SetImage(ClanIcon, clanImage);
				}
		}

		public float Hp
		{
			get { return _hp; }
			set
			{
				if (_hp != value)
				{
					_hp = Mathf.Clamp01(value);
					// With RedPercent 20, an Hp of 0.2 gives 20 <= 20 and turns the bar red. The
					// colour is reassigned only when the zone changes.
					var redZone = _hp*100 <= RedPercent;
					if (redZone != _redZone)
					{
						_redZone = redZone;
						Fill.color = redZone ? RedColor : _normalColor;
					}
					_fillRect.sizeDelta = new Vector2(_fillSizeDelta.x*_hp, _fillSizeDelta.y);
				}
			}
		}
	}
}
