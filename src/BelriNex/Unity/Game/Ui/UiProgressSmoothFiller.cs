/*
 * Drives a resource counter text and a fill image toward target values, either at once or by
 * interpolating in Update, which the owner must call every frame. SetValues stores the targets and
 * picks snapping or animation; _startTime above zero marks an animation in progress.
 */
namespace BelriNex.Unity.Game.Ui
{
	using global::Unity.Localization;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// может плавно увеличить или уменьшить значения
	/// </summary>
	public class UiProgressSmoothFiller
	{
		public bool Smooth = true;
		public TextMeshProUGUI ResourceAmount;
		public Image FillerImage;

		public float MaxFillTime;

		float _fillTime;

		long _capacity, _resource;
		
		long _currentValue, _startValue;
		float _startTime;

		long _addonValue;
		long _currentAddonValue, _startAddonValue;

		public void SetValues(long resource, long capacity, long addonValue = 0, bool instant = false)
		{
			var saveCapacity = _capacity;
			_capacity = capacity;
			_resource = resource;
			_addonValue = addonValue;

			if(_capacity != saveCapacity || !Smooth || instant)
			{
				_currentValue = _resource;
				_currentAddonValue = _addonValue;
				_startTime = 0;
				UpdateComponents();
			}
			else
			{
				if(_currentValue != _resource ||
					_currentAddonValue != _addonValue)
				{
					float dVal = Mathf.Abs(_resource - _currentValue);
					// Time grows with the resource change only, up to a difference of 25: with
					// MaxFillTime 1, a change of 10 takes 0.4 s and a change of 25 or more takes 1
					// s.
					_fillTime = dVal < 25 ? Mathf.Lerp(0, MaxFillTime, dVal/25) : MaxFillTime;
					_startValue = _currentValue;
					_startAddonValue = _currentAddonValue;
					_startTime = Time.time;
				}
			}
		}

		public void Update()
		{
			if(_startTime > 0)
			{
				float dTime = (Time.time - _startTime) / _fillTime;
				// Mathf.Lerp clamps its factor to 0..1, so a late frame lands exactly on the
				// target.
				_currentValue = (int)Mathf.Lerp(_startValue, _resource, dTime);
				_currentAddonValue = (int) Mathf.Lerp(_startAddonValue, _addonValue, dTime);
				UpdateComponents();

				if(dTime >= 1)
				{
					_startTime = 0;
				}
			}
		}

		private void UpdateComponents()
		{
			if(this.ResourceAmount != null)
			{
				this.ResourceAmount.text = _currentValue.ToStringWithSpaces();
			}

			if(FillerImage != null)
			{
				// The bar shows resource plus addon against capacity: 40 plus 10 of 100 fills
				// half.
				FillerImage.fillAmount = (_currentValue + _currentAddonValue)/(float)_capacity;
			}
		}
	}
}
