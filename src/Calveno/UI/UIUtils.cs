/*
 * Static helpers that place, size, order, search and decorate UI GameObjects built in code. Most
 * of them go through Rect, which returns the object's RectTransform and falls back to AddComponent
 * when GetComponent gives null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calveno.UI
{
    /// <summary>Placement helpers for UI objects built in code.</summary>
    public static class UIUtils
    {
        static RectTransform Rect(GameObject go)
        {
            return go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
        }

        /// <summary>Keeps the child's local placement, at scale one.</summary>
        public static void SetParent(Transform child, Transform parent)
        {
            // Passing false keeps the child's local position, rotation and scale values instead of
            // its world placement, and the scale is then forced to one.
            child.SetParent(parent, false);
            child.localScale = Vector3.one;
        }

        /// <summary>Anchors and pivot of the preset; with snap the rect sits on its anchors.</summary>
        public static void SetAnchor(this GameObject go, AnchorPresets preset, bool snap = false)
        {
            RectTransform rect = Rect(go);
            Vector2 min;
            Vector2 max;
            switch (preset)
            {
                case AnchorPresets.TopLeft:
                    // Anchors and pivot at (0, 1) make anchoredPosition measure from the parent's
                    // top-left corner to the rect's own top-left corner.
                    min = max = new Vector2(0, 1);
                    break;
                case AnchorPresets.TopCenter:
                    min = max = new Vector2(0.5f, 1);
                    break;
                case AnchorPresets.TopRight:
                    min = max = new Vector2(1, 1);
                    break;
                case AnchorPresets.StretchAll:
                    min = Vector2.zero;
                    max = Vector2.one;
                    break;
                default:
                    // Every preset not listed above, including bottom and middle ones, gets centre
                    // anchors and a centre pivot.
                    min = max = new Vector2(0.5f, 0.5f);
                    break;
            }
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.pivot = preset == AnchorPresets.StretchAll ? new Vector2(0.5f, 0.5f) : min;
            if (snap)
            {
                rect.anchoredPosition = Vector2.zero;
                if (preset == AnchorPresets.StretchAll)
                {
                    // StretchAll with snap zeroes the size delta, so the rect fills its parent
                    // exactly.
                    rect.sizeDelta = Vector2.zero;
                }
            }
        }

        public static void SetSize(GameObject go, float width, float height)
        {
            RectTransform rect = Rect(go);
            // SetSizeWithCurrentAnchors gives the rect exactly this width and height whatever its
            // anchors, by adjusting sizeDelta around the pivot.
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        public static void SetPosition(GameObject go, float x, float y)
        {
            Rect(go).anchoredPosition = new Vector2(x, y);
        }

        /// <summary>Margins of a stretched rect.</summary>
        public static void SetPosition(GameObject go, float left, float right, float top, float bottom)
        {
            RectTransform rect = Rect(go);
            // Each value is an inset from the anchor box. Left 10, right 20, top 5 and bottom 0
            // give offsetMin (10, 0) and offsetMax (-20, -5).
            rect.offsetMin = new Vector2(left, bottom);
            rect.offsetMax = new Vector2(-right, -top);
        }

        public static void SetLocalPosition(GameObject go, float x, float y, float z)
        {
            go.transform.localPosition = new Vector3(x, y, z);
        }

        /// <summary>The object's Canvas sorts on its own at that order.</summary>
        public static void SetOrderInLayer(GameObject go, int order)
        {
            // A Canvas on a child becomes a nested canvas; overrideSorting makes it draw by its
            // own sortingOrder instead of its parent's.
            Canvas canvas = go.GetComponent<Canvas>() ?? go.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = order;
        }

        public static void RemoveAllChildren(GameObject go, bool immediate)
        {
            // Destroy takes effect at the end of the frame, so the children still exist until
            // then; DestroyImmediate removes them at once.
            foreach (Transform child in go.transform)
            {
                if (immediate)
                {
                    Object.DestroyImmediate(child.gameObject);
                }
                else
                {
                    Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>A descendant's GameObject of that name, or null.</summary>
        public static GameObject Find(Transform transform, string name)
        {
            // The search is depth-first, testing each child before its subtree, and the first
            // match in that order wins. The starting transform itself is never matched.
            foreach (Transform child in transform)
            {
                if (child.name == name)
                {
                    return child.gameObject;
                }
                GameObject found = Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void SetSiblingIndex(GameObject go, int index)
        {
            go.transform.SetSiblingIndex(index);
        }

        public static void AddShadow(GameObject go, float x, float y, string color)
        {
            Shadow shadow = go.AddComponent<Shadow>();
            shadow.effectDistance = new Vector2(x, y);
            // The leading '#' is trimmed and the rest read as hex. "#FF8000" gives 0xFF8000: red
            // 255, green 128, blue 0. Alpha is always 255.
            int rgb = System.Convert.ToInt32(color.TrimStart('#'), 16);
            shadow.effectColor = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
        }

        /// <summary>0 (match width) or 1 (match height) from the screen's aspect against 16:9.</summary>
        public static float GetCanvasMatch(string mode)
        {
            // On 2400x1080 the aspect is about 2.22, wider than 16:9 (about 1.78), so "height"
            // gives 0. On 1440x1080 it is about 1.33, so "height" gives 1. Any other mode gives
            // the opposite.
            float scale = (float)Screen.width / Screen.height;
            bool narrow = scale < 1920f / 1080f;
            if (mode == "height")
            {
                return narrow ? 1 : 0;
            }
            return narrow ? 0 : 1;
        }
    }
}
