/*
 * Layer for choosing the battle type. Init stores the PvP, PvE and go-home callbacks and wires the
 * header back button to go-home. Each button handler runs its callback only if it was set.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using BelriNex.Model;
	using BelriNex.Model.Types;
	using BelriNex.Model.User;
	using BelriNex.Unity.Game;
	using BelriNex.Unity.Game.Ui;
	using System;
	using TMPro;
	using global::Unity.GameEngine;
	using UnityEngine;

	public class PveChoiseBattleLayer : UiLayerBase
	{
		public WindowHeader Header;

		public ResourceAmount SearchVictimCost;

		Action _onChoisePve;

		Action _onChoisePvp;

		Action _onGoHome;

		public void Init(Action onChoisePvp, Action onChoisePve, Action onGoHome)
		{
			_onChoisePvp = onChoisePvp;
			_onChoisePve = onChoisePve;
			_onGoHome = onGoHome;

			Header.SetBack(OnClickButtonGoHome);
		}

		protected override void ActiveChanged(bool value)
		{
			if (value)
			{
				// The search cost is recomputed from the raid config for the current HQ level on
				// every activation, so it follows HQ upgrades.
				SearchVictimCost.SetAmount(Share.ConfigCity.Raid.AttackCost(Share.City.Buildings.HqLevel()).Value);
			}
		}

		void OnClickButtonGoHome()
		{
			if (_onGoHome != null)
			{
				_onGoHome();
			}
		}

		public void OnClickButtonChoisePvp()
		{
			if (_onChoisePvp != null)
			{
				_onChoisePvp();
			}
		}

		public void OnClickButtonChoisePve()
		{
			if (_onChoisePve != null)
			{
				_onChoisePve();
			}
		}
	}
}
