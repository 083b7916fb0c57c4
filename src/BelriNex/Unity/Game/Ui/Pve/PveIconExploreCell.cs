/*
 * Exploration cell icon with three exclusive views: closed, in progress with a slider and text,
 * and done with a jump animation. UpdateIcon picks the view on each call from closed and percent,
 * and changes a component only when its value differs. Init must run first so the animation
 * component is cached.
 */
using System;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveIconExploreCell : MonoBehaviour
	{
		public GameObject ProgresContainer;
		public GameObject ProgresExclamation;
		public Slider ProgresSlider;
		public TextMeshProUGUI Text;
		public GameObject DoneContainer;
		public GameObject[] DoneExclamation;
		public GameObject ClosedContainer;
		public GameObject TutorialArrow;

		private Action _onClick;

		private Components.AnimJump _doneIconAnimation;

		public void Init(Action onClick)
		{
			_onClick = onClick;

			_doneIconAnimation = DoneContainer.GetComponent<Components.AnimJump>();
		}

		public void UpdateIcon(float percent, string text, bool exclamation, bool closed, bool showTutorialArrow)
		{
			if (TutorialArrow.activeSelf != showTutorialArrow)
			{
				TutorialArrow.SetActive(showTutorialArrow);
				// When the arrow turns on, the icon moves to the end of its parent, so it draws
				// above sibling icons.
				if (TutorialArrow.activeSelf)
					transform.SetAsLastSibling();
			}
			// Closed takes priority over progress. Otherwise a percent below 1 shows progress and
			// 1 or more shows done, so 0.99 still shows the slider.
			if (closed)
				SetContainer(false, false, true);
			else if (percent < 1f)
			{
				SetContainer(true, false, false);
				if (ProgresExclamation != null && ProgresExclamation.activeSelf != exclamation)
					ProgresExclamation.SetActive(exclamation);
				// The slider only moves when the value differs by more than 0.01, so small changes
				// leave it as it is.
				if (Math.Abs(ProgresSlider.value - percent) > 0.01f)
					ProgresSlider.value = percent;
				if (Text.text != text)
					Text.text = text;
			}
			else
			{
				SetContainer(false, true, false);
				// The jump animation is switched off while a quest dialog is open.
				if (_doneIconAnimation != null)
					_doneIconAnimation.enabled = !QuestsUtils.InDialog();
				if (DoneExclamation != null)
					foreach (var exclamationGameObject in DoneExclamation)
					{
						if (exclamationGameObject.activeSelf != exclamation)
							exclamationGameObject.SetActive(exclamation);
					}
			}
		}

		public void OnClickButton()
		{
			if (_onClick != null)
				_onClick();
		}

		private void SetContainer(bool progres, bool done, bool closed)
		{
			if (ProgresContainer.activeSelf != progres)
				ProgresContainer.SetActive(progres);
			if (DoneContainer.activeSelf != done)
				DoneContainer.SetActive(done);
			if (ClosedContainer != null && ClosedContainer.activeSelf != closed)
				ClosedContainer.SetActive(closed);
		}
	}
}
