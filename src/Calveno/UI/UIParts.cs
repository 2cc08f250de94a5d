using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Calveno.UI
{
    /// <summary>An image that is also a button.</summary>
    public class LuaImageButton : MonoBehaviour
    {
        public LuaImage texture;

        public static GameObject CreateGameObject(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(LuaImage), typeof(Button), typeof(LuaImageButton));
            go.GetComponent<LuaImageButton>().texture = go.GetComponent<LuaImage>();
            if (parent != null)
            {
                UIUtils.SetParent(go.transform, parent);
            }
            return go;
        }
    }

    /// <summary>A Text whose text is reshaped for the current language.</summary>
    public class LanguageText : Text
    {
        public override string text
        {
            get { return base.text; }
            set { base.text = LanguageUnicodeUtils.Fix(value, LanguageManager.Instance.brief); }
        }
    }

    /// <summary>Raised by EditorPhoto with its action code and the picture.</summary>
    public class EditorPhotoEvent : UnityEvent<int, Texture2D>
    {
    }

    /// <summary>
    /// Keeps its child toggles exclusive: when one turns on the others turn off, and
    /// onValueChanged raises ("valueChanged", that toggle's index).
    /// </summary>
    public class LuaToggleGroup : MonoBehaviour
    {
        public ValueChangedEvent onValueChanged = new ValueChangedEvent();

        void Start()
        {
            Toggle[] toggles = GetComponentsInChildren<Toggle>(true);
            for (int i = 0; i < toggles.Length; i++)
            {
                int index = i;
                Toggle toggle = toggles[i];
                toggle.onValueChanged.AddListener(on =>
                {
                    if (!on)
                    {
                        return;
                    }
                    foreach (Toggle other in toggles)
                    {
                        if (other != toggle)
                        {
                            other.isOn = false;
                        }
                    }
                    onValueChanged.Invoke("valueChanged", index);
                });
            }
        }
    }
}
