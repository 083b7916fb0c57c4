/*
 * Feeds a production building's timer icon every frame: whether it is suspended, filled or idle,
 * the progress and remaining time of the first queued item, and a unit sprite. It also drives the
 * working animation, which runs only while the queue is non-empty, the building is finished and it
 * is not paused.
 */
using System;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using static Unity.Utils.PoolManager;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class ProducerComponent : UiOverModel
	{
		private readonly ProducerBuilding _building;
		private readonly BarracksTimer _timerUpdater;
		private int _lastDescriptionId;
		private readonly BuildingWorkingAnimationController _workingAnimationController;

		public ProducerComponent(GameObject buildingModel, ProducerBuilding building, PooledObject icon)
			: base(buildingModel, icon)
		{
			_building = building;
			_timerUpdater = icon.Model.GetComponent<BarracksTimer>();
			_workingAnimationController = new BuildingWorkingAnimationController(_building, OwnerTransform);
		}

		public override void Update()
		{
			var isConstructing = _building.UnderConstruction;
			Enabled = !isConstructing;
			var isWorking = _building.QueueCount > 0 && !isConstructing;
			var paused = _building.Paused;
			var filled = !isWorking && _building.Fill == BuildingFill.Filled;
			// Paused counts as suspended only while something is queued.
			var hasSuspended = !isWorking ? false : paused;
			TimeSpan timeLeft;
			Double percent = 0;
			if (Enabled && !hasSuspended && isWorking)
			{
				timeLeft = _building.FirstDurationLeft;
				var duration = _building.FirstDuration;
				// Fraction of the first item completed: with a 60 s duration and 15 s left, this
				// gives 0.75.
				percent = (double)(duration - timeLeft).Ticks / duration.Ticks;
			}
			else
			{
				timeLeft = TimeSpan.Zero;
			}
			_timerUpdater.UpdateInfo(hasSuspended, filled, !isWorking, (float) percent, timeLeft, GetSprite);

			_workingAnimationController.Update(isWorking && !paused);

			base.Update();
		}

		/// <summary>
		/// Returns a sprite only on the read where the production id changed. Otherwise it returns
		/// null, as it also does when the new id is 0.
		/// </summary>
		private Sprite GetSprite
		{
			get
			{
				Sprite sprite = null;
				var desId = _building.CurrentProductionDescriptionId;
				if (_lastDescriptionId != desId)
				{
					_lastDescriptionId = desId;
					if (_lastDescriptionId != 0)
					{
						sprite = Share.PrefabLinks.UnitLinks.GetWeaponSprite(_building.ProduceType, _lastDescriptionId);
					}
				}
				return sprite;
			}
		}
	}
}
