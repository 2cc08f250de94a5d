/*
 * A ContentSizeFitter that, once started, forces an immediate layout rebuild of its RectTransform.
 * It then repeats the rebuild at the end of each frame until the rect has a nonzero width or
 * height.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Welbenia.UI.Layout
{
    [AddComponentMenu("UI/Layout/AutoContentSizeFitter")]
    public class AutoContentSizeFitter : ContentSizeFitter
    {
        internal IEnumerator UpdateLayout()
        {
            var rect = GetComponent(typeof(RectTransform)) as RectTransform;

            if (rect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
                yield return new WaitForEndOfFrame();

                // The loop stops as soon as either side is nonzero, while a 0x0 rect keeps the
                // coroutine rebuilding every frame.
                while (rect.rect.width == 0 && rect.rect.height == 0)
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
