/*
 * A base for achievement and quest scroll panels that play a reward animation.
 * StartRewardAnimation hides the reward button and enables the Animator. EndRewardAnimation,
 * raised from the animation, clears Animating, restores the panel's scale, height and gem icon,
 * then runs OnRewardAnimationEnd. With no Animator, the end step runs at once. ShowGemsEffect
 * places a pooled effect over the gem icon.
 */
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public abstract class PanelWithRewardAnimationBase : RealScrollItem<AchievementContentBase>
    {
        public GameObject GemIcon;
        public GameObject GetRewardButton;

        protected System.Action<PanelWithRewardAnimationBase> OnTakeReward;
        protected System.Action OnRewardAnimationEnd;
        protected Animator RewardAnimator;
        public abstract PanelType Type { get; }

        /// <summary>
        /// Stays true from an animated start until EndRewardAnimation runs.
        /// </summary>
        public bool Animating { get; private set; }

        public void Awake()
        {
            RewardAnimator = GetComponent<Animator>();
        }

        public void Init(AchievementsScrollOptimizer scroll)
        {
        }

        public void StartRewardAnimation()
        {
            GetRewardButton.SetActive(false);
            if (RewardAnimator != null)
            {
                Animating = true;
                RewardAnimator.enabled = true;
            }
            else
            {
                // Without an Animator there is nothing to wait for, so the panel resets and
                // reports the end right away.
                EndRewardAnimation();
            }
        }

        /// <summary>
        /// Во время анимации удаления панели будет вызвана эта функция по событию ивента
        /// </summary>
        public void EndRewardAnimation()
        {
            Animating = false;
            DoEndRewardAnimation();
        }

        /// <summary>
        /// Subclasses may extend this; the reset happens before the callback, so the callback sees
        /// a restored panel.
        /// </summary>
        protected virtual void DoEndRewardAnimation()
        {
            ResetAnimationParameters();

            if (OnRewardAnimationEnd != null)
            {
                OnRewardAnimationEnd();
            }
        }

        public void ShowGemsEffect()
        {
            GameObject gemsEffectPrefab = Share.PrefabLinks.AchievementGemsCollectingPrefab;
            if (gemsEffectPrefab != null)
            {
                // The effect is parented to the UI canvas rather than the panel, so it is not part
                // of the panel's layout.
                GameObject effect = Share.Pools.UiPool.GetFromPool(gemsEffectPrefab, 1);
                var upperCanvas = Share.UiEngine.UiCanvas.gameObject.transform;
                effect.transform.SetParent(upperCanvas);
                // Converts the gem icon's world centre into canvas-local space. z is fixed at 3.
                var pos = upperCanvas.InverseTransformPoint(GemIcon.CenterWorld());
                pos.z = 3f;
                effect.transform.localPosition = pos;
            }
        }

        protected virtual void ResetAnimationParameters()
        {
            if (RewardAnimator != null)
            {
                RewardAnimator.enabled = false;
            }

            transform.localScale = Vector3.one;

            var lElem = GetComponent<LayoutElement>();
            if (lElem != null)
            {
                // Restores a fixed row height of 120, which the animation may have changed.
                lElem.preferredHeight = 120;
            }
            if (GemIcon != null)
            {
                var gemicon = GemIcon.RectTransform();
                gemicon.localRotation = Quaternion.identity;
                gemicon.localScale = Vector3.one;
            }
        }

        public enum PanelType
        {
            Achievement,
            Quest
        }
    }
}
