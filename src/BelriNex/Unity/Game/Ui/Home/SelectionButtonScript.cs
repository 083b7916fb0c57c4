/*
 * Drives one action button of the selection panel: its cost, labels, boost countdown and enabled
 * look. SelectionLayer shows the button and calls these setters, and the Enabled flag it reports
 * changes only through SetEnabled.
 */
using System;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class SelectionButtonScript : MonoBehaviour
	{
		public Image Icon;
		public Button Button;
		public ResourceAmount Cost;
		public TextMeshProUGUI Label;
		public TextMeshProUGUI Label2;
		public TextMeshProUGUI ButtonTime;
		public GameObject TimeLeftLabel;
		public CountDownTimerScript CountDownTimer;
		public GameObject TutorialArrow;

		private bool _enabled = true;

		public bool Enabled
		{
			get { return _enabled; }
		}

		public void CheckCost()
		{
			if (Cost != null)
			{
				Cost.DoCheckEnough();
			}
		}

		public void SetBoostTime(TimeSpan value)
		{
			ButtonTime.text = value.ToUiString(string.Empty);
		}

		/// <summary>
		/// In the boosted state the button stops taking clicks, and its cost and labels give way to
		/// a countdown to end, with HomeScene.UpdateSelected passed to the timer as its action;
		/// SetButton undoes each of these changes.
		/// </summary>
		public void SetBoosted(DateTime end)
		{
			Button.interactable = false;
			Cost.gameObject.SetActive(false);
			Label.gameObject.SetActive(false);
			ButtonTime.gameObject.SetActive(false);

			TimeLeftLabel.SetActive(true);
			CountDownTimer.gameObject.SetActive(true);
			CountDownTimer.Set(end)
				.SetAction(Share.PrimaryScenes.HomeScene.UpdateSelected)
				.Start();
		}

		public void SetButton()
		{
			Button.interactable = true;
			Cost.gameObject.SetActive(true);
			Label.gameObject.SetActive(true);
			ButtonTime.gameObject.SetActive(true);

			TimeLeftLabel.SetActive(false);
			CountDownTimer.gameObject.SetActive(false);
			CountDownTimer.Stop();
		}

		public void SetRequest(int cost, DateTime end)
		{
			// A positive gem cost shows that cost with a countdown and dims the icon to half
			// alpha, while zero or less hides both and restores a white icon.
			if (cost > 0)
			{
				Cost.gameObject.SetActive(true);
				CountDownTimer.gameObject.SetActive(true);
				Icon.color = new Color(1, 1, 1, 0.5f);

				Cost.Set(ResourceId.Gems, cost);

				CountDownTimer.Set(end)
					.SetAction(Share.PrimaryScenes.HomeScene.UpdateSelected)
					.Start();
			}
			else
			{
				Cost.gameObject.SetActive(false);
				CountDownTimer.gameObject.SetActive(false);
				Icon.color = Color.white;
			}
		}

		public void SetButton(TimeSpan time, int cost)
		{
			SetButton();
			Cost.Set(ResourceId.Gems, cost);
			SetBoostTime(time);
		}

		public void SetEnabled(bool enable)
		{
			// Repeat calls with the same value do nothing, and Icon and Label may be unassigned.
			if (_enabled != enable)
			{
				_enabled = enable;

				Button.interactable = enable;
				if (Icon != null)
				{
					Icon.color = !enable ? new Color(1, 1, 1, 0.5f) : Color.white;
				}

				if (Label != null)
				{
					Label.color = Label.color.ChangeAlpha(enable ? 1 : 0.5f);
				}
			}
		}
	}
}
