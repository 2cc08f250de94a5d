/*
 * On Start, and only when the app config reports a notch screen, this component repositions its
 * RectTransform from a serialized list of edge entries. UpdateLayout first folds the list into
 * per-edge flags and insets, plus one shared size per axis. It then applies the horizontal and
 * vertical axes independently, through SetInsetAndSizeFromParentEdge or direct offset edits. A
 * size of zero means the size is derived from the screen aspect ratio scaled by 1080, less the
 * insets.
 */
using System.Collections;
using UnityEngine;

namespace Welbenia.UI.Layout
{

    /// <summary>
    /// 刘海屏定位矫正
    /// </summary>
    public class NotchScreenFitter : MonoBehaviour
    {
        [System.Serializable]
        internal class CScreenFitter
        {
            public RectTransform.Edge edge; // 矫正位置
            public float inset;             // 边距
            public float size;              // 大小 如果不填 则边距之外的全部
        }

        /// <summary>
        /// The array is read once per Start, and an empty array sets no flags and leaves the rect
        /// as it is.
        /// </summary>
        [Header("不规则位置")]
        [SerializeField]
        internal CScreenFitter[] notchPosition;

        /// <summary>
        /// 更新布局
        /// </summary>
        internal IEnumerator UpdateLayout()
        {
            var rect = GetComponent(typeof(RectTransform)) as RectTransform;
            // If there is no RectTransform or the screen is not flagged as notched, the coroutine
            // ends without touching the rect.
            if (rect && Calveno.Singleton<Calveno.AppConfig>.Instance.isNotchScreen)
            {
                bool left = false;
                float leftInset = 0;
                float width = 0;

                bool right = false;
                float rightInset = 0;

                bool top = false;
                float topInset = 0;
                float height = 0;

                bool bottom = false;
                float bottomInset = 0;

                // A later entry for the same edge overwrites an earlier one. Left and right
                // entries also share width, and top and bottom share height, so the last entry on
                // an axis sets the size for both sides.
                foreach (var item in this.notchPosition)
                {
                    switch (item.edge)
                    {
                        case RectTransform.Edge.Left:
                            left = true;
                            leftInset = item.inset;
                            width = item.size;
                            break;
                        case RectTransform.Edge.Right:
                            right = true;
                            rightInset = item.inset;
                            width = item.size;
                            break;
                        case RectTransform.Edge.Top:
                            top = true;
                            topInset = item.inset;
                            height = item.size;
                            break;
                        case RectTransform.Edge.Bottom:
                            bottom = true;
                            bottomInset = item.inset;
                            height = item.size;
                            break;
                        default:
                            break;
                    }
                }


                // With only the right side set, the rect is pinned to the right edge. For example,
                // a 1920x1080 screen with rightInset 60 and size 0 gives width 1080*1.777... - 60
                // = 1860.
                if (right && !left)
                {
                    // 如果不填写大小 那么就是 点的有效数值 减去右
                    if (width == 0)
                    {
                        float ret = (float)Screen.width / (float)Screen.height;

                        width = 1080 * ret - rightInset;
                    }
                    rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, rightInset, width);
                }
                else if (!right && left)
                {
                    // 如果不填写大小 那么就是 点的有效数值 减去左
                    if (width == 0)
                    {
                        float ret = (float)Screen.width / (float)Screen.height;
                        width = 1080 * ret - leftInset;
                    }

                    // When the right anchor sits at the parent's right edge (anchorMax.x 1), only
                    // offsetMin.x is set, so the right side stays as it is and the computed width
                    // goes unused.
                    if (rect.anchorMax.x == 1)
                    {
                        rect.offsetMin = new Vector2(leftInset, rect.offsetMin.y);
                    }
                    else
                    {
                        rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, leftInset, width);
                    }

                }
                else if (right)
                {
                    // With both sides set, width ignores any configured size and is derived from
                    // the aspect ratio minus both insets. For example, 1920x1080 with insets 60
                    // and 40 gives 1920 - 100 = 1820.
                    if (left)
                    {
                        float ret = (float)Screen.width / (float)Screen.height;
                        width = 1080 * ret - leftInset - rightInset;

                        if (rect.anchorMax.x == 1)
                        {
                            rect.offsetMin = new Vector2(leftInset, rect.offsetMin.y);
                            // offsetMax.x is measured from the right anchor, so the inset
                            // pulls the right edge in by -rightInset.
                            rect.offsetMax = new Vector2(-rightInset, rect.offsetMax.y);
                        }
                        else
                        {
                            // Otherwise the rect is placed from the left edge with the derived
                            // width, so the right inset only shrinks the width.
                            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, leftInset, width);
                        }
                    }

                }

                // The vertical axis is resolved separately with the inverse ratio, Screen.height /
                // Screen.width, scaled by 1080. For example, a 1080x1920 portrait screen with
                // topInset 80 and size 0 gives 1080*1.777... - 80 = 1840.
                if (top && !bottom)
                {
                    // 如果不填写大小 那么就是 点的有效数值 减去上
                    if (height == 0)
                    {
                        float ret = (float)Screen.height / (float)Screen.width;

                        height = 1080 * ret - topInset;
                    }
                    rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, topInset, height);
                }
                else if (!top && bottom)
                {
                    // 如果不填写大小 那么就是 点的有效数值 减去下
                    if (height == 0)
                    {
                        float ret = (float)Screen.height / (float)Screen.width;  // -- 高度/ 宽度  
                        height = 1080 * ret - bottomInset;

                    }
                    rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, bottomInset, height);

                }
                else if (top)
                {
                    // With top and bottom together, height is derived and any configured size is
                    // ignored. The rect is placed from the top edge, so the bottom inset only
                    // reduces the height.
                    if (bottom)
                    {
                        float ret = (float)Screen.height / (float)Screen.width;
                        height = 1080 * ret - topInset - bottomInset;
                        rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, topInset, height);
                    }
                }

            }

            // The whole body runs on the first MoveNext, in the same frame that StartCoroutine is
            // called.
            yield break;
        }

        protected void Start()
        {
            StartCoroutine(this.UpdateLayout());
        }
    }
}
