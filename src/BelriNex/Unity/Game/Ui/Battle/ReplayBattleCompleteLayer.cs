/*
 * Fills the replay's battle result screen from a Battle. It shows remaining and gained gold and
 * steam, then either clan war point changes or rating changes for both sides, then both user
 * labels.
 */
using BelriNex.Model.Battle;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public class ReplayBattleCompleteLayer : BattleCompleteLayerBase
	{
		public ResourceAmount AvailableGold;
		public ResourceAmount AvailableSteam;
		public ResourceAmount GainGold;
		public ResourceAmount GainSteam;
		public GameObject AttackerRatingBlock;
		public GameObject DefenderRatingBlock;
		public TextMeshProUGUI DefenderRatingChange;
		public TextMeshProUGUI AttackerRatingChange;
		public GameObject AttackerClanWarPointsBlock;
		public GameObject DefenderClanWarPointsBlock;
		public TextMeshProUGUI AttackerClanWarPointsChange;
		public TextMeshProUGUI DefenderClanWarPointsChange;
		public UserLabelScript AttackerLabel;
		public UserLabelScript DefenderLabel;
		
		public override void Setup(BelriNex.Model.Battle.Battle battle)
		{
			base.Setup(battle);
			// The available amounts show AvailableResources minus the gains recorded in the
			// summary.
			var all = battle.AvailableResources - battle.Summary.Resources;
			AvailableGold.SetAmount((int) all.Gold);
			AvailableSteam.SetAmount((int) all.Steam);
			var gain = battle.Summary.Resources;
			GainGold.SetAmount((int) gain.Gold);
			GainSteam.SetAmount((int) gain.Steam);
			if (War)
			{
				AttackerRatingBlock.SetActive(false);
				DefenderRatingBlock.SetActive(false);
				AttackerClanWarPointsBlock.SetActive(true);
				DefenderClanWarPointsBlock.SetActive(true);
				// The reward entry is looked up by star count. Its Key scales the attacker's
				// points and its Value the defender's, both as parts of 10000, so 500 points with
				// a Key of 3000 show as +150.
				var value = Share.ConfigCity.Raid.ClanWarRewardPoints[battle.Summary.Stars];
				AttackerClanWarPointsChange.text = (battle.ClanWarPoints*value.Key/10000).ToString("+#;-#;0");
				DefenderClanWarPointsChange.text = (battle.ClanWarPoints * value.Value/ 10000).ToString("+#;-#;0");
			}
			else
			{
				AttackerClanWarPointsBlock.SetActive(false);
				DefenderClanWarPointsBlock.SetActive(false);
				AttackerRatingBlock.SetActive(true);
				DefenderRatingBlock.SetActive(true);
				// The three format sections print a plus sign for positive values, a minus for
				// negative values and a bare 0 for zero.
				DefenderRatingChange.text = battle.Summary.DefenderRatingChange.ToString("+#;-#;0");
				AttackerRatingChange.text = battle.Summary.AttackerRatingChange.ToString("+#;-#;0");
			}
			DefenderLabel.SetUser(battle.Defender.Id);
			AttackerLabel.SetUser(battle.Attacker.Id);
		}
		
		/// <summary>
		/// Asks the battle scene to play the replay again.
		/// </summary>
		public void OnReplayClick()
		{
			Share.PrimaryScenes.BattleScene.RestartReplay();
		}
	}
}
