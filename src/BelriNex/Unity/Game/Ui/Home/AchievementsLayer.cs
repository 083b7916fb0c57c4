/*
 * Shows the list of achievements and quests, a total-completed counter and an optional wall-post
 * toggle. UpdateList refills the scroll optimizer with three callbacks. When a reward is taken,
 * the panel's id is remembered and a count of running reward animations goes up. When an animation
 * ends, the count goes down; at zero the list is rebuilt (quests) or scrolled to the first
 * uncollected item near the remembered one (achievements). While the layer is in the scene stack,
 * it subscribes to achievement and quest events and rebuilds the list on each.
 */
using Common.Nexus;
using static BelriNex.Unity.Game.Share;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Scroll;
using Unity.Localization;
using Unity.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class AchievementsLayer : UiLayerWithFrame
	{
		public ScrollRect ScrollRect;
		public TextMeshProUGUI TotalCompleted;

		public GameObject AchievementPrefab;
		public GameObject BaseQuestPrefab;

		public Transform QuestsContent;
		public Transform AchievementsContent;

		public SocnetWallpostToggle WallPostChecker;
		public AchievementsScrollOptimizer AchievementsScroll;

		/// <summary>
		/// Number of reward animations still playing; refreshing waits until it drops to zero.
		/// </summary>
		private int _inAnimationProcess;

		/// <summary>
		/// At most one of these identifies the last rewarded panel: an achievement id, or a quest
		/// id where -1 means none.
		/// </summary>
		private AchievementId? _achievId;
		private int _questId;

		#region IMPLEMENTATION

		public void Init(Action onClose)
		{
			Header.SetClose(onClose);
			WallPostChecker.ShareType = SocnetUtils.WallpostShareType.Achievement;
			AchievementsScroll.Init(this);
		}

		public void UpdateList()
		{
			AchievementsScroll.SetItems(OnRewardTaken, OnQuestRewardAnimationEnd, OnAchievementRewardAnimationEnd);

			var totalLevel = 0;
			var maxLevel = 0;

			foreach (AchievementId i in EnumUtils.Values<AchievementId>())
			{
				totalLevel += User.Achievements[i].Level;
				// Each achievement adds a maximum of 3 levels; for example, 10 achievements give a
				// maximum of 30.
				maxLevel += 3;
			}

			TotalCompleted.text = string.Format("{0}/{1}", totalLevel, maxLevel);
		}

		private void OnRewardTaken(PanelWithRewardAnimationBase panel)
		{
			_inAnimationProcess++;

			// Sharing happens only if the toggle is both shown and switched on.
			var share = WallPostChecker.gameObject.activeSelf && WallPostChecker.IsOn;

			var achPanel = panel as AchievementPanel;
			if (achPanel != null)
			{
				SocnetUtils.OnGetAchievement(achPanel.Id, achPanel.Level, share);

				_achievId = ((AchievementItemContent)achPanel.Content).Id;
				_questId = -1;

				return;
			}

			var questPanel = panel as BaseQuestPanel;
			if (questPanel != null)
			{
				SocnetUtils.OnGetQuestAchievement(questPanel.Quest, share);

				_questId = ((QuestItemContent)questPanel.Content).Id;
				_achievId = null;

				return;
			}
		}

		private void OnQuestRewardAnimationEnd()
		{
			_inAnimationProcess--;

			// Clamped at zero in case more ends arrive than starts.
			if (_inAnimationProcess <= 0)
			{
				_inAnimationProcess = 0;

				UpdateList();
			}
		}

		private void OnAchievementRewardAnimationEnd()
		{
			_inAnimationProcess--;

			if (_inAnimationProcess <= 0)
			{
				_inAnimationProcess = 0;

				var index = -1;
				if (_achievId != null)
				{
					// The index stays -1 when neither an achievement id nor a quest id is
					// remembered.
					index = AchievementsScroll.GetItemIndex(_achievId.GetValueOrDefault());
				}
				else
				{
					if (_questId >= 0)
					{
						index = AchievementsScroll.GetItemIndex(_questId);
					}
				}

				AchievementsScroll.ScrollToFirstUncollected(index);
			}
		}

		#endregion

		#region LCS

		protected override void OnEnterSceneStack()
		{
			// Removed in OnExitSceneStack with the same handlers, so events stop once the layer
			// leaves the stack.
			User.Achievements.Complete += OnAchievementComplete;
			User.Pve.Quests.QuestTaken += OnQuestTaken;
			User.Pve.Quests.QuestComplete += OnQuestComplete;
		}

		protected override void OnExitSceneStack()
		{
			User.Achievements.Complete -= OnAchievementComplete;
			User.Pve.Quests.QuestTaken -= OnQuestTaken;
			User.Pve.Quests.QuestComplete -= OnQuestComplete;
		}

		private void OnQuestComplete(int q)
		{
			UpdateList();

			// The toggle's reward is refreshed only for the wall-post quest, and only while the
			// toggle is shown.
			if (q == QuestsUtils.FacebookWallPostQuest && WallPostChecker.gameObject.activeSelf)
			{
				WallPostChecker.UpdateReward();
			}
		}

		private void OnQuestTaken(int q)
		{
			UpdateList();
		}

		private void OnAchievementComplete(AchievementId id, int level)
		{
			UpdateList();
		}

		#endregion

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);

			if (value)
			{
				// The toggle is hidden when wall posts aren't possible or during the tutorial.
				WallPostChecker.gameObject.SetActive(SocnetUtils.CanWallPost && !QuestsUtils.InTutorial());

				UpdateList();

				AchievementsScroll.ScrollToFirstUncollected();
			}
		}
	}
}
