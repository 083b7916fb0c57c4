using System;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using Unity.Localization;
using static Unity.Utils.PoolManager;
#if !NO_UNITY
using UnityEngine.UI;
#endif

namespace BelriNex.Unity.Game.Components.Ui
{
	public class LaboratoryComponent : UiOverModel
	{
		private readonly LaboratoryBuilding _building;
		private readonly LaboratoryTimer _timerUpdater;
		private int _lastDescriptionId;
		private readonly BuildingWorkingAnimationController _workingAnimationController;
		private int _lastSeconds;
		private String _lastStr;
		private bool _maxDone;
		private float _lastMaxDoneCalculated;

		public LaboratoryComponent(GameObject buildingModel, LaboratoryBuilding building, PooledObject icon)
			: base(buildingModel, icon)
		{
			_building = building;
			_timerUpdater = icon.Model.GetComponent<LaboratoryTimer>();
			_workingAnimationController = new BuildingWorkingAnimationController(_building, OwnerTransform);
		}

		public override void Update()
		{
			Enabled = !_building.UnderConstruction;
			if (!Enabled)
			{
				_lastMaxDoneCalculated = 0f;
			}

			var notActive = !_building.Busy;
			String str;
			if (notActive)
			{
				str = null;
				if (Time.realtimeSinceStartup - _lastMaxDoneCalculated > 3)
				{
					_lastMaxDoneCalculated = Time.realtimeSinceStartup;
					_maxDone = LaboratoryUtils.EverythingFinished();
				}
			}
			else
			{
				_lastMaxDoneCalculated = 0f;
				var timeLeft = _building.TimeLeft;
				var seconds = (int) timeLeft.TotalSeconds;
				if (seconds != _lastSeconds)
				{
					_lastSeconds = seconds;
					_lastStr = timeLeft.ToUiString();
				}
				str = _lastStr;
			}
			var progressF = 0f;
			if (str != null)
			{
				var duration = _building.RequiredDuration;
				progressF = (float) ((duration - WorkerUtils.DurationLeft(_building)).TotalSeconds/duration.TotalSeconds);
			}
			_timerUpdater.UpdateInfo(_maxDone, notActive, progressF, str, GetSprite());
			_workingAnimationController.Update(_building.Busy);
			base.Update();
		}

		private Sprite GetSprite()
		{
			Sprite sprite = null;
			int id = ((int)_building.ResearchType << 8) | _building.ResearchId;
			if (_lastDescriptionId != id)
			{
				_lastDescriptionId = id;
				if (_lastDescriptionId != 0)
				{
					sprite = Share.PrefabLinks.UnitLinks.GetWeaponSprite(_building.ResearchType, _building.ResearchId, 0);
				}
			}
			return sprite;
		}
	}
}
