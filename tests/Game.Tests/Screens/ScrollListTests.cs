/*
 * Checks that the vertical scroll optimizer gives panels only to rows that reach into its
 * viewport, and hands panels scrolled out of sight to the rows coming in. RowList counts every
 * panel it creates in Made, and Shown lists the rows whose panel is active. List builds a 100 by
 * 100 viewport with a top-anchored content and calls Init before any content is set.
 */
using System.Linq;
using BelriNex.Unity.Game.Ui.Scroll;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Screens
{
    public class ScrollListTests
    {
        private class Row : IScrollItemContent
        {
            public Vector2 Size => new Vector2(100f, 40f);
        }

        private class RowPanel : RealScrollItem<Row>
        {
            protected override void ApplyContent() { }
        }

        private class RowList : VerticalScrollOptimizer<Row, RowPanel>
        {
            public int Made;

            public void Show(int rows) => SetContent(Enumerable.Range(0, rows).Select(_ => new Row()).ToList());

            /// <summary>
            /// A row counts only when it holds a panel whose object is active, so panels put back
            /// in the pool are left out.
            /// </summary>
            public int[] Shown => Enumerable.Range(0, Items.Count).Where(i => Items[i].Value != null && Items[i].Value.gameObject.activeSelf).ToArray();

            protected override RowPanel GetNewEntry()
            {
                Made++;
                var panel = new GameObject("row");
                panel.AddComponent<RectTransform>();
                return panel.AddComponent<RowPanel>();
            }
        }

        private static RowList List()
        {
            var view = new GameObject("view");
            var viewRect = view.AddComponent<RectTransform>();
            viewRect.sizeDelta = new Vector2(100f, 100f);
            var content = new GameObject("content").AddComponent<RectTransform>();
            content.SetParent(viewRect, false);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            var list = view.AddComponent<RowList>();
            list.ScrollRect = view.AddComponent<ScrollRect>();
            list.ScrollRect.content = content;
            list.ScrollRect.viewport = viewRect;
            list.Init();
            return list;
        }

        [Fact]
        public void OnlyRowsInTheViewportGetPanelsAndPanelsScrolledAwayAreReused()
        {
            var list = List();
            list.Show(10);

            // Each row is 40 high in a 100-high view: rows 0 to 2 span 0–120 and reach into sight,
            // and the total is 10 × 40 = 400.
            Assert.Equal(new[] { 0, 1, 2 }, list.Shown);
            Assert.Equal(400f, list.TotalHeight);

            // Zero is the bottom: the view covers 300–400, which rows 7 (280–320), 8 and 9 reach.
            list.ScrollRect.verticalNormalizedPosition = 0f;

            Assert.Equal(new[] { 7, 8, 9 }, list.Shown);
            // Still three panels made, so the new rows got the panels that left view.
            Assert.Equal(3, list.Made);
        }
    }
}
