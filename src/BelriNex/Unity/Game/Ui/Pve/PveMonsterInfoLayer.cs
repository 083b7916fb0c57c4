/*
 * Info panel for a PVE monster. Set fills in the power, fight time, localised name, reward and
 * vulnerability, and stores the position that RoutePos reports for the route button. The route
 * button is hidden during the tutorial.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveMonsterInfoLayer : PveTipLayerWithRouteButton
	{
		public TextMeshProUGUI PowerText;
		public TextMeshProUGUI TimeText;
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI VulnerabilityText;
		public ResourceAmount Reward;

		private Vector _routePos;
		
		public void Set(PveMonster monster, Vector pos)
		{
			// Kept so that RoutePos can return the position passed to the latest Set.
			_routePos = pos;
			if (RouteButton != null)
				RouteButton.SetActive(!QuestsUtils.InTutorial());

			// The displayed power is the monster's power divided by 100.
			PowerText.text = (monster.Power/100).ToString();
			TimeText.text = monster.FightTime.ToUiString();
			TitleText.text = Lang.Instance.TryGetText("Monster.Name", monster.Name);

			var reward = monster.Reward;
			// Only the reward's first non-zero resource is shown, together with its amount.
			Reward.Set(reward.FirstNonZero(), reward[reward.FirstNonZero()], false);

			// Only the first vulnerability is shown. When there is none, the text is cleared.
			if (monster.Vulnerability != null && monster.Vulnerability.Length > 0)
				VulnerabilityText.text = Share.ConfigCity.Unit[monster.Vulnerability[0]].DisplayName();
			else
				VulnerabilityText.text = string.Empty;

			Update(); //Hack reward ResourceAmount awake 
		}

		public override Vector RoutePos { get { return _routePos; } }
	}
}
