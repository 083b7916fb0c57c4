/*
 * Drives a progress bar icon over either a building under construction or an obstacle being
 * collected. Each Update asks whichever model was given for time left and total duration, fills
 * the bar and refreshes the cached time text. It then shows or hides the icon through Enabled
 * before running the base update.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	internal class ProgressComponent : UiOverModel
	{
		private readonly Building _building;
		private readonly Obstacle _obstacle;
		private readonly BuildingProgressBar _progressUpdater;
		private int _lastSeconds;
		private string _lastStr;

		public ProgressComponent(GameObject buildingModel, Building building, PooledObject icon)
			: base(buildingModel, icon)
		{
			_building = building;
			_progressUpdater = icon.Model.GetComponent<BuildingProgressBar>();
		}

		/// <summary>
		/// Passes a null building to the other constructor, so the progress bar lookup is shared
		/// and Update takes the obstacle branches.
		/// </summary>
		public ProgressComponent(GameObject buildingModel, Obstacle obstacle, PooledObject icon)
			: this(buildingModel, (Building)null, icon)
		{
			_obstacle = obstacle;
		}

		public override void Update()
		{
			bool inProgress;
			if (_building != null)
				inProgress = _building.UnderConstruction;
			else
				inProgress = _obstacle != null && _obstacle.InCollectProgress();
			if (inProgress)
			{
				System.TimeSpan timeLeft;
				if (_building != null)
					timeLeft = _building.BuildTimeLeft();
				else
					timeLeft = _obstacle.CollectTimeLeft();
				System.TimeSpan totalTimeSpan;
				if (_building != null)
					totalTimeSpan = _building.NextLevelDescription.BuildTime;
				else
					totalTimeSpan = _obstacle.CollectDuration();
				var totalSeconds = (int)timeLeft.TotalSeconds;
				// Text is reformatted only when the whole-second count changes; 12.9 and 12.1
				// seconds left both give 12 and reuse the cached string.
				if (totalSeconds != _lastSeconds)
				{
					_lastSeconds = totalSeconds;
					_lastStr = global::Unity.Localization.TimeUtils.ToUiString(timeLeft, null, false, true);
				}
				var progress = (float)((double)timeLeft.Ticks / (double)totalTimeSpan.Ticks);
				// The bar shows the elapsed share: 30 s left of 120 s gives 0.25 remaining, so
				// 0.75 filled; the 0.04 floor keeps a sliver visible at the start.
				_progressUpdater.UpdateInfo(Mathf.Clamp(1f - progress, 0.04f, 1f), _lastStr);
				Enabled = true;
			}
			else
				Enabled = false;
			base.Update();
		}
	}
}
