/*
 * Keeps a ScrollRect's content children in step with an item list, while subclasses create,
 * refresh and remove panels through the two abstract hooks. Panels are stored in reverse order:
 * item i sits at sibling childCount - i - 1, so the newest item is at the top. InitContent must
 * run first to set Content. SetItems resets the list and scrolls to the top, and callers then
 * report additions, inserts, changes and deletions through the On* methods.
 */
using System;
using System.Collections.Generic;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public abstract class ScrollOptimizer<TItem> : MonoBehaviour
    {
        public ScrollRect ScrollRect;

        public IList<TItem> Items { get; private set; }

        public RectTransform Content { get; private set; }

        protected abstract void RemovePanelForItem(GameObject obj);

        protected abstract GameObject GetPanelForItem(int index, GameObject obj = null);

        protected void InitContent(IList<TItem> items = null, RectTransform content = null)
        {
            // Content falls back to the ScrollRect's own content, and every other member reads it,
            // so this has to run before any of them.
            Content = content ?? ScrollRect.content;
            SetItems(items);
        }

        public void RemoveAll()
        {
            // The loop relies on RemovePanelForItem taking the last child out of Content, so that
            // childCount drops on each pass.
            while (PanelsCount > 0)
            {
                RemovePanelForItem(Content.GetChild(Content.childCount - 1).gameObject);
            }
        }

        public void SetItems(IList<TItem> items)
        {
            RemoveAll();
            Items = items ?? new List<TItem>();
            ScrollRect.verticalNormalizedPosition = 1;
            UpdateContent();
        }

        private void Layout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(Content);
        }

        public int PanelsCount
        {
            get { return Content.childCount; }
        }

        private void UpdateContent()
        {
            // Only growth is handled here. Each item from the current panel count up to
            // Items.Count - 1 gets a panel placed at sibling 0, which keeps the reversed order.
            // Example: with 2 panels and 4 items, items 2 and 3 are added, and item 3 ends up
            // first.
            if (Items.Count > PanelsCount)
            {
                // here add panels from const index to Items.Count-1
                for (int iItem = PanelsCount; iItem < Items.Count; ++iItem)
                {
                    GameObject obj = GetPanelForItem(iItem);
                    obj.transform.SetParent(Content, false);
                    obj.transform.SetSiblingIndex(0);
                }
            }
            else if (Items.Count < PanelsCount)
            {
                // ondelete must have been called
                string trace = string.Empty;

                        trace = Environment.StackTrace;
                
                Debug.LogError("ondelete must have been called! " + trace);
            }
        }

        public void OnNewItems(bool forceScrollToTop = false)
        {
            // The list stays pinned to the top when the object is inactive, when it has no panels,
            // or when the first child's TopWorld is less than 60 below the ScrollRect's TopWorld.
            bool scrollToTop = !gameObject.activeSelf || PanelsCount == 0 ||
                               (Content.GetChild(0).gameObject.TopWorld() - ScrollRect.gameObject.TopWorld()) < 60;
            UpdateContent();
            if (scrollToTop || forceScrollToTop)
                ScrollRect.verticalNormalizedPosition = 1;
        }

        public void OnItemInserted(int index)
        {
            GameObject obj = GetPanelForItem(index);
            obj.transform.SetParent(Content, false);
            // SetParent runs first so that childCount already counts the new panel. Example: with
            // 3 panels, inserting at index 1 gives a count of 4 and sibling 4 - 1 - 1 = 2.
            obj.transform.SetSiblingIndex(Index2Sibling(index));
        }

        public void OnItemChanged(int itemIndex, int panelIndex)
        {
            GetPanelForItem(itemIndex, PanelAtIndex(panelIndex));
        }

        public void OnDeleteItem(int index)
        {
            RemovePanelForItem(PanelAtIndex(index));
        }

        private int Index2Sibling(int index)
        {
            // Example: with 3 children, index 0 maps to sibling 2 and index 2 maps to sibling 0.
            return Content.childCount - index - 1;
        }

        private GameObject PanelAtIndex(int index)
        {
            return Content.GetChild(Index2Sibling(index)).gameObject;
        }
    }
}
