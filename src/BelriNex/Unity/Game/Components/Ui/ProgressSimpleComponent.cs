/*
 * Progress bar icon over a model, filled by whoever sets Progress rather than computed on each
 * update.
 */
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	internal class ProgressSimpleComponent : UiOverModel
	{
		private float _progress;
		private readonly BuildingProgressBar _progressUpdater;

		public ProgressSimpleComponent(GameObject model, PooledObject icon)
			: base(model, icon)
		{
			_progressUpdater = icon.Model.GetComponent<BuildingProgressBar>();
		}

		public float Progress
		{
			get { return _progress; }
			set
			{
				_progress = Mathf.Clamp01(value);
				_progressUpdater.UpdateInfo(_progress, string.Empty);
				// A value of 1 or more clamps to 1 and hides the icon; any lower value shows it
				// again.
				Enabled = _progress < 1f;
			}
		}
	}
}
