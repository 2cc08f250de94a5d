/*
 * Builds and wraps a UI Text for scripts. CreateGameObject makes an object holding Text and
 * LuaText, centers the text, adds a ContentSizeFitter so both axes use the preferred size, sets
 * the built-in Arial font, turns rich text off, and parents the object through UIUtils when a
 * parent is given. The properties forward to the Text component. When it is absent, setters do
 * nothing and getters return defaults: null text, alignment 0 (UpperLeft), black color, size 0 and
 * rich text false.
 */
using MEC;
using UnityEngine;
using UnityEngine.UI;

namespace Calveno.UI
{
    public class LuaText : MonoBehaviour
    {

        public static GameObject CreateGameObject(string name, Transform parent = null)
        {
            GameObject clone = new GameObject(name, typeof(Text), typeof(LuaText));
            Text text = clone.GetComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            ContentSizeFitter fitter = clone.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            text.supportRichText = false;
            if (parent != null)
                UIUtils.SetParent(clone.transform, parent);
            return clone;
        }

        /// <summary>
        /// This is looked up with GetComponent on every access and is not cached, so most getters
        /// do the lookup twice.
        /// </summary>
        public Text textComponent
        {
            get { return GetComponent<Text>(); }
        }

        public string text
        {
            get => textComponent?.text;
            set
            {
                if (textComponent != null)
                    textComponent.text = value;
            }
        }

        public TextAnchor alignment
        {
            get
            {
                if (textComponent != null)
                    return textComponent.alignment;
                return 0;
            }
            set
            {
                if (textComponent != null)
                    textComponent.alignment = value;
            }
        }

        public Color color
        {
            get
            {
                if (textComponent != null)
                    return textComponent.color;
                return Color.black;
            }
            set
            {
                if (textComponent != null)
                    textComponent.color = value;
            }
        }


        public int fontSize
        {
            get
            {
                if (textComponent != null)
                    return textComponent.fontSize;
                return 0;
            }
            set
            {
                if (textComponent != null)
                    textComponent.fontSize = value;
            }
        }

        public bool supportRichText
        {
            // The && short-circuits, so a missing component yields false instead of a null access.
            get => textComponent != null && textComponent.supportRichText;

            set
            {
                if (textComponent != null)
                    textComponent.supportRichText = value;
            }
        }


        /// <summary>
        /// Adds an Outline to the text; a second call adds no other.
        /// </summary>
        public void ShowOutline()
        {
            if (GetComponent<Outline>() == null)
            {
                gameObject.AddComponent<Outline>();
            }
        }
    }
}
