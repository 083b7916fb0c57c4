/*
 * Chooses which action buttons a selected building shows on a SelectionLayer, one
 * IBuildingVisitor.Visit per building kind, each calling ShowAction, ShowCollect, ShowBoost,
 * ShowBoosted or ShowRequest on the layer passed in. Producers and mines share ShowBoostable for
 * boost buttons. Traps total the reload cost of other disarmed traps. The clan bunker and ship add
 * their buttons once built.
 */
namespace BelriNex.Unity.Game.Ui.Home {
	using Model.Config;
	using Model.Types;
	using Model.User;
	using global::Common.Nexus;
	using global::Unity.Localization;
	using global::Unity.Utils;
	using UnityEngine;

	internal class BuildingActionUpdater : IBuildingVisitor {
		private readonly SelectionLayer _actionButtons;

		public BuildingActionUpdater(SelectionLayer actionButtons) {
			this._actionButtons = actionButtons;
		}

		void IBuildingVisitor.Visit(ProducerBuilding building) {
			if (building.UnderConstruction) {
				return;
			}
			// The sprite array is indexed from zero while the produce type is offset by one, so
			// ProduceType 1 picks element 0.
			var btn = _actionButtons.ShowAction(BuildingActionType.Produce, Share.PrefabLinks.UiLinks.Sprites.UiProduceActionSprite[(int)building.ProducerLevel.ProduceType-1]);
			// Since && binds tighter than ||, the arrow shows either when the tutorial is active
			// and needs a produce step, or whenever ForceLearnProduce is true.
			btn.TutorialArrow.SetActive(QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedProduce() || QuestsUtils.ForceLearnProduce());
			ShowBoostable(building);
		}

		/// <summary>
		/// Runs only when BoostAvailable returns 0. The cast assumes the building implements
		/// IBoostable, which holds for the producer and mine buildings that call it.
		/// </summary>
		private void ShowBoostable(Building building) {
			if (BuildingUtils.BoostAvailable(building) != 0) {
				return;
			}
			var boostable = (IBoostable)building;
			// While BoostStop is later than the building's Now, the boost is running, so a
			// countdown replaces the boost offer.
			if (boostable.BoostStop > building.Now) {
				_actionButtons.ShowBoosted(boostable.BoostStop);
			} else {
				var boostInfo = BuildingUtils.BoostInfo(building);
				_actionButtons.ShowBoost(boostInfo.Value, boostInfo.Key.Value);
				Cost cost;
				// The BoostAll button is added only when BoostAll reports Success and its cost
				// differs from this building's single boost cost, so it never duplicates the
				// single boost button.
				if (BuildingActions.BoostAll(Share.User,building.Description,out cost,false) == ChangeCityReply.Success && cost.Value != boostInfo.Key.Value) {
					_actionButtons.ShowAction(BuildingActionType.BoostAll, cost).SetBoostTime(boostInfo.Value);
				}
			}
		}

		void IBuildingVisitor.Visit(MineBuilding building) {
			if (building.UnderConstruction) {
				return;
			}
			_actionButtons.ShowCollect(Share.PrefabLinks.GetResourceSprite(building.MineLevel.ProductionResource), building.CanCollectNow);
			ShowBoostable(building);
		}

		void IBuildingVisitor.Visit(LaboratoryBuilding building) {
			_actionButtons.ShowAction(BuildingActionType.Research,null);
		}

		void IBuildingVisitor.Visit(TrapBuilding trap) {
			Cost single = trap.TrapLevelDescription.ReloadCost;
			if (trap.Disarmed) {
				_actionButtons.ShowAction(BuildingActionType.Reload, single);
			}
			// Sums the reload cost of every constructed, disarmed trap in the same parent that is
			// paid in the same resource, including this trap when it is disarmed.
			int subAll = 0;
			foreach (var d in BuildingsUtils.ConstructedBuildings<TrapBuilding>(trap.Parent)) {
				if (d.Disarmed && d.TrapLevelDescription.ReloadCost.Resource == single.Resource) {
					subAll += d.TrapLevelDescription.ReloadCost.Value;
				}
			}
			// Example: this trap is disarmed at cost 10 and one other is too, so subAll is 20 > 10
			// and ReloadAll shows 20. If only this trap is disarmed, subAll is 10 and nothing
			// extra shows. If this trap is armed, any positive sum shows ReloadAll.
			if (subAll > single.Value || subAll > 0 && !trap.Disarmed) {
				_actionButtons.ShowAction(BuildingActionType.ReloadAll, new Cost(single.Resource,subAll));
			}
		}

		/// <summary>
		/// These building kinds get no action buttons.
		/// </summary>
		void IBuildingVisitor.Visit(TowerBuilding building) {
		}

		void IBuildingVisitor.Visit(StorageBuilding building) {
		}

		void IBuildingVisitor.Visit(WallBuilding building) {
		}

		void IBuildingVisitor.Visit(BuilderBuilding building) {
		}

		void IBuildingVisitor.Visit(CampBuilding building) {
		}

		void IBuildingVisitor.Visit(HeroPlaceBuilding building) {
		}

		void IBuildingVisitor.Visit(ClanBunkerBuilding building) {
			// A bunker below level 1 gets no actions.
			if (building.Level<1) {
				return;
			}
			_actionButtons.ShowAction(BuildingActionType.MyClan, null);
			if (Share.User.Clan.Valid) {
				Cost requestCost = Share.City.Weapons.ImmediateRequestHelpCost();
				_actionButtons.ShowRequest(requestCost.Value, Share.City.Weapons.ClanUnits.NextRequest);
			}
		}

		void IBuildingVisitor.Visit(ShipBuilding building) {
			if (building.Level > 0) {
				_actionButtons.ShowAction(BuildingActionType.GotoPve, null);
			}
		}
	}
}
