/*
 * Builds and drives a vertical scrolling list of quest rows followed by achievement rows. SetItems
 * merges taken and collectable quest ids with every achievement that passes its IsOk check, wraps
 * each in a content object sized from RawSize or the matching prefab, and passes the list to
 * SetContent. The base optimizer asks GetNewEntry for panels and gives them back through
 * HideEntry. HideEntry keeps two idle stacks, one for each panel kind, which HiddenEntries and
 * ClearUnusedItems also read. Reward taps come back through OnTakeReward, which forwards them to
 * the caller and expands the tapped achievement row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class AchievementsScrollOptimizer : VerticalScrollOptimizer<AchievementContentBase, PanelWithRewardAnimationBase>
    {
        public GameObject AchieveElementPrefab;
        public GameObject QuestElementPrefab;

        /// <summary>
        /// Used as the entry size when UseRawSize is true, and passed to ItemSize as the fallback
        /// otherwise.
        /// </summary>
        [HidableField("UseRawSize", false)]
        public Vector2 RawSize = new Vector2(595f, 115f);
        public AnimationCurve ScrollCurve;
        public float ScrollTime;
        /// <summary>
        /// Idle achievement panels kept for reuse: HideEntry pushes them here and GetNewEntry pops
        /// them before making a new one.
        /// </summary>
        private readonly SimpleStack<AchievementPanel> _unusedAchieves = new SimpleStack<AchievementPanel>(4);
        /// <summary>
        /// Idle quest panels, handled the same way as the achievement stack above.
        /// </summary>
        private readonly SimpleStack<BaseQuestPanel> _unusedQuests = new SimpleStack<BaseQuestPanel>(2);
        public bool SizeFromPrefab;
        public AnimationCurve ExpandEntryCurve;
        private Action<PanelWithRewardAnimationBase> _onTakeReward;

        public AchievementsLayer Layer { get; private set; }

        /// <summary>
        /// True when either prefab is unassigned or SizeFromPrefab is off, so sizes are measured
        /// from prefabs only when both prefabs are present.
        /// </summary>
        public bool UseRawSize
        {
            get { return AchieveElementPrefab == null || QuestElementPrefab == null || !SizeFromPrefab; }
        }

        /// <summary>
        /// Guarded by Inited, so the two pools of 8 are created only on the first call and later
        /// calls do nothing.
        /// </summary>
        public override void Init()
        {
            if (!Inited)
            {
                base.Init();

                Share.Pools.UiPool.CreatePool(AchieveElementPrefab, 8);
                Share.Pools.UiPool.CreatePool(QuestElementPrefab, 8);
            }
        }

        /// <summary>
        /// Layer is replaced on every call, even when initialisation has already happened.
        /// </summary>
        public void Init(AchievementsLayer layer)
        {
            Layer = layer;
            Init();
        }

        public void SetItems(Action<PanelWithRewardAnimationBase> onTakeReward, Action onEndQuestRewardAnimation, Action onEndAchieveRewardAnimation)
        {
            _onTakeReward = onTakeReward;
            // These callbacks are assigned on the types, not on instances, so every content object
            // shares them and the latest SetItems call wins. Taps are routed through OnTakeReward
            // below, which calls the stored _onTakeReward.
            AchievementContentBase.OnTakeReward = OnTakeReward;
            QuestItemContent.OnRewardAnimationEnd = onEndQuestRewardAnimation;
            AchievementItemContent.OnRewardAnimationEnd = onEndAchieveRewardAnimation;
            // Quest ids from both sets are merged and sorted in ascending order, so quest rows
            // come first, ordered by id.
            var items = Share.Quests.Taken.ToList();
            items.AddRange(Share.Quests.Collectable);
            items.Sort();
            var l = new List<AchievementContentBase>();
            // One size is measured from the quest prefab and reused for every quest row.
            var size = !UseRawSize ? ItemSize(QuestElementPrefab, RawSize) : RawSize;
            var progressConditionVisitor = new ProgressConditionVisitor(Share.Quests);
            for (int j = 0; j < items.Count; j++)
            {
                int i = items[j];
                if (BaseQuestPanel.IsOk(i))
                    l.Add(new QuestItemContent(size, i, progressConditionVisitor));
            }

            size = !UseRawSize ? ItemSize(AchieveElementPrefab, RawSize) : RawSize;

            // FacebookFriends is placed first among the achievements; the loop below skips it so
            // it isn't added twice.
            if (AchievementPanel.IsOk(AchievementId.FacebookFriends))
                l.Add(new AchievementItemContent(size, AchievementId.FacebookFriends));

            foreach (var a in EnumUtils.Values<AchievementId>())
            {
                if (a == AchievementId.FacebookFriends)
                    continue;
                if (AchievementPanel.IsOk(a))
                    l.Add(new AchievementItemContent(size, a));
            }

            SetContent(l);
        }

        /// <summary>
        /// Walks the rows, starting y at TopOffset and adding each row height plus Offset, until it
        /// reaches the first row at index from or later whose content CanCollect. That y becomes
        /// the position 1 - y / (TotalHeight - viewport height), clamped to 0..1. For example,
        /// TotalHeight 1000, viewport 400 and y 300 give 1 - 300/600 = 0.5. If no row qualifies, it
        /// scrolls to the position for TopOffset. The scroll starts from LastContentPos.y and runs
        /// over ScrollTime along ScrollCurve.
        /// </summary>
        public void ScrollToFirstUncollected(int from = 0)
        {
            var y = TopOffset;
            for (int i = 0; i < Items.Count; i++)
            {
                var c = Items[i].Key;
                if (i >= from && c.CanCollect()) 
                {
                    var pos = Mathf.Clamp01(1f - y / (TotalHeight - ViewportRect.rect.height));
                    StartCoroutine(ScrollToPos(LastContentPos.y, pos, ScrollCurve, ScrollTime));
                    return;
                }
                y += c.Size.y + Offset;
            }
            var pos2 = Mathf.Clamp01(1f - TopOffset / (TotalHeight - ViewportRect.rect.height));
            StartCoroutine(ScrollToPos(LastContentPos.y, pos2, ScrollCurve, ScrollTime));
        }

        /// <summary>
        /// Linear search for the achievement row with this id; returns -1 when no such row is in
        /// Items.
        /// </summary>
        public int GetItemIndex(AchievementId id)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                var c = Items[i].Key as AchievementItemContent;
                if (c != null && c.Id == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Linear search for the quest row with this id; returns -1 when no such row is in Items.
        /// </summary>
        public int GetItemIndex(int questId)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                var c = Items[i].Key as QuestItemContent;
                if (c != null && c.Id == questId)
                    return i;
            }
            return -1;
        }

        #region Overrides of VerticalScrollOptimizer<AchievementContentBase>

        /// <summary>
        /// Picks a panel by content type: an idle panel of that kind if one exists, otherwise a new
        /// one from the matching prefab. Only newly made panels get Init(this); reused ones were
        /// initialised when first created. Any other content type throws ArgumentException.
        /// </summary>
        protected override PanelWithRewardAnimationBase GetNewEntry(AchievementContentBase item)
        {
            PanelWithRewardAnimationBase entry;
            if (item is AchievementItemContent)
            {
                if (_unusedAchieves.Count > 0)
                    return _unusedAchieves.Pop();
                entry = GetNewEntry(AchieveElementPrefab);
            }
            else if (item is QuestItemContent)
            {
                if (_unusedQuests.Count > 0)
                    return _unusedQuests.Pop();
                entry = GetNewEntry(QuestElementPrefab);
            }
            else
            {
                throw new ArgumentException();
            }
            entry.Init(this);
            return entry;
        }
        /// <summary>
        /// Returns the panel to the idle stack of its kind, then deactivates it unless disable is
        /// false.
        /// </summary>
        protected override void HideEntry(PanelWithRewardAnimationBase item, bool disable = true)
        {
            if (item is AchievementPanel)                
            {
                _unusedAchieves.Push((AchievementPanel)item);
            }
            else if (item is BaseQuestPanel)
            {
                _unusedQuests.Push((BaseQuestPanel)item);
            }
            if (disable)
                item.GameObject.SetActive(false);
            // A panel still in its reward animation has that animation ended one frame later by
            // OnHideEntry. Unity starts coroutines only while this object is active in the
            // hierarchy, hence the second check.
            if (item.Animating && gameObject.activeInHierarchy)
                StartCoroutine(OnHideEntry(item));
        }

        private static IEnumerator OnHideEntry(PanelWithRewardAnimationBase entry)
        {
            yield return null;
            entry.EndRewardAnimation();
        }
        /// <summary>
        /// Lazily yields the idle achievement panels first, then the idle quest panels.
        /// </summary>
        protected override IEnumerable<PanelWithRewardAnimationBase> HiddenEntries()
        {
            var ienum = _unusedAchieves.GetEnumerator();
            while (ienum.MoveNext())
                yield return ienum.Current;
            var jenum = _unusedQuests.GetEnumerator();
            while (jenum.MoveNext())
                yield return jenum.Current;
        }

        protected override void ClearUnusedItems()
        {
            ClearUnusedItems(_unusedAchieves);
            ClearUnusedItems(_unusedQuests);
        }

        /// <summary>
        /// Forwards the tap to the stored callback, then finds the row whose content is the panel's
        /// content (-1 if none). For achievement panels only, it starts the expand animation on
        /// that row with ExpandEntryCurve.
        /// </summary>
        private void OnTakeReward(PanelWithRewardAnimationBase panel)
        {
            if (_onTakeReward != null)
                _onTakeReward(panel);
            int itemIndex = -1;
            for (int i = 0; i < Items.Count; ++i)
                if (Items[i].Key == panel.Content)
                {
                    itemIndex = i;
                    break;
                }
            if (panel is AchievementPanel)
            {
                StartCoroutine(SetExpandRoutine(itemIndex, ExpandEntryCurve, true));
            }
        }
        #endregion
    }
}
