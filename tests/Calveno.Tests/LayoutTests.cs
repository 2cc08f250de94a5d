/*
 * Checks the layout components against fixed numbers: auto-rebuilding fitters and layout groups,
 * and a fitter that insets a stretched rect from screen edges. Each test builds RectTransform
 * boxes under a bare canvas, runs frames so the layout passes happen, then asserts sizes and
 * anchored positions derived from the boxes' own sizes.
 */
using UnityEngine;
using UnityEngine.UI;
using Welbenia.UI.Layout;
using Xunit;

namespace Calveno.Tests
{
    public class LayoutTests : EngineTest
    {
        /// <summary>
        /// Makes an empty RectTransform child of the given size; false in SetParent keeps its local
        /// values instead of converting them from world space.
        /// </summary>
        static RectTransform Box(Transform parent, float w, float h)
        {
            var rect = new GameObject("box", typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(w, h);
            return rect;
        }

        [Fact]
        public void AutoLayoutsRebuildFromStartUntilTheRectHasASize()
        {
            var canvas = new GameObject("Canvas", typeof(Canvas)).transform;

            var fitter = Box(canvas, 100, 100);
            var auto = fitter.gameObject.AddComponent<AutoContentSizeFitter>();
            auto.horizontalFit = auto.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.gameObject.AddComponent<HorizontalLayoutGroup>();

            var row = Box(canvas, 0, 0);
            row.gameObject.AddComponent<AutoHorizontalLayoutGroup>().spacing = 10;
            row.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            var a = Box(row, 100, 50);
            var b = Box(row, 60, 40);

            var column = Box(canvas, 0, 0);
            column.gameObject.AddComponent<AutoVerticalLayoutGroup>();
            column.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var c = Box(column, 30, 20);
            var d = Box(column, 30, 40);

            Engine.Frames(2);
            // nothing to fit yet: the fitter keeps rebuilding each frame
            Assert.Equal(0, fitter.rect.width);
            // The new 70 by 30 child is picked up with no other call, and two frames later the
            // fitter's size matches it exactly.
            Box(fitter, 70, 30);
            Engine.Frames(2);
            Assert.Equal(new Vector2(70, 30), fitter.rect.size);

            // Row width is 100 + 10 spacing + 60 = 170. Children are placed by their centres from
            // the top-left: a at (100/2, -50/2) = (50, -25), b at 100 + 10 + 60/2 = 140 across and
            // -40/2 = -20 down.
            Assert.Equal(170, row.rect.width);
            Assert.Equal(new Vector2(50, -25), a.anchoredPosition);
            Assert.Equal(new Vector2(140, -20), b.anchoredPosition);

            // The column has no spacing, so its height is 20 + 40 = 60; c's centre is at -20/2 =
            // -10 and d's at -(20 + 40/2) = -40.
            Assert.Equal(60, column.rect.height);
            Assert.Equal(-10, c.anchoredPosition.y);
            Assert.Equal(-40, d.anchoredPosition.y);
        }

        /// <summary>
        /// Stretches a box over the whole canvas with zero offsets, so any offset found later is
        /// set by the NotchScreenFitter from the given entries.
        /// </summary>
        static RectTransform Fitted(Transform canvas, params NotchScreenFitter.CScreenFitter[] entries)
        {
            var rect = Box(canvas, 0, 0);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.gameObject.AddComponent<NotchScreenFitter>().notchPosition = entries;
            return rect;
        }

        /// <summary>
        /// Size defaults to 0, as left and right entries here set only an inset.
        /// </summary>
        static NotchScreenFitter.CScreenFitter Edge(RectTransform.Edge edge, float inset, float size = 0)
        {
            return new NotchScreenFitter.CScreenFitter { edge = edge, inset = inset, size = size };
        }

        [Fact]
        public void NotchScreenFitterPlacesByEdgesOnNotchScreensOnly()
        {
            // At 1920 wide, insets of 80 on the left and 40 on the right leave 1920 - 80 - 40 =
            // 1800.
            Screen.SetResolution(1920, 1080, true);
            var canvas = new GameObject("Canvas", typeof(Canvas)).transform;
            AppConfig.Instance.isNotchScreen = true;
            var both = Fitted(canvas, Edge(RectTransform.Edge.Left, 80), Edge(RectTransform.Edge.Right, 40));
            var right = Fitted(canvas, Edge(RectTransform.Edge.Right, 40));
            var top = Fitted(canvas, Edge(RectTransform.Edge.Top, 20, 100));
            Engine.Frame();

            Assert.Equal(80, both.offsetMin.x);
            Assert.Equal(-40, both.offsetMax.x);
            Assert.Equal(1800, both.rect.width);

            // With only the right edge inset, the left stays at zero: width 1920 - 40 = 1880, and
            // offsetMax.x is -40.
            Assert.Equal(1880, right.rect.width);
            Assert.Equal(1920 - 40, right.offsetMax.x + 1920);

            // A top entry with a size sets the height to 100 and puts the centre 20 + 100/2 = 70
            // below the top edge.
            Assert.Equal(100, top.rect.height);
            Assert.Equal(-70, top.anchoredPosition.y);

            // With the notch flag off, a fitter made afterwards leaves its offsets at zero.
            AppConfig.Instance.isNotchScreen = false;
            var untouched = Fitted(canvas, Edge(RectTransform.Edge.Left, 80));
            Engine.Frame();
            Assert.Equal(Vector2.zero, untouched.offsetMin);
        }
    }
}
