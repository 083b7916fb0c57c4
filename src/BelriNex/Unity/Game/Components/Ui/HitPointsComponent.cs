using System;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;
using static Unity.Utils.PoolManager;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class HitPointsComponent : UiOverModel , ITickComponent
	{
		private const float AutoHidePeriod = 6f;
		private readonly LiveBattleObject _object;
		private readonly float _biggerUnit;
		private readonly bool _alwaysVisible;
		private readonly bool _autoHide;
		private int _lastHp = -1;
		private HitPointsBar _hitPointsBar;
		private UnitRecovered _unitRecovered;
		private float _hideAfter;

		public HitPointsComponent(LiveBattleObject obj, GameObject model, PoolOne pool, float biggerUnit, bool alwaysVisible = false, bool autoHide = false)
			: base(model, pool)
		{
			_object = obj;
			_biggerUnit = biggerUnit;
			_alwaysVisible = alwaysVisible;
			_autoHide = autoHide;
			Enabled = _alwaysVisible;
		}

		public static HitPointsComponent Create(BattleBuilding building, GameObject model)
		{
			if (building.Description.IsTrap)
				return null;

			return new HitPointsComponent(building, model, Share.Pools.BattlePool.GetPool(BattlePoolManager.Effect.BuildingHitPointsBar, 4), building.Description.SpecialType == SpecialBuilding.Hq ? 1f : 0.5f, false, building.Description.IsWall);
		}

		public void Tick()
		{
			if (_object.HitPoints == _lastHp)
			{
				if (_hideAfter > 0f && Time.time >= _hideAfter)
				{
					_hideAfter = 0f;
					Enabled = false;
				}
				return;
			}

			if (_lastHp > 0 && _object.HitPoints > _lastHp)
			{
				ShowRecovered();
			}
			_lastHp = _object.HitPoints;

			var hp = (float)_object.HitPoints / (float)_object.MaxHitPoints;
			if ((hp > 0f && hp < 1f) || _alwaysVisible)
			{
				if (!Enabled)
				{
					Enabled = true;
					CreatePooledObject();
				}

				if (Math.Abs(_hitPointsBar.Hp - hp) > 0.001f)
					_hitPointsBar.Hp = hp;

				if (_autoHide)
					_hideAfter = Time.time + AutoHidePeriod + _object.Id % 50 / 80f;
			}
			else
			{
				_hideAfter = 0f;
				if (Enabled)
				{
					Enabled = false;
				}
			}
		}

		protected override void CreatePooledObject()
		{
			base.CreatePooledObject();
			if (_hitPointsBar == null && Icon != null)
			{
				_hitPointsBar = Icon.Value.Model.GetComponent<HitPointsBar>();
				_hitPointsBar.Init(_biggerUnit, GetClanImage());
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			_hitPointsBar = null;
		}

		private int GetClanImage()
		{
			var unit = _object as BattleUnit;
			if (unit != null && unit.Side == BattleSide.Defender)
			{
				var ci = Share.PrimaryScenes.BattleScene.MainLayer.Victim.ClanInfo;
				if (ci != null)
					return ci.Icon;
			}
			return -1;
		}

		private void ShowRecovered()
		{
			if (OwnerTransform == null)
				return;

			if (_unitRecovered == null)
			{
				_unitRecovered = OwnerTransform.GetComponentInChildren<UnitRecovered>();
				if (_unitRecovered == null)
				{
#if !NO_UNITY
					UnityEngine.Debug.LogWarning("Undefined UnitRecovered at " + OwnerTransform.gameObject, OwnerTransform.gameObject);
#endif
					return;
				}
			}
			_unitRecovered.StartRecovery();
		}
	}
}
