/*
 * Virtualizes a vertical list: Items pairs each content with the panel showing it, and
 * _heightFactors scales each content's height at the same index. UpdateLayout sums the heights
 * into the content rect's height. UpdateVisible then walks the items top to bottom, gives a panel
 * to each one overlapping the viewport and hides the rest on the _unused stack for reuse.
 * Scrolling reruns UpdateVisible through the listener that Init adds once. Subclasses fill the
 * list with SetContent and create panels by overriding GetNewEntry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    /// <summary>
    /// Vertical list that keeps panels only for the items inside the viewport: each item is laid
    /// out from its content's Size, panels of items scrolled away are hidden and reused.
    /// </summary>
    public abstract class VerticalScrollOptimizer<TContent, TEntry> : MonoBehaviour
        where TContent : class, IScrollItemContent
        where TEntry : RealScrollItem<TContent>
    {
        public ScrollRect ScrollRect;
        public Scrollbar Scrollbar;
        public float TopOffset;
        public float BottomOffset;
        /// <summary>
        /// Gap between two items.
        /// </summary>
        public float Offset;

        /// <summary>
        /// Each item's content with the panel showing it, or null while it is out of sight.
        /// </summary>
        protected readonly List<KeyValuePair<TContent, TEntry>> Items = new List<KeyValuePair<TContent, TEntry>>();

        /// <summary>
        /// Always the same length and order as Items; 1 means full height, and other values come
        /// only from SetExpandRoutine.
        /// </summary>
        private readonly List<float> _heightFactors = new List<float>();
        /// <summary>
        /// Hidden panels waiting for reuse; HideEntry does not unparent them.
        /// </summary>
        private readonly SimpleStack<TEntry> _unused = new SimpleStack<TEntry>(4);
        private string _listId;

        public bool Inited { get; private set; }

        /// <summary>
        /// Item that SetContent scrolls to when it shows a new list; -1 for the top.
        /// </summary>
        public int ItemIdToScroll { get; set; }

        public float TotalHeight { get; private set; }

        /// <summary>
        /// Normalized scroll position, 1 at the top.
        /// </summary>
        public Vector2 LastContentPos { get; private set; }

        public RectTransform ViewportRect
        {
            get { return ScrollRect.viewport != null ? ScrollRect.viewport : (RectTransform)ScrollRect.transform; }
        }

        protected RectTransform ContentRect
        {
            get { return ScrollRect.content; }
        }

        public virtual void Init()
        {
            // Init runs its body once, so the scroll listener is never added twice.
            if (Inited)
                return;
            Inited = true;
            ItemIdToScroll = -1;
            if (ScrollRect == null)
                ScrollRect = GetComponent<ScrollRect>();
            LastContentPos = ScrollRect.normalizedPosition;
            ScrollRect.onValueChanged.AddListener(OnScroll);
        }

        /// <summary>
        /// A list shown again under the same non-null id keeps its scroll position.
        /// </summary>
        protected void SetContent(IList<TContent> contents, string listId = null)
        {
            Init();
            // Current panels go onto the spare stack first, so the new list reuses them instead of
            // asking for new ones.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Value != null)
                    HideEntry(Items[i].Value);
            }
            Items.Clear();
            _heightFactors.Clear();
            if (contents != null)
            {
                for (int i = 0; i < contents.Count; i++)
                {
                    Items.Add(new KeyValuePair<TContent, TEntry>(contents[i], null));
                    _heightFactors.Add(1f);
                }
            }
            // A null id never keeps the position; e.g. showing "ClanTop" twice in a row keeps it,
            // then "ClanWarTop" resets it.
            var keepPosition = listId != null && listId == _listId;
            _listId = listId;
            UpdateLayout();
            if (!keepPosition)
            {
                // An out-of-range ItemIdToScroll, including the default -1, sends the list to the
                // top.
                if (ItemIdToScroll >= 0 && ItemIdToScroll < Items.Count)
                    SetScrollPos(PosOfItem(ItemIdToScroll));
                else
                    SetScrollPos(1f);
            }
        }

        protected void InsertItem(int index, TContent content)
        {
            // Only the lists change here; positions and panels stay stale until UpdateLayout runs.
            Items.Insert(index, new KeyValuePair<TContent, TEntry>(content, null));
            _heightFactors.Insert(index, 1f);
        }

        protected void RemoveItemAt(int index)
        {
            if (Items[index].Value != null)
                HideEntry(Items[index].Value);
            Items.RemoveAt(index);
            _heightFactors.RemoveAt(index);
        }

        /// <summary>
        /// A shown panel is refilled with the new content.
        /// </summary>
        protected void ReplaceItem(int index, TContent content)
        {
            // An existing panel stays bound to this index and is just refilled with the new
            // content.
            var entry = Items[index].Value;
            Items[index] = new KeyValuePair<TContent, TEntry>(content, entry);
            if (entry != null)
                entry.SetContent(content);
        }

        public void ResetScrollPos()
        {
            if (Inited)
                SetScrollPos(1f);
        }

        /// <summary>
        /// Lays the items out again, for when the size of a content has changed.
        /// </summary>
        protected void UpdateLayout()
        {
            // E.g. TopOffset 10, BottomOffset 10, Offset 5 and three items 100 high give 10 + 100
            // + 5 + 100 + 5 + 100 + 10 = 330.
            var total = TopOffset + BottomOffset;
            for (int i = 0; i < Items.Count; i++)
                total += ItemHeight(i) + (i > 0 ? Offset : 0f);
            TotalHeight = total;
            var size = ContentRect.sizeDelta;
            size.y = total;
            ContentRect.sizeDelta = size;
            UpdateVisible();
        }

        protected void UpdateVisible()
        {
            // The content's anchoredPosition.y is taken as how far it has scrolled down from its
            // top, so the viewport covers content y from viewTop to viewBottom.
            var viewTop = ContentRect.anchoredPosition.y;
            var viewBottom = viewTop + ViewportRect.rect.height;
            var y = TopOffset;
            for (int i = 0; i < Items.Count; i++)
            {
                var height = ItemHeight(i);
                var pair = Items[i];
                // An item counts as visible when any part of it, even just an edge, lies in that
                // range; an item collapsed to height 0 never gets a panel.
                var visible = height > 0f && y + height >= viewTop && y <= viewBottom;
                if (visible && pair.Value == null)
                {
                    // The panel is activated and parented before it is filled; SetParent with
                    // false keeps its local values rather than its world position.
                    var entry = GetNewEntry(pair.Key);
                    entry.GameObject.SetActive(true);
                    entry.transform.SetParent(ContentRect, false);
                    entry.SetContent(pair.Key);
                    pair = new KeyValuePair<TContent, TEntry>(pair.Key, entry);
                    Items[i] = pair;
                }
                else if (!visible && pair.Value != null)
                {
                    HideEntry(pair.Value);
                    pair = new KeyValuePair<TContent, TEntry>(pair.Key, null);
                    Items[i] = pair;
                }
                // Every shown panel is placed again on each pass, so a height change from
                // UpdateLayout reaches panels that are already visible.
                if (pair.Value != null)
                    Place(pair.Value.Rect, y, height);
                // y advances for hidden items too, with the same gap rule as UpdateLayout, so
                // positions match the content height.
                y += height + Offset;
            }
        }

        /// <summary>
        /// The size of a panel as its prefab has it, or def when the prefab has none.
        /// </summary>
        protected static Vector2 ItemSize(GameObject prefab, Vector2 def)
        {
            var rect = prefab.GetComponent<RectTransform>();
            // A prefab rect with zero or negative width or height falls back to def.
            if (rect == null || rect.rect.width <= 0f || rect.rect.height <= 0f)
                return def;
            return rect.rect.size;
        }

        protected virtual TEntry GetNewEntry(TContent item)
        {
            // Spare panels are reused before the content-free overload is asked for a new one.
            return _unused.Count > 0 ? _unused.Pop() : GetNewEntry();
        }

        protected virtual TEntry GetNewEntry()
        {
            // A subclass must override this or GetNewEntry(TContent), or the first visible item
            // throws.
            throw new NotSupportedException(GetType().Name + " makes no panels without content");
        }

        protected TEntry GetNewEntry(GameObject prefab, int increase = 1)
        {
            return Share.Pools.UiPool.GetFromPool(prefab, increase).GetComponent<TEntry>();
        }

        /// <summary>
        /// A panel hidden without disable stays shown until it switches itself off.
        /// </summary>
        protected virtual void HideEntry(TEntry item, bool disable = true)
        {
            // The panel joins the spares even when left active, so it can be handed out again
            // while still shown.
            _unused.Push(item);
            if (disable)
                item.GameObject.SetActive(false);
        }

        protected virtual IEnumerable<TEntry> HiddenEntries()
        {
            var e = _unused.GetEnumerator();
            while (e.MoveNext())
                yield return e.Current;
        }

        protected virtual void ClearUnusedItems()
        {
            ClearUnusedItems(_unused);
        }

        protected void ClearUnusedItems<T>(SimpleStack<T> unused) where T : TEntry
        {
            while (unused.Count > 0)
            {
                var item = unused.Pop();
                // Null entries are skipped; the rest go back to the shared UI pool, and the stack
                // ends empty.
                if (item != null)
                    Share.Pools.UiPool.ReturnToPool(item.GameObject);
            }
        }

        /// <summary>
        /// Scrolls between two normalized positions along the curve.
        /// </summary>
        protected IEnumerator ScrollToPos(float from, float to, AnimationCurve curve, float time)
        {
            // Runs as a coroutine, one step per frame; a time of 0 or less jumps straight to the
            // final SetScrollPos(to).
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                SetScrollPos(Mathf.LerpUnclamped(from, to, curve.Evaluate(t / time)));
                yield return null;
            }
            SetScrollPos(to);
        }

        /// <summary>
        /// Scales the item's height by the curve over the curve's length; with expand false the
        /// curve runs backwards.
        /// </summary>
        protected IEnumerator SetExpandRoutine(int index, AnimationCurve curve, bool expand)
        {
            if (index < 0 || index >= Items.Count || curve == null || curve.length == 0)
                yield break;
            var content = Items[index].Key;
            // The last key's time serves as the duration; e.g. with keys at 0 and 0.3, collapsing
            // evaluates at 0.3 first and ends at 0.
            var duration = curve[curve.length - 1].time;
            for (float t = 0f; ; t += Time.deltaTime)
            {
                // The list may have changed while the routine waited a frame.
                if (index >= Items.Count || Items[index].Key != content)
                    yield break;
                // Clamping makes the last step land exactly on the end of the curve even when a
                // frame overshoots it.
                var at = Mathf.Min(t, duration);
                _heightFactors[index] = curve.Evaluate(expand ? at : duration - at);
                UpdateLayout();
                if (t >= duration)
                    yield break;
                yield return null;
            }
        }

        public void OnDisable()
        {
            // Spare panels hidden with disable false are switched off here; panels still holding
            // items keep their state.
            foreach (var entry in HiddenEntries())
            {
                if (entry != null)
                    entry.GameObject.SetActive(false);
            }
        }

        public void OnDestroy()
        {
            ClearUnusedItems();
        }

        private float ItemHeight(int index)
        {
            // E.g. a content 100 high with factor 0.5 is laid out 50 high.
            return Items[index].Key.Size.y * _heightFactors[index];
        }

        private float PosOfItem(int index)
        {
            var y = TopOffset;
            for (int i = 0; i < index; i++)
                y += ItemHeight(i) + Offset;
            // Gives the position that puts the item's top at the viewport's top; e.g. TotalHeight
            // 1000, a viewport of 400 and an item at y 300 give 1 - 300 / 600 = 0.5, clamped so
            // items near the bottom give 0.
            var scrollable = TotalHeight - ViewportRect.rect.height;
            return scrollable <= 0f ? 1f : Mathf.Clamp01(1f - y / scrollable);
        }

        private void SetScrollPos(float pos)
        {
            ScrollRect.verticalNormalizedPosition = pos;
            // LastContentPos is read back from the ScrollRect, so it holds both axes as the
            // ScrollRect reports them.
            LastContentPos = ScrollRect.normalizedPosition;
            UpdateVisible();
        }

        private void OnScroll(Vector2 pos)
        {
            LastContentPos = pos;
            UpdateVisible();
        }

        private static void Place(RectTransform rect, float y, float height)
        {
            // The anchors stretch the panel along the content's top edge, so a sizeDelta x of 0
            // gives it the full width, and the negative y moves it down by y.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, -y);
            rect.sizeDelta = new Vector2(0f, height);
        }
    }
}
