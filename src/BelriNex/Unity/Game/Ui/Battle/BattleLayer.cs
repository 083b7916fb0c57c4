/*
 * Battle HUD for attacks on other players, built on the shared battle layer. It adds rating or
 * clan-war point previews, a paid button to find the next opponent, a red alert line and a top
 * resource panel. Clicks leave this class through the NextVictimClicked and UnitActivated events.
 * Focus and pause changes stop or resume unit spawning in the battle scene.
 */
using BelriNex.Unity.Game.Ui.Common;
using Unity.GameEngine;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using static global::BelriNex.Model.User.Buildings;
using static global::BelriNex.Model.User.Weapons;
using BelriNex.Unity.Game.Components;
using Unity.Localization;
using Unity.Utils;
using Unity.Utils.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle {
	public class BattleLayer : BattleLayerBase {
		public GameObject NextVictimButton;
		public ResourceAmount SearchVictimCost;
		public TextMeshProUGUI WinRatingDelta;
		public TextMeshProUGUI DefeatRatingDelta;
		public TextMeshProUGUI ClanWarWinDelta;

		public AlertText RedAlert;
        public ResourcesPanelController ResourcesController;

		public event UnityAction NextVictimClicked;

		public event UnityAction<int> UnitActivated;

		protected override bool HaveCloseAnimation => false;

		public override void Init(Model.Battle.Battle battle, CampaignLevel pveLevel = null) {
			base.Init(battle, pveLevel);
            HideGemsResources();
            if (battle.War) {
                ClanWarWinDelta.text = battle.ClanWarPoints.ToString();
            } else {
                // Debug builds show the defender's current rating here instead of the victory
                // gain.
                WinRatingDelta.text = (!Share.IsDebug) ? battle.VictoryRatingGain.ToString() : battle.Defender.Info.Rating.ToString();
                int defeatDelta = -battle.DefeatRatingLoss;
                // The negated loss, such as -12 for a loss of 12, is passed by reference together
                // with the attacker's rating, so the battle can adjust it before it is displayed.
                battle.FixNegativeRatingDelta(ref defeatDelta, battle.Attacker.Rating);
                DefeatRatingDelta.text = defeatDelta.ToString();
            }
        }
        
		void HideGemsResources() {
			ResourceLayoutController resourceController = ResourcesController[ResourceId.Gems];
			if (resourceController != null) resourceController.gameObject.SetActive(false);
		}

		public void ShowNextVictimButton(bool enable) {
			if (QuestsUtils.InTutorial()) {
				NextVictimButton.SetActive(false);
			} else {
				// The button is never shown in the editor or during the tutorial. The cost label
				// is refreshed only when the button is offered, using the raid cost at the city's
				// HQ level.
				NextVictimButton.SetActive(enable && !Share.IsEditor);
				if (enable) {
					SearchVictimCost.SetAmount(Share.ConfigCity.Raid.AttackCost(Share.City.Buildings.HqLevel()).Value);
				}
			}
		}

		public void ShowAlert(string text, float timeout = 3f) {
			RedAlert.ShowText(text, timeout);
		}

		public void HideAlert() {
			RedAlert.Hide();
		}

		public void OnNextVictim() {
			NextVictimClicked?.Invoke();
			// The button stays hidden until ShowNextVictimButton shows it again.
			NextVictimButton.gameObject.SetActive(false);
		}

		protected override void OnUnitButton(int index) {
			UnitActivated?.Invoke(index);
		}

		void OnApplicationFocus(bool focusStatus) {
			((BattleScene)Scene).StopSpawn(!focusStatus);
		}

		void OnApplicationPause(bool pauseStatus) {
			((BattleScene)Scene).StopSpawn(pauseStatus);
		}

		public override void OnEndBattle() {
			// While units are fighting, ending the battle asks for confirmation and passes
			// base.OnEndBattle as the dialog's callback; otherwise it ends at once.
			if (Share.BattleService.Fighting)
				MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("Battle.EndBattle"), LangUtils.Lang("Battle.EndBattleConfirm"), () => base.OnEndBattle());
			else
				base.OnEndBattle();
		}

		public void SelectVictimMode(bool needNext = true) {
			ShowNextVictimButton(needNext);
			FastButton.SetActive(false);
		}

		public override void FightMode() {
			base.FightMode();
			ShowNextVictimButton(false);
			FastButton.SetActive(Share.IsDebug);
		}

		protected override void DrawResources() {
			base.DrawResources();
			// On top of the reward counters that base sets, the top panel shows the city's stock
			// plus what the summary has collected so far.
			ResourcesController.SetAmount(ResourceId.Gold, Share.City.Resources.Value.Gold + Battle.Summary.Resources.Gold);
			ResourcesController.SetAmount(ResourceId.Steam, Share.City.Resources.Value.Steam + Battle.Summary.Resources.Steam);
		}
	}
}
