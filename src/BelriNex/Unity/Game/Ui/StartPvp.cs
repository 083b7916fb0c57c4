/*
 * Static entry point for starting a PvP battle from the UI. It runs a chain of gates: no units
 * leads to a barracks prompt; the editor runs a local test on a copy of the city; too little gold
 * leads to a buy dialog; an active shield leads to a confirmation. Only after these gates does it
 * search for an enemy. The buy dialog and the shield dialog call back into StartPvpBattle when
 * confirmed, so the whole check sequence runs again.
 */
using System;
using System.Collections.Generic;
using Common.Nexus.MiniJSON;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Pve;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui {
	public static class StartPvp {

		public static bool EnoughGoldForBattle {
			get {
				// Attack cost depends on the current HQ level.
				return Share.City.Resources.CanPay(Share.ConfigCity.Raid.AttackCost(Share.City.Buildings.HqLevel()));
			}
		}

		public static void StartPvpBattle() {
			StartPvpBattle(false);
		}

		public static void StartPvpBattle(bool skipMessage) {
			if (!Share.City.Weapons.HasUnitsWithClan) {
				MessageNoUnits();
				return;
			}
			if (Share.IsEditor) {
				Share.PrimaryScenes.BattleScene.PrepareForPve();
				// A JSON round trip deep-copies the city, so the editor test cannot change the
				// live city data.
				var clone = (Dictionary<string, object>) Json.Deserialize(Json.Serialize(Share.User.City.ToJson()));
				Share.Client.Editor.Test(clone, Share.IsPveEditor, true);
			} else {
				if (!EnoughGoldForBattle) {
					// After buying, the parameterless overload runs, so the shield check still
					// applies.
					MessageBuyGold(delegate { StartPvpBattle();});
					return;
				}
				UserLocalData.Set(PrefKeys.PvpStartPressed);
				if (Share.User.Shield > Share.City.Now && skipMessage == false) {
					// A true return means the dialog is showing. Its OK path re-enters with
					// skipMessage true to skip this check.
					if (ConfirmShield(() => StartPvpBattle(true))) {
						return;
					}
				}
				// If a PvE scene is on the stack, the scenes above it are popped first and
				// FindEnemy gets true.
				if (Share.PrimaryScenes.PveSceneMade() && Share.PrimaryScenes.PveScene.OnStack) {
					Share.Scenes.PopTill(Share.PrimaryScenes.PveScene);

					Share.PrimaryScenes.BattleScene.FindEnemy(true);
				} else {
					Share.PrimaryScenes.BattleScene.FindEnemy();
				}
			}
		}

		/// <summary>
		/// Returns false without calling onOk when the dialog is not shown, and the caller then
		/// proceeds directly.
		/// </summary>
		public static bool ConfirmShield(Action onOk) {
			if (SplitUtils.ShowShieldMessage() && !UserLocalData.Has(PrefKeys.DontShowLooseShield)) {
				MessageBoxLayer.ShowConfirmationDialogWithDontShow(
					LangUtils.Lang("MessageBox.Shield"),
					LangUtils.Lang("MessageBox.HaveShield"),
					LangUtils.Lang("MessageBox.Fight"),
					delegate {
						UserLocalData.SetShowLooseShield(MessageBoxLayer.DontShowValue() == false);
					    onOk();
					});
				return true;
			}
			return false;
		}

		public static void MessageNoUnits() {
			var barrack = Share.City.Buildings.FindBarracks();
			if (barrack != null) {
				if (barrack.UnderConstruction == false) {
					MessageBoxLayer.ShowZeroUnits(EnterBarracks);
				} else {
					// For barracks under construction, the offer finishes the build at once and
					// then opens the barracks.
					Action onBuy = () => {
						int index = barrack.Worker().Owner.FindIndex(barrack);
						Share.CityService.ImmediateBuild(index, true);
						EnterBarracks();
					};
					MessageBoxLayer.ShowZeroUnits(barrack, onBuy);
				}
			} else {
				MessageBoxLayer.ShowZeroUnits(StartBuildBarrack);
			}
		}

		private static void MessageBuyGold(Action onBuy) {
			// Offers ten battles' worth of resources by default, reduced to fit storage. For
			// example, a cost of 500 with capacity 3000 gives 5000, which is too much, so the
			// multiplier becomes 3000/500 = 6.
			int gainedResPercent = 10;
			var battleCost = Share.ConfigCity.Raid.AttackCost(Share.City.Buildings.HqLevel());
			var cost = battleCost * gainedResPercent;
			
			int capacity = Share.City.Buildings.ResourceCapacity(cost.Resource);
			if (cost.Value > capacity) {
				gainedResPercent = capacity / battleCost.Value;
				cost = battleCost * gainedResPercent;
			}
			string m = LangUtils.Lang("MessageBox.FindEnemy.BuyResources",
					cost.Value - Share.City.Resources.Value[cost.Resource], gainedResPercent);
			MessageBoxLayer.ShowNotEnough(cost, onBuy, m);
		}
		
		private static void StartBuildBarrack() {
			Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
			Share.PrimaryScenes.ShopScene.ShowArmyCategory();
		}

		public static void EnterBarracks() {
			Share.PrimaryScenes.HomeScene.EnterBarracks();
		}

		private static void ClosePve() {
			// Closes the top scene only when it is a PveScene.
			PveScene peek = Share.Scenes.TopScene as PveScene;
			if (peek != null) {
				peek.Close();
			}
		}
	}
}
