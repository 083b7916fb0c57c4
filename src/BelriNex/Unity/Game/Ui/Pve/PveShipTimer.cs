/*
 * Shows the state of the player's PvE ship as one of three panels (idle, travelling with a time
 * bar, or waiting to unload) from the values passed to each UpdateInfo call. The unload button
 * runs the action given to Init.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using System;
	using Components;
	using Home;
	using UnityEngine;
	using UnityEngine.UI;
	using global::Unity.Localization;

	public class PveShipTimer : MonoBehaviour
	{
		public GameObject IdleContainer;
		public GameObject NormalContainer;
		public GameObject UnloadContainer;
		public Image[] UnloadBg;
		public Sprite CrowdedSprite;
		public BuildingProgressBar ProgressBar;

		private bool _crowded = false;
		private Action _unloadPveShip;

		private int _lastSeconds;
		private string _lastStr;

		public bool Crowded
		{
			get { return _crowded; }
			set
			{
				if (_crowded != value)
				{
					_crowded = value;
					foreach (var img in UnloadBg)
					{
						img.overrideSprite = value ? CrowdedSprite : null;
					}
				}
			}
		}

		public void Init(Action unloadPveShip)
		{
			_unloadPveShip = unloadPveShip;
		}

		public void UpdateInfo(bool idle, bool unload, bool crowded, float percent, TimeSpan leftTime)
		{
			// Unload takes priority over idle, and each container is toggled only when its state
			// differs.
			if (IdleContainer.activeSelf != (idle && !unload))
			{
				IdleContainer.SetActive(idle && !unload);
			}
			if (UnloadContainer.activeSelf != unload)
			{
				UnloadContainer.SetActive(unload);
			}
			if (unload)
			{
				Crowded = crowded;
			}

			// Normal needs time left: with idle and unload both false and leftTime zero, all three
			// panels end up hidden.
			bool normal = !unload && !idle && leftTime > TimeSpan.Zero;
			if (NormalContainer.activeSelf != normal)
			{
				NormalContainer.SetActive(normal);
			}
			if (normal)
			{
				// Whole-second truncation keys the cached string, so formatting runs only when the
				// second value changes.
				int s = (int)leftTime.TotalSeconds;
				if (s != _lastSeconds)
				{
					_lastSeconds = s;
					_lastStr = leftTime.ToUiString(null, false, true);
				}
				ProgressBar.UpdateInfo(percent, _lastStr);
			}
		}

		public void OnUnloadButtonClick()
		{
			if (_unloadPveShip != null)
			{
				_unloadPveShip();
			}
		}
	}
}
