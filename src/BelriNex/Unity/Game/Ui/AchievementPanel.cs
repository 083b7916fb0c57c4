/*
 * Fills one achievement row from the achievement config and the user's achievement state, and lets
 * the player collect its reward or invite friends. SetAchievement chooses the level to show, the
 * star sprites and the progress bar, and decides which of the reward, completed, collect and
 * invite areas are visible. The one-argument overload rereads the live user state and reuses the
 * stored callbacks. OnGetRewardButton collects in two calls; on Success it either hands the panel
 * to OnTakeReward and animates, or goes straight to the end step, which refreshes the panel.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Localization;
using Unity.Utils;
using Platform = Unity.Utils.Platform;

#pragma warning disable 618
namespace BelriNex.Unity.Game.Ui {
public class AchievementPanel : PanelWithRewardAnimationBase {
    /// <summary>
    /// Set before the config range check, so it holds the id even when the rest of the panel was
    /// not filled.
    /// </summary>
    public AchievementId Id { get; private set; }
    /// <summary>
    /// Config level index on display: the next level to reach, or the last index once that level is
    /// reached.
    /// </summary>
    public int Level { get; private set; }

    // --- Assigned in inspector ---
    public Transform Stars;
    public TextMeshProUGUI Description;
    public Image CurrentStateBar;
    public ResourceAmount Reward;

    public GameObject CurrentStateArea;

    public TextMeshProUGUI CurrentStateBarValue;

    public GameObject AchievementCompleted;
    public TextMeshProUGUI AchievementCompletedState;

    public GameObject InviteButton;
    // --- Assigned in inspector ---

    public override PanelType Type {
        get { return PanelType.Achievement; }
    }

    public void SetAchievement(AchievementId id, AchievementState state, bool simpleView = false, Action<PanelWithRewardAnimationBase> onTakeReward = null, Action onRewardAnimationEnd = null) {
        Id = id;
        OnTakeReward = onTakeReward;
        OnRewardAnimationEnd = onRewardAnimationEnd;

        // An id at or past the configured count has no levels, so only Id and the callbacks change
        // and the panel keeps its old contents.
        if (id >= (AchievementId)Share.ConfigCity.Achievement.Achievements.Length) {
            Debug.LogError("No Achievement with id: " + Id + ", check config to ensure the achievement is added properly");
            return;
        }

        var levels = Share.ConfigCity.Achievement.Achievements[(int)Id];

        // Levels are indexed from 0, so 4 configured entries give maxLevel 3.
        int maxLevel = levels.Length - 1;

        // The simple view follows the reached level; the full view follows the collected level,
        // because reaching a level and collecting its reward are separate steps.
        int current = simpleView ? state.Level : state.Collected;

        // With maxLevel 3, current 1 shows level 2, and current 3 stays at 3 instead of indexing
        // past the end.
        Level = current != maxLevel ? current + 1 : maxLevel;

        AchievementLevel levelConfig = levels[Level];

        Description.text = SocnetUtils.GetAchievementDescription(id, Level);

        // One star lights per reached level, counted down over the Stars children. For example,
        // state.Level 2 lights the first two stars with sprite 1 and the rest get sprite 0. At
        // maxLevel, starsLeft is 3.
        int starsLeft = state.Level != maxLevel ? state.Level : 3;
        foreach (Transform star in Stars) {
            star.GetComponent<Image>().sprite = Share.PrefabLinks.UiLinks.Sprites.BigStars[0 < starsLeft-- ? 1 : 0];
        }

        if (current != maxLevel) {
            if (!simpleView) {
                Reward.SetAmount(levelConfig.Gems);
            }
            // Fills by value against the shown level's target; 30 of 120 gives 0.25. At the last
            // level this is skipped and the bar keeps its previous fill.
            CurrentStateBar.fillAmount = (float)state.Value / levelConfig.Value;

            CurrentStateBarValue.text = string.Format(
                "{0}/{1}",
                ((int)state.Value).ToStringWithSpaces(), 
                id != AchievementId.Units ? levelConfig.Value.ToStringWithSpaces() : "1"
            );
        }

        if (!simpleView) {
            // Each line reads the active state set by the line above. Completed shows once
            // everything is collected, and the reward amount then hides. The collect button shows
            // while reached levels exceed collected ones, and the progress area shows only when
            // neither is shown. The invite button shows only inside that area, and only for
            // FacebookFriends.
            AchievementCompleted.SetActive(state.Collected == maxLevel);
            Reward.transform.parent.gameObject.SetActive(!AchievementCompleted.activeSelf);
            GetRewardButton.SetActive(state.Level > state.Collected);
            CurrentStateArea.SetActive(!GetRewardButton.activeSelf && !AchievementCompleted.activeSelf);
            InviteButton.SetActive(CurrentStateArea.activeSelf && id == AchievementId.FacebookFriends);
        } else {
            // The simple view shows progress until the last level is reached, and the localized
            // completed text after that.
            CurrentStateArea.SetActive(current != maxLevel);

            AchievementCompletedState.text = "Achievements.Completed".Lang();
            AchievementCompletedState.gameObject.SetActive(!CurrentStateArea.activeSelf);
        }

        ResetAnimationParameters();
    }

    public void SetAchievement(AchievementId id) {
        SetAchievement(id, Share.User.Achievements[id], false, OnTakeReward, OnRewardAnimationEnd);
    }

    /// <summary>
    /// Reads the live user state for Id, not what the panel currently shows; true while a reached
    /// level is still uncollected.
    /// </summary>
    public bool CanCollect() {
        var user = Share.User.Achievements[Id];
        return user.Level > user.Collected;
    }

    /// <summary>
    /// Executed by scene (GUI button)
    /// </summary>
    public void OnGetRewardButton() {
        // The first call passes false and only yields the reply. The same call is repeated with
        // true only on Success, so a failed reply never reaches the second call.
        var reply = Share.CityService.CollectAchievement(Id, false);

        string message = null;
        bool needStopScene = true;
        switch (reply) {
            case ChangeCityReply.Success:
                Share.CityService.CollectAchievement(Id, true);
                StatisticUtils.Achievement(Id);
                Share.PrimaryScenes.HomeScene.OnAchievementCollected();
                
                // With a callback, the panel passes itself on and animates. Without one, the end
                // step runs at once and refreshes the panel from the updated state.
                if (OnTakeReward != null) {
                    OnTakeReward(this);
                    StartRewardAnimation();
                } else {
                    DoEndRewardAnimation();
                }
                break;
            case ChangeCityReply.NotAvailable:
                message = "Achievements.Collect.NotAvailable".Lang();
                break;
            default:
                message = "Achievements.Collect.Failed".Lang();
                Debug.LogWarning("Unhandled collect achievement reply: " + reply);
                break;
        }

        // Message stays null on Success, so a warning is shown only for a failed reply.
        if (!String.IsNullOrEmpty(message)) {
            MessageBoxLayer.Warning(message, needStopScene);
        }
    }

    /// <summary>
    /// Executed by editor (GUI button)
    /// </summary>
    public void OnInviteButtonClick() {
        // Tried in order: the social network's own invite (after leaving fullscreen), then the
        // Facebook invite if Facebook was last authenticated, otherwise the ratings screen.
        if (Share.Socnet != null && Share.Socnet.CanInviteFriend) {
            if (FullscreenManager.Fullscreen) {
                FullscreenManager.Fullscreen = false;
            }
            Share.Socnet.DoInviteFriend(null);
            return;
        }

        if (SocnetUtils.FacebookLastAuthenticated()) {
            SocnetUtils.OpenFacebookInviteFriend(null);
            return;
        }

        Share.PrimaryScenes.ShowRatings();
    }

    /// <summary>
    /// Only some achievements are available for each platform.
    /// </summary>
    public static bool IsOk(AchievementId id) {
        // FacebookFriends is filtered out unless Facebook was last authenticated; every other id
        // passes.
        if (id == AchievementId.FacebookFriends && !SocnetUtils.FacebookLastAuthenticated()) {
            return false;
        }
        return true;
    }

    protected override void DoEndRewardAnimation() {
        // Refreshes from the user's current state, keeping the stored callbacks, before the base
        // end handling runs.
        SetAchievement(Id);
        base.DoEndRewardAnimation();
    }

    protected override void ResetAnimationParameters() {
        base.ResetAnimationParameters();
        // Besides the base parameters, the Stars scale is returned to 1.
        Stars.localScale = Vector3.one;
    }

    protected override void ApplyContent() {
        // Only achievement item content is applied, with the scroll's static handlers as
        // callbacks; other content leaves the panel as it is.
        var achievementContent = Content as Scroll.AchievementItemContent;
        if (achievementContent != null) {
            SetAchievement(
                achievementContent.Id, achievementContent.State,
                false,
                Scroll.AchievementContentBase.OnTakeReward,
                Scroll.AchievementItemContent.OnRewardAnimationEnd
            );
        }
    }
}
}
