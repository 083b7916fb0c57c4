/*
 * Fills a post-battle result screen from a battle's summary and handles closing it. Setup lights
 * the stars and writes the damage. It then takes one pooled unit panel for each used unit type and
 * each clan unit type whose count is above zero, parenting each panel under UnitsContent;
 * OnExitSceneStack returns those panels to the UI pool. Closing goes through the virtual CanClose,
 * and when that refuses, ClosePressed records the request instead of leaving the screen.
 */
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Battle {
	public abstract class BattleCompleteLayerBase : global::Unity.GameEngine.UiLayerBase {
		public GameObject Stars;
		public RectTransform UnitsContent;
		public TextMeshProUGUI Damage;

		protected bool Pve;
		protected bool War;

		public bool ClosePressed {
			get;
			private set;
		}

		public virtual void Setup(BelriNex.Model.Battle.Battle battle) {
			ClosePressed = false;
			Pve = battle.Pve;
			War = battle.War;
			int stars = battle.Summary.Stars;
			foreach (Transform star in Stars.transform) {
				// The post-decrement lights the first `stars` children of Stars: with 2 stars and
				// three children, the first two are active and the third is hidden.
				star.gameObject.SetActive(stars-- > 0);
			}
			Damage.text = battle.Summary.Damage + "%";
			foreach (var w in battle.Summary.UsedUnits) {
				if (w.Count > 0) {
					var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, 3);
					WeaponPanelScript script = panel.GetComponent<WeaponPanelScript>();
					script.SetFromWeapon(w);
					panel.transform.SetParent(UnitsContent.transform, false);
				}
			}
            //fill clan units
            foreach (var w in battle.Summary.ClanUnits) {
                if (w.Count > 0) {
					var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, 3);
					WeaponPanelScript script = panel.GetComponent<WeaponPanelScript>();
					script.SetFromWeapon(w);
                    // Clan panels are built the same way as used-unit panels, then flagged with
                    // SetClan(true).
                    script.SetClan(true);
					panel.transform.SetParent(UnitsContent.transform, false);
				}
			}
        }

		protected override bool HaveCloseAnimation => false;

		public virtual bool CanClose() {
			return true;
		}

		public void OnCloseClick() {
			if (QuestsUtils.InTutorial()) {
				Share.Statistic.SendEvent("wnd_victory_home_tap_" + Share.PrimaryScenes.BattleScene.BattleTutorialLevel, true);
			}
			if (CanClose()) {
				Share.PrimaryScenes.PopAfterBattle(Pve,War);
			} else {
				ClosePressed = true;
			}
		}

		protected override void BackButtonPressed() {
			OnCloseClick();
		}

		protected override void OnExitSceneStack() {
			Share.Pools.UiPool.AllChildrenToPool(UnitsContent.transform, true);
		}

		public override bool NoWarnings(bool red) {
			return true;
		}
	}
}
