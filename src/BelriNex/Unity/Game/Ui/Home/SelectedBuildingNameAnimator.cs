/*
 * Shows the selected building's name, with or without a level line, tinted when its placement is
 * wrong. A change of name or level also plays a fade-and-scale-in. SetText updates the texts and
 * starts the timer, and Update advances alpha and scale until the animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Localization;
using Unity.Utils;
using TMPro;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class SelectedBuildingNameAnimator : MonoBehaviour
	{
		private const float AnimBeginScale = 0.2f;
		private const float AnimDuration = 0.5f;

		private static readonly Color WrongPositionColor = new Color(0.9764706f, 0.30588236f, 0.21960784f);

		public TextMeshProUGUI BuildingName;
		public TextMeshProUGUI BuildingLevel;
		public TextMeshProUGUI BuildingNameWithoutLevel;

		private RectTransform _rectTransform;
		private CanvasGroup _canvasGroup;
		private Color _normalNameColor;
		private float _timeStartAnimWidth;

		private string _lastBuildingName;
		private int _lastBuildingLevel;
		private bool _lastWrongPosition;
		private bool _inited;

		public void SetText(string buildingName, int level, bool wrongPosition)
		{
			// The first call records BuildingName's color as the normal color before this method
			// ever tints it.
			if (!_inited)
			{
				_inited = true;
				_normalNameColor = BuildingName.color;
			}

			if (buildingName == null)
			{
				buildingName = "";
			}

			// Only a name or level change animates, and a placement change alone just recolors;
			// null has already been mapped to empty, so null and empty count as the same name.
			var anim = _lastBuildingName != buildingName || _lastBuildingLevel != level;
			if (!anim && (wrongPosition == _lastWrongPosition))
			{
				return;
			}

			_lastBuildingName = buildingName;
			_lastBuildingLevel = level;
			_lastWrongPosition = wrongPosition;

			if (level > 0)
			{
				BuildingNameWithoutLevel.enabled = false;
				BuildingLevel.gameObject.SetActive(true);
				BuildingLevel.enabled = true;
				BuildingName.enabled = true;

				BuildingLevel.text = "Level".Lang() + " " + level;
				BuildingName.text = buildingName;
				BuildingName.color = !wrongPosition ? _normalNameColor : WrongPositionColor;
			}
			else
			{
				BuildingNameWithoutLevel.gameObject.SetActive(true);
				BuildingNameWithoutLevel.enabled = true;
				BuildingLevel.enabled = false;
				BuildingName.enabled = false;

				BuildingNameWithoutLevel.text = buildingName;
				BuildingNameWithoutLevel.color = !wrongPosition ? _normalNameColor : WrongPositionColor;
			}

			if (anim)
			{
				// An empty name leaves the start time at zero, which Update reads as no animation;
				// the direct Update call applies the first frame at once.
				_timeStartAnimWidth = string.IsNullOrEmpty(buildingName) ? 0 : Time.time;
				Update();
			}
		}

		public void Update()
		{
			if (_timeStartAnimWidth > 0)
			{
				var t = (Time.time - _timeStartAnimWidth)/AnimDuration;
				if (t >= 1)
				{
					t = 1;
					_timeStartAnimWidth = 0;
				}

				if (_rectTransform == null)
				{
					_rectTransform = transform as RectTransform;
					_canvasGroup = GetComponent<CanvasGroup>();
				}

				_canvasGroup.alpha = t;

				// Alpha rises linearly with t, while scale is 0.2 plus 0.8 times the eased value,
				// which gives 1.0 when the ease returns 1.
				t = AnimBeginScale + 0.8f*t.EaseOutBack();
				var size = new Vector3(t, t, t);

				BuildingLevel.transform.localScale = size;
				BuildingName.transform.localScale = size;
				BuildingNameWithoutLevel.transform.localScale = size;
			}
		}
	}
}
