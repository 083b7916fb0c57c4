/*
 * Checks that CirclePoints, given a sprite, count, radius, minimum scale and end colour, makes one
 * child image per point when RecreateImages runs, anchors each one on a circle inside its own
 * rect, and refuses a zero radius with an ArgumentException.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Components
{
    public class CirclePointsTests
    {
        [Fact]
        public void PointsAreLaidOnTheCircleShrinkingAndFadingAndAnchoredToTheirPlace()
        {
            var go = new GameObject("circle", typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = new Vector2(200f, 200f);
            var circle = go.AddComponent<CirclePoints>();
            circle.Image = Sprite.Create(new Texture2D(10, 10), new Rect(0, 0, 10, 10), new Vector2(0.5f, 0.5f));
            circle.Count = 4;
            circle.Radius = 50f;
            circle.MinScale = 0.5f;
            circle.EndColor = Color.black;
            circle.RecreateImages();

            Assert.Equal(4, go.transform.childCount);
            var first = (RectTransform)go.transform.GetChild(0);
            var second = (RectTransform)go.transform.GetChild(1);
            // A radius of 50 on a 200-wide rect is a quarter of the width, so the first point's
            // anchor centre is 0.5 + 0.25 = 0.75 across. Zero offsets mean the child fills only
            // its anchor box.
            Assert.Equal(new Vector2(0.75f, 0.5f), (first.anchorMin + first.anchorMax) / 2f);
            Assert.Equal(Vector2.zero, first.offsetMin);
            // With four points the second sits a quarter turn round, at 0.75 up. The tolerance
            // allows for sine and cosine rounding.
            Assert.True(((second.anchorMin + second.anchorMax) / 2f - new Vector2(0.5f, 0.75f)).magnitude < 1e-4f);
            // The expected values fit a step of one quarter per point: 1 − (1 − 0.5) × 1/4 = 0.875
            // for scale, and white moved a quarter toward black gives 0.75, with alpha kept at 1.
            Assert.Equal(new Vector3(0.875f, 0.875f, 1f), second.localScale);
            Assert.Equal(new Color(0.75f, 0.75f, 0.75f, 1f), second.GetComponent<Image>().color);

            circle.Radius = 0f;
            Assert.Throws<System.ArgumentException>(() => circle.RecreateImages());
            Object.DestroyImmediate(go);
        }
    }
}
