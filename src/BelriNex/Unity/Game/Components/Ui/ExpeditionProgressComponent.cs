using System;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Pve;
using UnityEngine;
using static Unity.Utils.PoolManager;
using BelriNex.Model.Types;
using Common;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Components.Ui
{
	class ExpeditionProgressComponent : UiOverModel, IUpdatableIcon
	{
		private readonly Building _shipBuilding;
		private readonly PveShipTimer _progressUpdater;
		private readonly Action<Vector3> _doUnload;
		private float _nextTimeCheck;
		private const float CheckPeriod = 0.3f;
		private PveShipAtHomeBase _ship;
		private DateTime _lastStopTime;
		private double _lastStopTicks;

		public ExpeditionProgressComponent(Action<Vector3> doUnload, GameObject buildingModel, Building shipBuilding, PooledObject icon)
			: base(buildingModel, icon)
		{
			_shipBuilding = shipBuilding;
			_doUnload = doUnload;
			_progressUpdater = icon.Model.GetComponent<PveShipTimer>();
			_progressUpdater.Init(DoUnload);
		}

		public void UpdateNow()
		{
			_nextTimeCheck = 0f;
		}

		public override void Update()
		{
			if (Time.realtimeSinceStartup >= _nextTimeCheck)
			{
				_nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;

				if (_shipBuilding.UnderConstruction)
				{
					Enabled = false;
				}
				else
				{
					Enabled = true;
					var p = Share.User.Pve.Map.Path;
					var progress = 0f;
					var timeLeft = TimeSpan.Zero;
					var showIcon = p.Status == PveStatus.Idle;
					var showLoot = false;
					var canCollect = false;
					var resetStatus = false;

					bool showModel;
					if (showIcon)
					{
						var animation = Share.PveAnimator.InAnimation;
						if (p.AtHome)
						{
							if (animation)
							{
								if (!Share.PveAnimator.HasNewEvents())
								{
#if !NO_UNITY
									UnityEngine.Debug.Log("Skip animation return PVE ship to base");
#endif
									Share.Client.Pve.ResetPath(true);
									animation = false;
									resetStatus = true;
								}
								else if (Share.PveAnimator.AtLastPoint())
								{
									animation = false;
								}
							}
						}

						showModel = p.AtHome && !animation;
						if (showModel)
						{
							var loot = Share.User.Pve.Map.Ship.Hold;
							showLoot = loot != Resources.Empty;
							if (showLoot)
							{
								canCollect = true;
								for (var i = 0; i < Resources.All.Length; i++)
								{
									var res = Resources.All[i];
									if (loot[res] > 0 && Share.City.ResourceCapacityFilled(res) < 1f)
									{
										canCollect = false;
										break;
									}
								}
							}
						}
					}
					else
					{
						showModel = false;
						timeLeft = p.TimeLeft(true);
						if (timeLeft > TimeSpan.Zero)
						{
							var stop = p.TimeStop(true);
							if (_lastStopTime != stop)
							{
								_lastStopTime = stop;
								_lastStopTicks = (p.TimeStop(true) - p.Start).Ticks;
							}
							progress = 1f - (float)(timeLeft.Ticks / _lastStopTicks);
						}
					}
					_progressUpdater.UpdateInfo(showIcon && !QuestsUtils.InTutorial(), showLoot, canCollect, progress, timeLeft);
					UpdateShowShip(showModel);
					if (resetStatus)
					{
						if (showModel && _ship != null)
						{
							_ship.StartAnimationReturnToBase();
						}
					}
					ScaleIconByDistance = showLoot ? MineBuildingCollectIconComponent.MineIconScaleByDistance : UiJointTransformComponent.DefaultScaleIconByDistance;
				}
			}
			base.Update();
		}

		private void UpdateShowShip(bool showShipModel)
		{
			if (_ship == null)
				_ship = OwnerTransform.GetComponentInChildren<PveShipAtHomeBase>();

			if (_ship != null)
				_ship.UpdateShowShip(showShipModel, _shipBuilding.Level);
		}

		public void OnEnabled()
		{
			UpdateNow();
		}

		private void DoUnload()
		{
			UpdateNow();
			if (_doUnload != null)
				_doUnload(OwnerTransform == null ? WorldPosition : OwnerTransform.position);
		}
	}
}
