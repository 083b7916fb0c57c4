/*
 * Fills one quest row from the quest config and a progress visitor, and handles collecting the
 * reward or running the quest's special action. Set chooses between the collect button, an action
 * button for four action quests, and a progress bar. OnReward collects through Pve in a false call
 * and, only on Success, a true call, then hands the panel to OnTakeReward and animates. IsOk
 * decides which quests are listed, and the end of the reward animation hides the panel.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Localization;
using Unity.Social;
using Unity.Utils;
using Debug = UnityEngine.Debug;
using Platform = Unity.Utils.Platform;

namespace BelriNex.Unity.Game.Ui {
public class BaseQuestPanel : PanelWithRewardAnimationBase {
    public int Quest { get; private set; }

    // --- Assigned in inspector ---
    public TextMeshProUGUI Text;

    public ResourceAmount Reward;

    public GameObject ProgressObj;
    public Image Progress;
    public TextMeshProUGUI ProgressText;

    public GameObject DoActionButton;
    public TextMeshProUGUI ActionButtonText;

    public Image GirlImage;
    // --- Assigned in inspector ---

    public void Set(int quest, ProgressConditionVisitor progress, Action<PanelWithRewardAnimationBase> onTakeReward, Action onRewardAnimationEnd) {
        OnTakeReward = onTakeReward;
        OnRewardAnimationEnd = onRewardAnimationEnd;

        Quest = quest;
        var questConfig = Share.ConfigCity.Quest[quest];
        
        Text.text = SocnetUtils.GetBaseQuestDescription(quest);
        // The displayed reward is the first non-zero resource in the quest reward, together with
        // its amount.
        Reward.Set(questConfig.Reward.FirstNonZero(), questConfig.Reward[questConfig.Reward.FirstNonZero()], false);

        bool isRewardAvailable = CanCollect();
        // These four quests get an action button instead of a progress bar.
        bool specialGuy = quest == QuestId.JoinGroup || quest == QuestId.AppSettings || quest == QuestId.RateGame || quest == QuestId.Assign;

        Share.ImageManager.LoadNpcSprite("helper_1", GirlImage);

        GetRewardButton.SetActive(isRewardAvailable);

        // The action button is shown only while no reward is waiting, and its text is set only
        // when it is visible.
        DoActionButton.SetActive(specialGuy && !isRewardAvailable);
        if (DoActionButton.activeSelf) {
            ActionButtonText.text = GetActionTextForQuest();
        }

        // The visitor must be Set with the config before Max and Current are read.
        progress.Set(questConfig);

        var max = progress.Max;

        // Progress is hidden when a reward is waiting and for action quests. With a positive Max,
        // both values pass through PatchQuestProgressValues first; 3 of 10 gives a 0.3 fill and
        // "3/10". A Max of 0 or less shows an empty bar with "0/1" and never divides.
        if (isRewardAvailable || specialGuy) {
            ProgressObj.SetActive(false);
        } else if (max > 0) {
            ProgressObj.SetActive(true);
            int current = progress.Current;
            QuestsUtils.PatchQuestProgressValues(Quest, ref current, ref max);
            Progress.fillAmount = (float)current / max;
            ProgressText.text = string.Format("{0}/{1}", current, max);
        } else {
            ProgressObj.SetActive(true);
            Progress.fillAmount = 0;
            ProgressText.text = "0/1";
        }

        ResetAnimationParameters();
    }

    private string GetActionTextForQuest() {
        switch (Quest) {
            // JoinGroup's button text depends on whether the current social network is Facebook.
            case QuestId.JoinGroup: return Share.Socnet != null && Share.Socnet.Type == SocnetPlatform.Facebook ? "Achievements.Text.JoinGroupButton_fb".Lang() : "Achievements.Text.JoinGroupButton".Lang();
            case QuestId.AppSettings: return "Achievements.Text.AppSettingsButton".Lang();
            case QuestId.RateGame: return "Achievements.Text.RateGame".Lang();
            case QuestId.Assign: return "Achievements.Text.Assign".Lang();
            default: return String.Empty;
        }
    }

    public void OnReward() {
        // A null callback blocks collection. It is cleared after the first success, so further
        // clicks during the animation return here.
        if (OnTakeReward == null) {
            return;
        }
        var questConfig = Share.ConfigCity.Quest[Quest];

        // The false call only yields the reply; the true call on Success is the one made before
        // the reward animation.
        var reply = Share.Client.Pve.CollectReward(questConfig, false);

        if (reply != PveReply.Success) {
            return;
        }

        Share.Client.Pve.CollectReward(questConfig, true);
        OnTakeReward(this);
        OnTakeReward = null;
        StartRewardAnimation();

        StatisticUtils.QuestRewardCollected(Quest);
    }

    public void OnAction() {
        switch (Quest) {
            case QuestId.JoinGroup:
                SocnetUtils.NavigateToGroup();
                break;
            case QuestId.AppSettings:
                SocnetUtils.ShowSettingsWindow();
                break;
            case QuestId.RateGame:
                // Opens the rate scene, marks the game as rated and calls CheckExternal straight
                // away.
                ShareUtils.Push(Share.PrimaryScenes.RateMeScene);
                RateBelriNex.SetRated();
                AchievementsScene.CheckExternal();
                break;
            case QuestId.Assign:
                // Without Facebook authentication this starts the login; with it, CheckExternal is
                // called.
                if (!SocnetUtils.FacebookLastAuthenticated()) {
                    PlatformLoginUtils.FacebookLogin();
                } else {
                    AchievementsScene.CheckExternal();
                }
                break;
        }
    }

    public bool CanCollect() {
        // Reads the shared collectable quest set rather than any state held by the panel.
        return Share.Quests.Collectable.Contains(Quest);
    }

    public static bool IsOk(int q) {
        // A quest is listed only if it exists in config, is not FinishAdventure or SecretStory,
        // and has the social network it needs: any network for JoinGroup, Vkontakte for
        // AppSettings. RateGame and Assign are also excluded on web or standalone builds,
        // including the editor, and the reward type must be Delayed.
        if (!Share.ConfigCity.Quest.HasQuest(q)) {
            return false;
        }

        return !(
            (q == QuestId.FinishAdventure || q == QuestId.SecretStory) ||
            (q == QuestId.JoinGroup && Share.Socnet == null) ||
            (q == QuestId.AppSettings && (Share.Socnet == null || Share.Socnet.Type != SocnetPlatform.Vkontakte)) ||
            (Platform.WebWithEditor || Platform.StandaloneWithEditor) && (
                q == QuestId.RateGame || q == QuestId.Assign
            ) ||
            Share.ConfigCity.Quest[q].RewardType != RewardType.Delayed
        );
    }

    public override PanelType Type {
        get { return PanelType.Quest; }
    }

    protected override void DoEndRewardAnimation() {
        // The panel is hidden before the base end handling runs.
        gameObject.SetActive(false);
        base.DoEndRewardAnimation();
    }

    protected override void ResetAnimationParameters() {
        base.ResetAnimationParameters();

        // Alpha is restored only when a CanvasGroup is present on the panel.
        var canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null) {
            canvasGroup.alpha = 1;
        }
    }

    protected override void ApplyContent() {
        // Only quest item content is applied, with the scroll's static handlers as callbacks.
        var questContent = Content as Scroll.QuestItemContent;
        if (questContent != null) {
            Set(
                questContent.Id, questContent.Progress,
                Scroll.AchievementContentBase.OnTakeReward,
                Scroll.QuestItemContent.OnRewardAnimationEnd
            );
        }
    }
}
}
