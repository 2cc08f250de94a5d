/*
 * Checks small engine helpers: the colour tags ZLog puts around each level, Khmer reshaping and
 * Unicode escapes in LanguageUnicodeUtils, the WelreRex GameObject and Sprite extensions, and how
 * the loop-scroll data sources hand a cell its index or item. Output is read back from the
 * captured Log text.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelreRex;
using Xunit;

namespace Calveno.Tests
{
    public class FoundationTests : EngineTest
    {
        [Fact]
        public void ZLogWrapsEachLevelInItsColour()
        {
            ZLog.Debug("d");
            ZLog.Info("i");
            ZLog.Warn("w");
            ZLog.Error("e");
            ZLog.Fatal("f");
            ZLog.Info("x", "#123456");
            ZLog.Error("bare", "");

            // Each call writes one line, and the final newline leaves an empty last element. An
            // empty colour gives the text with no tag.
            var lines = Log.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            Assert.Equal(new[]
            {
                "<color=#7E7EFF>d</color>", "<color=#22FF22>i</color>", "<color=#FFFF22>w</color>",
                "<color=#EE2222>e</color>", "<color=#FF0000>f</color>", "<color=#123456>x</color>", "bare", ""
            }, lines);
        }

        [Fact]
        public void LanguageUnicodeUtilsReshapesKhmerOnly()
        {
            // Each character becomes 'u' followed by four hex digits, with no separator.
            Assert.Equal("u0041u1780", LanguageUnicodeUtils.StringToUnicode("A\u1780"));

            // consonant + coeng + RO + AA becomes one glyph at 0x11CF + the consonant's offset
            string cluster = "\u1781\u17D2\u179A\u17B6";
            Assert.Equal("a\u11D0b", LanguageUnicodeUtils.Fix("a" + cluster + "b", "kh"));
            // Without a language argument the cluster is still reshaped, while "en" returns it
            // unchanged.
            Assert.Equal("\u11D0", LanguageUnicodeUtils.Fix(cluster));
            Assert.Equal(cluster, LanguageUnicodeUtils.Fix(cluster, "en"));
        }

        [Fact]
        public void WelreRexExtensions()
        {
            var parent = new GameObject("parent");
            var image = parent.AddChild<Image>();
            Assert.Same(parent.transform, image.transform.parent);

            var sprite = Sprite.Create(new Texture2D(400, 200), new Rect(0, 0, 400, 200), Vector2.zero);
            Assert.Same(sprite, new GameObject().AddImage(sprite).sprite);

            // The size is scaled by the smaller of limit/width and limit/height. For 400x200 into
            // 200 and 150 that is min(0.5, 0.75) = 0.5, giving 200x100. Into 300 and 50 it is
            // min(0.75, 0.25) = 0.25, giving 100x50.
            Assert.Equal(new Vector2(200, 100), sprite.GetRatioSizeByMax(200, 150));
            Assert.Equal(new Vector2(100, 50), sprite.GetRatioSizeByMax(300, 50));
            var tall = Sprite.Create(new Texture2D(200, 400), new Rect(0, 0, 200, 400), Vector2.zero);
            // For the 200x400 sprite, min(1.5, 0.25) gives 50x100 and min(0.2, 0.75) gives 40x80.
            Assert.Equal(new Vector2(50, 100), tall.GetRatioSizeByMax(300, 100));
            Assert.Equal(new Vector2(40, 80), tall.GetRatioSizeByMax(40, 300));
        }

        /// <summary>
        /// Each receiver stores what it was sent in received, so the one field shows which source
        /// called and with what value.
        /// </summary>
        class Cell : MonoBehaviour
        {
            public object received;
            void ScrollCellIndex(int idx) => received = idx;
            void ScrollCellContent(object item) => received = item;
        }

        [Fact]
        public void LoopScrollSourcesSendTheIndexOrItemToTheCell()
        {
            var cell = new GameObject("cell").AddComponent<Cell>();
            LoopScrollSendIndexSource.Instance.ProvideData(cell.transform, 7);
            Assert.Equal(7, cell.received);

            new LoopScrollArraySource<string>(new[] { "a", "b" }).ProvideData(cell.transform, 1);
            Assert.Equal("b", cell.received);

            // a cell with no receiver is skipped by the index source
            LoopScrollSendIndexSource.Instance.ProvideData(new GameObject("empty").transform, 0);
            Assert.DoesNotContain("has no receiver", Log);
        }
    }
}
