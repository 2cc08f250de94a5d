/*
 * Builds and wraps a Unity UI button made of an Image, a Button and a child LuaText, and exposes
 * its click event, sprite, label, font size and transition as simple properties. CreateGameObject
 * puts all three components on one object and writes the serialized fields directly. On objects
 * built some other way, the button and image getters fall back to GetComponent on first use. The
 * text members read _text with no lookup, so they return "" or 0 and ignore writes when no text
 * child was wired.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using XLua;
using UnityEngine.EventSystems;
using System;


namespace Calveno.UI
{
    public class LuaButton : MonoBehaviour
    {
        [SerializeField] Image _texture;
        [SerializeField] Button _button;
        [SerializeField] LuaText _text;


        //-- @param name 名称 
        //-- @param parent 父节点（可选）
        //-- @return 按钮GameObject
        public static GameObject CreateGameObject(string name, Transform parent = null)
        {
            // All three components are added here, so the GetComponent calls below find them on
            // this same object.
            GameObject go = new GameObject(name, typeof(Image), typeof(Button), typeof(LuaButton));
            Image _texture = go.GetComponent<Image>();
            // Sliced lets a nine-slice sprite stretch to the button size without distorting its
            // corners.
            _texture.type = Image.Type.Sliced;

            LuaButton comp = go.GetComponent<LuaButton>();
            comp._texture = _texture;
            comp._button = go.GetComponent<Button>();

            GameObject text = LuaText.CreateGameObject("Text", go.transform);
            UIUtils.SetAnchor(text, AnchorPresets.StretchAll, true);

            comp._text = text.GetComponent<LuaText>();

            // The parent is optional; with null the new object stays at the scene root.
            if (parent != null)
            {
                UIUtils.SetParent(go.transform, parent);
            }
            return go;
        }


        public LuaText text { get { return _text; } }

        public Button button
        {
            get
            {
                // The field is filled lazily when neither the inspector nor CreateGameObject set
                // it. A missing component leaves it null, so the lookup runs again on every
                // access.
                if (_button == null && this.gameObject != null)
                {
                    _button = this.gameObject.GetComponent<Button>();
                }
                return _button;
            }
        }

        public Image image
        {
            get
            {
                if (_texture == null && this.gameObject != null)
                {
                    _texture = this.gameObject.GetComponent<Image>();
                }
                return _texture;
            }
        }

        /// <summary>
        /// Goes through the button property, so the same fallback lookup applies.
        /// </summary>
        public Button.ButtonClickedEvent OnClick { get { return button.onClick; } set { button.onClick = value; } }

        /// <summary>
        /// Only the name "OnClick" is handled. Any other name, or a missing Button, adds no
        /// listener and reports nothing.
        /// </summary>
        public void AddEventListener(string eventName, UnityEngine.Events.UnityAction action)
        {
            if (eventName == "OnClick" && button != null)
            {
                button.onClick.AddListener(action);
            }
        }

        // //-- 获取、设置 按钮常态图对象
        public Sprite normalSprite
        {
            get
            {
                // Returns null and ignores writes when no Image can be found.
                if (image != null)
                {
                    return image.sprite;
                }
                return null;
            }
            set
            {
                if (image != null)
                {
                    image.sprite = value;
                }
            }
        }

        // //-- 获取、设置 按钮文字
        public string label
        {
            get
            {
                // The field is read directly, so a button built without CreateGameObject and
                // without an inspector link reports an empty label.
                if (_text != null)
                {
                    return _text.text;
                }
                return "";
            }
            set
            {
                if (_text != null)
                {
                    _text.text = value;
                }
            }
        }

        // //-- 获取、设置 按钮文字大小
        public int fontSize
        {
            get
            {
                // Here 0 means there is no text component; it is not a real font size.
                if (_text != null)
                {
                    return _text.fontSize;
                }
                return 0;
            }
            set
            {
                if (_text != null)
                {
                    _text.fontSize = value;
                }
            }
        }

        public Selectable.Transition transition
        {
            get
            {
                if (button != null)
                {
                    return button.transition;
                }
                // None is returned when there is no Button, which looks the same as a button whose
                // transition really is None.
                return Selectable.Transition.None;
            }
            set
            {
                if (button != null)
                {
                    button.transition = value;
                }
            }
        }
    }
}
