/*
 * Drives the icon over the player's PvE ship, which shows at most one of three panels: a countdown
 * bar, a work bar or an unload-hold button. SetProgress, SetWork and SetUnload each pick their
 * panel through SetContainers, and the button runs the action given to Init. Both bars share one
 * cached time string.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using System;
	using Components;
	using Home;
	using UnityEngine;
	using UnityEngine.UI;
	using global::Unity.Localization;

	public class PveShipIcon : MonoBehaviour
	{
		public GameObject ProgresContainer;
		public BuildingProgressBar Progress;
		public GameObject WorkingContainer;
		public BuildingProgressBar Working;
		public GameObject UnloadHoldContainer;
		public Image[] UnloadBg;
		public Sprite CrowdedSprite;
		private bool _crowded = false;
		private Action _unloadHoldClick;

		private int _lastSeconds;
		private string _lastStr;

		public bool Crowded
		{
			get { return _crowded; }            
			// Acts only on a change: swaps CrowdedSprite onto every UnloadBg image and, if the
			// hold container has an AnimJump, restarts it and keeps it stopped while crowded.
			set
			{
				if (_crowded != value)
				{
					_crowded = value;
					foreach (var img in UnloadBg)
					{
						img.overrideSprite = value ? CrowdedSprite : null;
					}
					var anim = UnloadHoldContainer.GetComponent<AnimJump>();
					if (anim != null)
					{
						anim.ResetAnim();
						anim.enabled = !_crowded;
					}
				}
			}
		}

		public void Init(Action unloadHoldClick)
		{
			_unloadHoldClick = unloadHoldClick;
		}

		public void SetProgress(float percent, TimeSpan left)
		{
			// A hidden bar with under 300 ms left stays hidden along with the other panels, so a
			// countdown that is about to finish is not shown at its end.
			if (ProgresContainer != null && !ProgresContainer.activeSelf && left < TimeSpan.FromMilliseconds(300))
			{
				SetContainers(false);
				return;
			}
			SetContainers(true);
			// Whole-second truncation: 12.9 s and 12.1 s both give 12, so the cached string is
			// reused.
			int s = (int)left.TotalSeconds;
			if (s != _lastSeconds)
			{
				_lastSeconds = s;
				_lastStr = left.ToUiString(null, false, true);
			}
			Progress.UpdateInfo(percent, _lastStr);

		}

		public void SetWork(float percent, TimeSpan left)
		{
			SetContainers(false, true);
			int s = (int)left.TotalSeconds;
			if (s != _lastSeconds)
			{
				_lastSeconds = s;
				_lastStr = left.ToUiString(null, false, true);
			}
			Working.UpdateInfo(percent, _lastStr);
		}

		public void SetUnload(bool crowded)
		{
			Crowded = crowded;
			SetContainers(false, false, true);
		}

		public void OnClickButtonUnloadHold()
		{
			if (_unloadHoldClick != null)
			{
				_unloadHoldClick();
			}
		}

		private void SetContainers(bool progresVisible, bool workingVisible = false, bool unloadVisible = false)
		{
			if (ProgresContainer != null)
			{
				ProgresContainer.SetActive(progresVisible);
			}
			if (WorkingContainer != null)
			{
				WorkingContainer.SetActive(workingVisible);
			}
			if (UnloadHoldContainer != null)
			{
				UnloadHoldContainer.SetActive(unloadVisible);
			}
		}
	}
}
