/*
 * Builds the campaign screen and starts PvE battles from it. Set picks a layout prefab by the
 * campaign's level count, binds each OPveLevel panel in it to a level, adds up the stars, and
 * selects the panel to play next, which shows that level's remaining gold and steam. Panels call
 * back into Select and PveBattle. PveBattle asks which army to use. Battle then calls PveAttack
 * with false and, only on success, calls it again with true inside the battle-start callback.
 * Panel sprites are released when the layer deactivates or leaves the scene stack.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using global::Common.Nexus;
	using BelriNex.Model.Config;
	using BelriNex.Model.Pve;
	using BelriNex.Model.Types;
	using BelriNex.Unity.Game.Ui.Home;
	using BelriNex.Unity.Game.Ui.OPve;
	using System;
	using TMPro;
	using global::Unity.Localization;
	using global::Unity.Utils;
	using UnityEngine;

	public class PveCampaignLayer : UiLayerWithFrame, IPveLevelContainer
	{
		public Transform Content;

		public GameObject[] CampaignPrefabs;

		public GameObject CampaignUnavailableBlock;

		public GameObject ProgressBlock;

		public TextMeshProUGUI PveProgress;

		public TextMeshProUGUI PveGold;

		public TextMeshProUGUI PveSteam;

		private GameObject _pveContent;

		private OPveLevel _selected;

		private Action _onClose;

		private Action _onPrepareToStartBattle;

		/// <summary>
		/// Reset to false by every Set. It becomes true only after each panel has invoked the
		/// callback passed to its Set.
		/// </summary>
		public bool ReadyForActivation { get; private set; }

		private CampaignLevel _battleLevel;

		public void Init() { }

		public void Set(Model.Config.Campaign campaign, Action onPrepareToStartBattle, Action onClose)
		{
			ReadyForActivation = false;
			Header.SetText(Lang.Instance.TryGetText("Campaign.Name", campaign.Name));
			_onClose = onClose;
			_onPrepareToStartBattle = onPrepareToStartBattle;
			Header.SetClose(OnClose);
			Content.DestroyAllChildren();
			// The prefab array is indexed by the number of levels, so a 5-level campaign uses
			// CampaignPrefabs[5] and the array needs an entry at that index.
			_pveContent = Instantiate(CampaignPrefabs[campaign.Levels.Length]);
			_pveContent.transform.SetParent(Content, false);
			OPveLevel firstStar = null;
			OPveLevel currentLevel = null;
			_selected = null;
			var stars = 0;
			var needStars = 0;
			var levelIndex = 0;
			// The true argument includes inactive panels in the search.
			var panels = _pveContent.GetComponentsInChildren<OPveLevel>(true);
			var numChildren = panels.Length;
			// Counts down from the panel count and flips ReadyForActivation at zero. With no
			// panels the callback never runs, so the flag stays false.
			Action onChildrenInitSuccess = () =>
			                               {
				                               if (--numChildren <= 0)
				                               {
					                               ReadyForActivation = true;
				                               }
			                               };

			foreach (var panel in panels)
			{
				// levelIndex advances once per panel, in the order GetComponentsInChildren
				// returned them.
				panel.Init(this, campaign.Levels.GetOrLast(levelIndex++));
				panel.Set(onChildrenInitSuccess);
				stars += panel.LevelStars;
				// Each panel counts for 3 possible stars. Four panels holding 3, 2, 0 and 0 stars
				// show "5/12".
				needStars += 3;
				// Later panels overwrite earlier ones. currentLevel ends as the last attackable
				// panel under 3 stars, and firstStar as the last attackable panel of any star
				// count.
				if (panel.LevelStars < 3 && panel.CanAttack)
				{
					currentLevel = panel;
				}

				if (panel.CanAttack)
				{
					firstStar = panel;
				}
			}

			PveProgress.text = string.Format("{0}/{1}", stars, needStars);
			if (currentLevel != null)
			{
				Select(currentLevel);
				// The highlight is set only outside the tutorial and only when a taken quest
				// targets this level.
				currentLevel.Highlight = !QuestsUtils.InTutorial() && NeedForCompleteQuest(currentLevel);
			}
			else if (firstStar != null)
			{
				Select(firstStar);
			}
			else
			{
				// No panel can be attacked, so the resource texts are cleared and the unavailable
				// block is shown instead of the progress block.
				PveGold.text = string.Empty;
				PveSteam.text = string.Empty;
			}

			ProgressBlock.SetActive(firstStar != null);
			CampaignUnavailableBlock.SetActive(firstStar == null);
		}

		/// <summary>
		/// Scans the taken quests for a campaign-level completion condition on this panel's
		/// campaign whose level is at or above the panel's level id. A condition on level 7 matches
		/// panels with ids 7 and below. Quests the config returns as null are skipped.
		/// </summary>
		private bool NeedForCompleteQuest(OPveLevel c)
		{
			var takeQuests = Share.Quests.Taken;
			for (var i = 0; i < takeQuests.Count; i++)
			{
				var quest = Share.ConfigCity.Quest[takeQuests[i]];
				if (quest != null)
				{
					if (quest.CompleteCondition is CompleteCampaignLevelCondition)
					{
						var cond = (CompleteCampaignLevelCondition) quest.CompleteCondition;
						if (cond.Campaign == c.Level.Campaign.Id && cond.Level >= c.Level.Id)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The close request is ignored while the tutorial runs.
		/// </summary>
		internal void OnClose()
		{
			if (!QuestsUtils.InTutorial())
				_onClose();
		}

		/// <summary>
		/// Returns true only when the panel is already selected. Otherwise it deselects the old
		/// panel, selects the new one and returns false. The loot shown is the level's resources
		/// minus what was stolen, floored at 0: 1000 gold with 1200 stolen shows 0.
		/// </summary>
		public bool Select(OPveLevel panel)
		{
			if (_selected == panel)
			{
				return true;
			}

			if (_selected != null)
			{
				_selected.Selected(false);
			}

			_selected = panel;
			_selected.Selected(true);
			var level = _selected.Level;
			var pve = Share.User.Pve;
			var status = pve.LevelStatus(level);
			PveGold.text = Math.Max(0, level.Resources[ResourceId.Gold] - status.Stolen[ResourceId.Gold]).ToStringWithSpaces();
			PveSteam.text = Math.Max(0, level.Resources[ResourceId.Steam] - status.Stolen[ResourceId.Steam]).ToStringWithSpaces();
			return false;
		}

		private void StartBattle(Action battleStarter)
		{
			battleStarter();
		}

		public void PveBattle(CampaignLevel level)
		{
			if (QuestsUtils.InTutorial())
			{
				StatisticUtils.PlantBattleTap();
			}

			// Stored because the army-choice callbacks take no arguments and read the level from
			// this field.
			_battleLevel = level;
			Share.PrimaryScenes.ShowPveWhatArmy(level, BaseArmyBattle, ShipArmyBattle, _onClose);
		}

		private void ShipArmyBattle()
		{
			Battle(true);
		}

		private void BaseArmyBattle()
		{
			if (QuestsUtils.InTutorial())
			{
				StatisticUtils.PlantBattleFromBaseTap();
			}

			Battle(false);
		}

		private void Battle(bool shipArmy)
		{
			// While a battle request is pending, the call only logs how many seconds ago that
			// request was made.
			if (Share.Client.Battle.HasRequest)
			{
				Debug.LogWarningFormat("already has request {0} secs ago", (DateTime.UtcNow - Share.Client.Battle.RequestTime).TotalSeconds);
				return;
			}

			// Any result other than Success shows the can't-attack message and nothing else
			// happens. On success the second PveAttack, with true, runs after the battle scene is
			// prepared for this level.
			var result = Share.Client.Battle.PveAttack(_battleLevel, shipArmy, false);
			if (result == AttackResult.Success)
			{
				_onPrepareToStartBattle?.Invoke();
				StatisticUtils.PveStartBattle(shipArmy);
				StartBattle(() =>
				            {
					            Share.PrimaryScenes.BattleScene.PrepareForPve(_battleLevel, true);
					            Share.Client.Battle.PveAttack(_battleLevel, shipArmy, true);
				            });
			}
			else
			{
				MessageBoxLayer.ShowCantAttack(result);
			}
		}

		protected override void OnAddedToScene()
		{
			// The layer starts inactive when added to the scene and again on each scene
			// activation.
			Active = false;
		}

		public override void OnSceneActivated()
		{
			Active = false;
		}

		protected override void ActiveChanged(bool value)
		{
			// Deactivation frees the panels' loaded sprites but keeps the panels.
			if (!value)
			{
				ClearChildrenImages();
			}
		}

		/// <summary>
		/// Leaving the stack also destroys the layout. Clearing _pveContent makes later
		/// ClearChildrenImages calls return early.
		/// </summary>
		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();
			ClearChildrenImages();
			Content.DestroyAllChildren();
			_pveContent = null;
		}

		private void ClearChildrenImages()
		{
			if (_pveContent == null)
			{
				return;
			}

			var objectInAllChildren = _pveContent.ComponentInAllChildren<OPveLevel>();
			foreach (var c in objectInAllChildren)
			{
				c.ClearLoadedSprites();
			}
		}
	}
}
