/*
 * A HorizontalLayoutGroup marked CSharpCallLua for xLua. On Start it forces an immediate rebuild
 * of its RectTransform, then repeats the rebuild at each frame's end while the width is still
 * zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using XLua;

namespace Welbenia.UI.Layout
{
    [AddComponentMenu("UI/Layout/AutoHorizontalLayoutGroup")]
    [CSharpCallLua]
    public class AutoHorizontalLayoutGroup : HorizontalLayoutGroup
    {
        internal IEnumerator UpdateLayout()
        {
            var rect = GetComponent(typeof(RectTransform)) as RectTransform;
            if (rect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
                yield return new WaitForEndOfFrame();

                // Only width is checked, so a zero height alone doesn't trigger another rebuild.
                while (rect.rect.width == 0)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            StartCoroutine(this.UpdateLayout());
        }
    }
}
