/*
 * Runs the home screen's quest tip and achievements badge. Every two seconds of real time, Update
 * either refreshes the progress in the current tip, or, when progress has not changed, picks a
 * quest with FindAppropriateQuest, shows its name, progress and reward in a lazily created tip
 * panel and notifies the SetAction callback. A pointing hand is scheduled through _handNextTime
 * until the player has clicked tips three times, a count kept in UserLocalData. UpdateUnseen
 * separately counts uncollected achievement levels and collectable quests for the badge.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using Unity.Localization;
using UnityEngine;

#pragma warning disable 649

namespace BelriNex.Unity.Game.Ui.Home
{
	public class HomeAchievementsBlock : MonoBehaviour
	{
        public GameObject UnseenObj;
        public GameObject Hand;

		private float _lastCheckTime;
		private UnseenNotifierIndicator _unseenIndicator;
		private TipPanelController _tipPanel;
		private Action<int> _onTipUpdated;
		private int _clickedQuest;
        private int _tipClicksCount;
        private float _handNextTime;
        /// <summary>
        /// Delays in seconds of real time: the first hand after a new tip, then the repeats.
        /// </summary>
        private const float HandFirstShowTime = 10;
        private const float HandNextShowTime = 30;
	    /// <summary>
	    /// Allows at most one counted click per tip change; set when a new tip quest is chosen and
	    /// cleared by the first click.
	    /// </summary>
	    private bool _canCountTipClick;

		/// <summary>
		/// Progress last shown in the tip text; a max of 0 or 1 means no counter suffix.
		/// </summary>
		private int _tipProgressCurrent, _tipProgressMax;
		private ProgressConditionVisitor _progressVisitor;
	    private bool _forceShowHand;

		public void SetAction(Action<int> onTipUpdated)
		{
			_onTipUpdated = onTipUpdated;
		}

		/// <summary>
		/// True from the third recorded click on; from then on the hand is neither scheduled nor
		/// shown.
		/// </summary>
		private bool TipsClickedEnough
		{
            get { return _tipClicksCount > 2; }
		}

		/// <summary>
		/// Quest the tip is about; 0 means there is no tip quest.
		/// </summary>
		public int TipQuestId { get; private set; }

		public void Start()
		{
		    _tipClicksCount = UserLocalData.TipsClickCount;
            Lang.Instance.LanguageChanged += OnLanguageChanged;
		}

	    public void HideCurrent()
        {
	        if (_tipPanel != null)
	        {
		        _tipPanel.UpdateText(null);
	        }
	    }

	    public bool Shown()
	    {
	        return _tipPanel != null && _tipPanel.gameObject.activeSelf;
	    }

        public void Update()
		{
			if (Share.Graphics.Camera3D.AnimatorMoving)
				return;

			// _lastCheckTime only advances once CanChangeTip passes, so while tips are blocked the
			// check repeats every frame instead of every two seconds.
			if (Time.realtimeSinceStartup > _lastCheckTime + 2)
			{
				if (!CanChangeTip())
                    return;
				
                _lastCheckTime = Time.realtimeSinceStartup;
				// True means the current quest's counter moved, so only the text is rewritten and
				// no new quest is searched for.
				if (UpdateTipQuestProgress())
				{
					if (_tipPanel != null)
					{
						_tipPanel.TipText.text = GetTipTextForQuest(Share.ConfigCity.Quest[TipQuestId]);
					}
				}                
                else if(!Share.PrimaryScenes.HomeScene.SelectedNewBuilding())
				{
					Quest quest = FindAppropriateQuest();
					int bestQuestId = quest != null ? quest.Id : 0;
					// While the best quest stays the same nothing happens; a change refreshes
					// progress, re-arms click counting, updates the text, reschedules the hand and
					// notifies the callback.
					if (bestQuestId != TipQuestId)
					{
						TipQuestId = bestQuestId;
						// Called for its side effect of storing the new quest's progress before
						// GetTipTextForQuest reads it.
						UpdateTipQuestProgress();
					    _canCountTipClick = true;
						if (_tipPanel == null)
						{
							CreateTipPanel();
						}

						if (_tipPanel != null)
						{
							_tipPanel.UpdateText(GetTipTextForQuest(quest));
						}

						// One-time quests (see OneTimer) get no hand; a zero time disables the
						// hand check below.
						if (TipQuestId > 0 && !OneTimer(TipQuestId))
						{
						    SetHandNextTime(HandFirstShowTime);
									
						}
						else
						{
							_handNextTime = 0;
						}

						Hand.SetActive(false);

						if (_onTipUpdated != null)
						{
							_onTipUpdated(TipQuestId);
						}
					}
				}
			}

		    // Once _handNextTime has passed, the hand is shown unless enter actions are running,
		    // which restarts the wait, or a new building is selected or the congratulations layer
		    // is active, which leaves the schedule alone so the check repeats on later frames.
		    if (!TipsClickedEnough && TipQuestId > 0 && _handNextTime > 0 && !Hand.activeSelf && Time.realtimeSinceStartup > _handNextTime)
			{
				if (Share.PrimaryScenes.HomeScene.InEnterActions)
				{
					SetHandNextTime(HandFirstShowTime);
				}
				else
				{
					if (!Share.PrimaryScenes.HomeScene.SelectedNewBuilding() && !Share.PrimaryScenes.HomeScene.CongratulationsLayer.Active)
					{
						var hc = Hand.GetComponent<TipHandController>();
						// Cleared before rescheduling so a forced one-second delay applies to a
						// single show attempt only.
						_forceShowHand = false;
						// With no controller or a counter of 25 or more, nothing is rescheduled
						// and this branch is retried every frame.
						if (hc != null && hc.Counter < 25)
						{
							SetHandNextTime(HandNextShowTime);
							hc.LoadAndActivate();
						}
					}
				}
			}
		}

		private void CreateTipPanel()
		{
			if (_tipPanel == null)
			{
				var tipPanel = Share.PrefabLinks.UiLinks.TipPanel;
				if (tipPanel != null)
				{
					_tipPanel = Instantiate(tipPanel).GetComponent<TipPanelController>();
					_tipPanel.transform.SetParent(this.transform, false);
					// As first sibling the panel is drawn before, and therefore behind, the
					// block's other children.
					_tipPanel.transform.SetAsFirstSibling();
					_tipPanel.SetAction(OnTipClick);
				}
			}
		}

		/// <summary>
		/// Sorts taken quests that pass BaseQuestPanel.IsOk into building quests (build or flyer
		/// removal) and others, keeping the lowest eligible id in each group. The last clicked
		/// non-building quest wins outright; otherwise the building quest is taken if a worker is
		/// free soon enough and resources suffice, or if there is no other quest. Example: a worker
		/// free in 8 seconds meets the 11-second limit of a level-1 build, but not the 5-second
		/// limit of a level-2 build.
		/// </summary>
		private Quest FindAppropriateQuest()
		{
			Quest notBuildingQuest = null;
			Quest buildingQuest = null;

			for (int ii = 0; ii < Share.Quests.Taken.Count; ii++)
			{
				var questId = Share.Quests.Taken[ii];
				if (!BaseQuestPanel.IsOk(questId))
                    continue;

                var questD = Share.ConfigCity.Quest[questId];
                if (questD.CompleteCondition is BuildCondition || questD.CompleteCondition is RemoveFlyerCondition)
                {
                    CheckBest(ref buildingQuest, questD);
                }
                else
                {
                    CheckBest(ref notBuildingQuest, questD);
                }
			}

		    if (notBuildingQuest != null && notBuildingQuest.Id == _clickedQuest)
		        return notBuildingQuest;

		    var level2 = buildingQuest != null && buildingQuest.CompleteCondition is BuildCondition && ((BuildCondition) buildingQuest.CompleteCondition).Level > 1;

            if (buildingQuest != null && (((Share.City.Workers.NearestAvailable < TimeSpan.FromSeconds(level2 ? 5 : 11)) && EnoughResources(buildingQuest)) || notBuildingQuest == null))
		        return buildingQuest;

		    return notBuildingQuest;
		}

	    /// <summary>
	    /// Conditions that are not builds count as affordable; for a build, one affordable building
	    /// description is enough.
	    /// </summary>
	    private bool EnoughResources(Quest q)
	    {
	        var bc = q.CompleteCondition as BuildCondition;
	        if (bc == null)
	            return true;
	        foreach (var desId in bc.Descriptions)
	        {
	            var bl = Share.ConfigCity.Building[desId].Level(bc.Level);
	            if (Share.City.Resources.CanPay(bl.Cost))
	                return true;
	        }
	        return false;
	    }

		/// <summary>
		/// Replaces best only with a lower id that may still show a tip and whose condition check
		/// returns false; PvP attack quests are skipped once the PvP start has been pressed.
		/// </summary>
		private void CheckBest(ref Quest best, Quest qq)
		{
			if (qq.CompleteCondition is PvpAttackCondition && UserLocalData.Has(PrefKeys.PvpStartPressed))
				return;

			if (best == null || qq.Id < best.Id)
			{
                if (CanShowTipForQuest(qq.Id))
				{
					if (!qq.CompleteCondition.Invoke(qq, Share.Quests, true))
					{
						best = qq;
					}
				}
			}
		}
		/// <summary>
		/// Returns true only when a build or flyer-removal tip quest has a max above 1 and a
		/// counter that differs from the stored one. An unchanged counter returns false and keeps
		/// the values; every other case resets them to 0/0, so the tip shows no counter.
		/// </summary>
		private bool UpdateTipQuestProgress()
		{
			if (TipQuestId > 0)
			{
				var q = Share.ConfigCity.Quest[TipQuestId];
				if (q != null && q.CompleteCondition != null)
				{
					if (q.CompleteCondition is RemoveFlyerCondition || q.CompleteCondition is BuildCondition)
					{
						int cur, max;
						GetQuestProgress(q, out cur, out max);
						if (max > 1)
						{
							if (max != _tipProgressMax || cur != _tipProgressCurrent)
							{
								_tipProgressCurrent = cur;
								_tipProgressMax = max;
								return true;
							}
							
							return false;
						}
					}
				}
			}

			_tipProgressCurrent = 0;
			_tipProgressMax = 0;
			return false;
		}

		private void GetQuestProgress(Quest quest, out int current, out int max)
		{
			if (_progressVisitor == null)
			{
				_progressVisitor = new ProgressConditionVisitor(Share.Quests);
			}
			_progressVisitor.Set(quest, true);
			current = _progressVisitor.Current;
			max = _progressVisitor.Max;
			// Per-quest adjustments are applied on top of the visitor's raw values.
			QuestsUtils.PatchQuestProgressValues(quest.Id, ref current, ref max);
		}

		private string GetTipTextForQuest(Quest quest)
		{
            if (quest == null)
                return null;
            var questName = Lang.Instance.GetOrDefault("Quest.Info", quest.Name, quest.Name);			
			if (_tipProgressMax > 1)
				questName += string.Format(" ({0}/{1})", _tipProgressCurrent, _tipProgressMax);

            // Colored quest name with an optional (current/max) suffix, then on a new line the
            // localized reward label and the reward.
            return string.Format("<#FEC00E>{0}</color>\n {1}  {2}", questName, "Achievements.Reward".Lang(), quest.Reward.ToResourcesString());
		}

		private bool CanShowTipForQuest(int quest)
		{
			// A one-time quest gets its tip only until it has been marked as shown in PlayerPrefs.
			return !(OneTimer(quest) && TipShowedOnce(quest));
		}

		private bool CanChangeTip()
		{
			// During the tutorial the tip changes only when IsTutorialCompleteQuest holds; after
			// it, tips pause in dialogs, in PvP or PvE layers, or when NoTips is set.
			if (QuestsUtils.InTutorial())
				return QuestsUtils.IsTutorialCompleteQuest();
                        
            return !UserLocalData.NoTips() && !QuestsUtils.InDialog() && !Share.PrimaryScenes.HomeScene.InPvpOrPveLayer;
		}

	    public void OnEnable()
	    {
	        if (!TipsClickedEnough && TipQuestId > 0)
	        {
	            SetHandNextTime(HandNextShowTime);
	        }
	    }

		public void OnDisable()
		{
			// Disabling while a one-time quest is the tip marks it as shown, so CheckBest skips it
			// from then on.
			if (OneTimer(TipQuestId) && !TipShowedOnce(TipQuestId))
			{
				// коряво. и неверно, потому что выключаться может не только разок
				SetTipShowedOnce(TipQuestId);
			}

			HideHand();
		}

		private void OnLanguageChanged()
		{
		    if (TipQuestId > 0)
		        _tipPanel.TipText.text = GetTipTextForQuest(Share.ConfigCity.Quest[TipQuestId]);
		}

		private bool OneTimer(int quest)
		{
			return quest == QuestsUtils.AssignFacebookQuest || quest == QuestsUtils.GroupQuest || quest == QuestsUtils.RateGameQuest || quest == QuestsUtils.SocPermissionsQuest;
		}

		private void SetTipShowedOnce(int quest)
		{
			// The key is "tip_" plus the quest id, the same key TipShowedOnce reads.
			PlayerPrefs.SetInt("tip_" + quest, 1);
		}

		private bool TipShowedOnce(int quest)
		{
			return PlayerPrefs.GetInt("tip_" + quest, 0) == 1;
		}

		public void UpdateUnseen()
		{
			int cnt = 0;

			foreach (var aid in EnumUtils.Values<AchievementId>())
			{
			    if (AchievementPanel.IsOk(aid))
			    {
			        var a = Share.User.Achievements[aid];
			        // Adds the levels reached but not yet collected for each achievement that
			        // passes AchievementPanel.IsOk.
			        cnt += a.Level - a.Collected;
			    }
			}

            foreach (var questD in Share.Quests.Collectable)
            {
                if (BaseQuestPanel.IsOk(questD))
                    cnt++;
            }
            
			if (_unseenIndicator == null)
			{
				_unseenIndicator = UnseenObj.GetComponentInChildren<UnseenNotifierIndicator>();
			}
			_unseenIndicator.SetCount(cnt);
		}

		public void OnReconnect()
		{
			UpdateUnseen();

			// Dropping the visitor makes GetQuestProgress build a new one on its next call.
			_progressVisitor = null; // временная царапка для того, чтобы сбросить только что взломанный прогрессбар
		}

		public void OnTipClick()
		{
            if(QuestsUtils.InDialog())
                return;
		    StatisticUtils.TipClick(TipQuestId);
			_clickedQuest = TipQuestId;
		    Share.PrimaryScenes.HomeScene.Layer.SetNoobsArrow();
            HideHand();

            // A click counts once per tip and only below the threshold; the total is written back
            // to UserLocalData.
            if (!TipsClickedEnough && _canCountTipClick)
		    {
		        _tipClicksCount++;
		        _canCountTipClick = false;
		        UserLocalData.TipsClickCount = _tipClicksCount;
		    }
		}

		internal void OnAchievementComplete(AchievementId id, int level)
		{
			UpdateUnseen();
		}

        public void HideHand()
        {
            Hand.SetActive(false);
            // While tips still need clicks, hiding reschedules the hand 30 seconds later.
            if (!TipsClickedEnough && TipQuestId > 0)
            {
                SetHandNextTime(HandNextShowTime);
            }
        }

        public void ClearHand()
        {
            var hc = Hand.GetComponent<TipHandController>();
            if (hc != null)
            {
                hc.Counter = 0;
            }
        }

        /// <summary>
        /// Schedules the hand one second out; the flag keeps SetHandNextTime at one second until
        /// the next show attempt clears it.
        /// </summary>
        public void ForceShowingHand()
        {
            if (TipsClickedEnough || Hand.activeSelf)
                return;
            _forceShowHand = true;
            SetHandNextTime(1);
        }

        private void SetHandNextTime(float duration)
        {
            _handNextTime = Time.realtimeSinceStartup + (_forceShowHand ? 1 : duration);
        }
	}
}
