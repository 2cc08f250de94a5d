// Stand-in for UnityEngine.UI: graphics (Image, Text, Shadow, Outline), selectables (Button,
// Toggle, Slider, InputField, Dropdown), CanvasScaler, GraphicRaycaster, and a plain layout
// (layout groups, ContentSizeFitter, LayoutRebuilder). Nothing is drawn: the renderer is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }

        /// <summary>The sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            // Every image type is resized to the sprite rect's raw pixel size. Unity resizes only
            // Simple and Filled images, and it divides that size by the sprite's pixels per unit
            // over the canvas's reference pixels per unit.
            if (sprite != null)
            {
                rectTransform.anchorMax = rectTransform.anchorMin;
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }

    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1;

        /// <summary>A plain measure: half the font size a character, one font size a line.</summary>
        public float preferredWidth => (text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * lineSpacing;
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    }

    public class Outline : Shadow { }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public virtual bool IsInteractable()
        {
            // Every CanvasGroup up to the root is checked on each call. Unity stops climbing at a
            // group whose ignoreParentGroups is set.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable) return false;
            }
            return m_Interactable;
        }

        protected override void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        private bool m_IsOn;

        public virtual bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0;
        public float maxValue = 1;
        public bool wholeNumbers;
        private float m_Value;

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.RoundToInt(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        /// <summary>One row of the open list, found in the template.</summary>
        public class DropdownItem : MonoBehaviour
        {
            public Text text;
            public Image image;
            public Toggle toggle;
            public RectTransform rectTransform => transform as RectTransform;
        }

        /// <summary>The list's template, holding one DropdownItem row.</summary>
        public RectTransform template;
        public Text captionText;
        public Image captionImage;
        public DropdownEvent onValueChanged = new DropdownEvent();
        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        [NonSerialized] private GameObject m_List;

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                int v = options.Count == 0 ? 0 : Math.Max(0, Math.Min(value, options.Count - 1));
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options) => AddOptions(options.Select(o => new OptionData(o)).ToList());

        public void RefreshShownValue()
        {
            var data = m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = data?.text ?? "";
            if (captionImage != null) captionImage.sprite = data?.image;
        }

        public void OnPointerClick(PointerEventData eventData) => Show();

        /// <summary>Builds the list from the template, a row per option through CreateItem.</summary>
        public void Show()
        {
            // No blocker object is made, and the rows are neither placed nor sized, so a click
            // outside leaves the list open. Unity adds a full-screen blocker behind the list that
            // closes it when clicked.
            if (m_List != null || template == null || !IsActive() || !IsInteractable()) return;
            var list = Instantiate(template.gameObject, transform, false);
            list.name = "Dropdown List";
            list.SetActive(true);
            var itemTemplate = list.GetComponentInChildren<DropdownItem>(true);
            if (itemTemplate == null)
            {
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.");
                Destroy(list);
                return;
            }
            itemTemplate.gameObject.SetActive(true);
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = CreateItem(itemTemplate);
                item.gameObject.SetActive(true);
                item.gameObject.name = "Item " + i + ": " + m_Options[i].text;
                if (item.text != null) item.text.text = m_Options[i].text;
                if (item.image != null) item.image.sprite = m_Options[i].image;
                if (item.toggle != null)
                {
                    int index = i;
                    item.toggle.isOn = i == m_Value;
                    item.toggle.onValueChanged.AddListener(on =>
                    {
                        if (on)
                        {
                            value = index;
                            Hide();
                        }
                    });
                }
            }
            itemTemplate.gameObject.SetActive(false);
            m_List = list;
        }

        public void Hide()
        {
            // The list is destroyed straight away, without the short alpha fade and delayed
            // destroy that Unity's Hide uses.
            if (m_List != null) Destroy(m_List);
            m_List = null;
        }

        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate) => Instantiate(itemTemplate, itemTemplate.transform.parent, false);
    }

    /// <summary>
    /// These settings are only stored, and nothing here changes the canvas scale factor. Unity's
    /// CanvasScaler recomputes that factor every frame.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : BaseRaycaster { }

    /// <summary>
    /// The fit is applied only when ForceRebuildLayoutImmediate runs on this object or an ancestor.
    /// Unity also refits automatically whenever the layout is marked dirty.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        internal abstract int Axis { get; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis => 0;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis => 1;
    }

    /// <summary>
    /// Plain layout: children first; a group lines up its active children by their sizes; a
    /// preferred-size fitter takes the group's summed size, or its Text's measured size.
    /// </summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (Transform child in layoutRoot)
            {
                if (child is RectTransform rt && child.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(rt);
            }
            var group = layoutRoot.GetComponent<HorizontalOrVerticalLayoutGroup>();
            var fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled)
            {
                var preferred = Preferred(layoutRoot, group);
                if (fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferred.x);
                if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize) layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferred.y);
            }
            if (group != null && group.enabled) Arrange(layoutRoot, group);
        }

        static List<RectTransform> Children(RectTransform rt) => rt.m_Children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();

        /// <summary>
        /// A group's preferred size sums its children's current rect sizes. Unity sums the
        /// preferred sizes their layout elements report.
        /// </summary>
        static Vector2 Preferred(RectTransform rt, HorizontalOrVerticalLayoutGroup group)
        {
            if (group != null && group.enabled)
            {
                var sizes = Children(rt).Select(c => c.rect.size).ToList();
                int axis = group.Axis;
                float along = sizes.Sum(s => s[axis]) + group.spacing * Math.Max(0, sizes.Count - 1);
                float across = sizes.Count == 0 ? 0 : sizes.Max(s => s[1 - axis]);
                var size = new Vector2();
                size[axis] = along + (axis == 0 ? group.padding.horizontal : group.padding.vertical);
                size[1 - axis] = across + (axis == 0 ? group.padding.vertical : group.padding.horizontal);
                return size;
            }
            var text = rt.GetComponent<Text>();
            if (text != null) return new Vector2(text.preferredWidth, text.preferredHeight);
            return rt.rect.size;
        }

        /// <summary>
        /// Children keep their current rect sizes and are never stretched or resized. This acts
        /// like a Unity group with child size control and force expand turned off.
        /// </summary>
        static void Arrange(RectTransform rt, HorizontalOrVerticalLayoutGroup group)
        {
            var children = Children(rt);
            int axis = group.Axis;
            var area = rt.rect.size;
            var pad = group.padding;
            var inner = new Vector2(area.x - pad.horizontal, area.y - pad.vertical);
            var align = new Vector2((int)group.childAlignment % 3 * 0.5f, (int)group.childAlignment / 3 * 0.5f);
            float total = children.Sum(c => c.rect.size[axis]) + group.spacing * Math.Max(0, children.Count - 1);
            float pos = (inner[axis] - total) * align[axis];
            foreach (var child in children)
            {
                var size = child.rect.size;
                var offset = new Vector2();
                offset[axis] = pos;
                offset[1 - axis] = (inner[1 - axis] - size[1 - axis]) * align[1 - axis];
                float left = pad.left + offset.x;
                float top = pad.top + offset.y;
                child.anchorMin = new Vector2(0, 1);
                child.anchorMax = new Vector2(0, 1);
                child.sizeDelta = size;
                child.anchoredPosition = new Vector2(left + size.x * child.pivot.x, -(top + size.y * (1 - child.pivot.y)));
                pos += size[axis] + group.spacing;
            }
        }
    }
}
