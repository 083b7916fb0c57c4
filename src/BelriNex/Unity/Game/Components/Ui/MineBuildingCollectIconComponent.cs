/*
 * Shows the collect icon above a mine building. Every CheckPeriod seconds of real time, Update
 * enables the icon when the mine can be collected. It marks the icon crowded when storage for the
 * produced resource is full, and forwards Fill changes to child components. Clicking the icon
 * calls the supplied collect delegate and forces a check on the next Update.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using static Unity.Utils.PoolManager;
using BelriNex.Model.Types;

namespace BelriNex.Unity.Game.Components.Ui
{
	class MineBuildingCollectIconComponent : UiOverModel, IUpdatableIcon
	{
		/// <summary>
		/// Scale profile shared with the expedition icon: scale 1.5 at distance 10, shrinking to
		/// 0.55 at distance 60.
		/// </summary>
		public static readonly UiJointTransformComponent.ScaleByDistance MineIconScaleByDistance = new UiJointTransformComponent.ScaleByDistance
			                                                                                  {MinDistance = 10f, ScaleOnMinDistance = 1.5f, MaxDistance = 60f, ScaleOnMaxDistance = 0.55f};


		public delegate void MineBuildingCollect(MineBuilding mine);

		private const float CheckPeriod = 0.5f;
		private readonly MineBuilding _building;
		private readonly MineBuildingCollect _onCollect;
		private readonly MineBuildingCollectIconSwitcher _iconSwitcher;
		private readonly AnimJump _animJump;
		private float _nextTimeCheck;
		private readonly float _animJumpStartTime;
		private BuildingFill _lastFill;

		public MineBuildingCollectIconComponent(MineBuilding building, MineBuildingCollect onCollect, GameObject buildingModel, PooledObject icon) : base(buildingModel, icon)
		{
			_building = building;
			_onCollect = onCollect;
			_iconSwitcher = icon.Model.GetComponent<MineBuildingCollectIconSwitcher>();
			_animJump = icon.Model.GetComponentInChildren<AnimJump>();
			// The jump animation stays off for the first 10 seconds of real time after this
			// component is created.
			_animJumpStartTime = Time.realtimeSinceStartup + 10f;
			_iconSwitcher.SetButtonAction(OnIconClick);
			ScaleIconByDistance = MineIconScaleByDistance;
		}

		public void UpdateNow()
		{
			// Zero is always in the past, so the next Update runs the check.
			_nextTimeCheck = 0f;
		}

		void OnIconClick()
		{
			_onCollect(_building);
			UpdateNow();
		}

		public override void Update()
		{
			if (Time.realtimeSinceStartup >= _nextTimeCheck)
			{
				_nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
				Enabled = _building.CanBeCollected;

				if (Enabled)
				{
					var crowded = Share.City.ResourceCapacityFilled(_building.MineLevel.ProductionResource) >= 1f;
					_iconSwitcher.Crowded = crowded;

					if (_animJump != null)
						_animJump.enabled = !crowded && Time.realtimeSinceStartup > _animJumpStartTime;
				}

				// _lastFill starts at the enum default, so the first check propagates the fill
				// whenever it differs from that default.
				if (_lastFill != _building.Fill)
				{
					_lastFill = _building.Fill;
					var ch = OwnerTransform.GetComponentsInChildren<IBuildingChangeFill>();
					foreach (var c in ch)
						c.SetFill(_lastFill);
				}
			}
			base.Update();
		}
	}
}
