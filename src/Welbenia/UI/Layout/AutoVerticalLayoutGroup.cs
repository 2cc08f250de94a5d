/*
 * A VerticalLayoutGroup that on Start forces an immediate layout rebuild of its RectTransform,
 * then keeps rebuilding at the end of each frame while the height is still zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Welbenia.UI.Layout
{
    [AddComponentMenu("UI/Layout/AutoVerticalLayoutGroup")]
    public class AutoVerticalLayoutGroup : VerticalLayoutGroup
    {
        internal IEnumerator UpdateLayout()
        {
            var rect = GetComponent(typeof(RectTransform)) as RectTransform;
            if (rect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
                yield return new WaitForEndOfFrame();
                // Only height is checked, the counterpart of the horizontal group's width check.
                while (rect.rect.height == 0)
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
