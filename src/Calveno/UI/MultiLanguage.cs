/*
 * Unity component that shows localized content for one key, either as Text content or as an Image
 * sprite loaded through Addressables. Start picks the mode from the attached components and
 * registers with LanguageManager when a key is set; setting currentID re-registers the component
 * under the new key, and OnDestroy unregisters it. LanguageManager then calls UpdateValue with the
 * stored value, which either formats it with the arguments from SetText and writes it to the Text,
 * or treats it as a sprite address.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using XLua;
namespace Calveno.UI
{
    [Hotfix(HotfixFlag.Stateless)]
    [LuaCallCSharp(GenFlag.No)]
    public class MultiLanguage : MonoBehaviour
    {
        /// <summary>
        /// Serialized so the key can be set in the Unity editor.
        /// </summary>
        [SerializeField]
        private string LanCurrentID = "";
        /// <summary>
        /// 1 means Text and 2 means Image, and Image wins when both exist; it is set only in Start,
        /// so values pushed earlier take the text path.
        /// </summary>
        private int _type = 0;
        /// <summary>
        /// Format arguments for the text; they are cleared whenever the key changes.
        /// </summary>
        private string[] _texts;

        void Start()
        {
            // With an empty key, registration waits for the currentID setter.
            if (LanCurrentID != null && LanCurrentID.Length > 0)
            {
                if (GetComponent<Image>() != null)
                {
                    _type = 2;
                }
                else if (GetComponent<Text>() != null)
                {
                    _type = 1;
                }
                Singleton<LanguageManager>.Instance.Add(this);
            }

        }

        public string currentID
        {
            get { return LanCurrentID; }
            set
            {
                string temp = LanCurrentID;
                LanCurrentID = value;
                _texts = null;
                // Setting a null or empty key clears the arguments but skips the manager, so the
                // component stays listed under its previous key.
                if (LanCurrentID != null && LanCurrentID.Length > 0)
                {
                    Singleton<LanguageManager>.Instance.Update(this, temp);
                }
            }
        }

        private bool UpdateText(string value)
        {
            if (value != null)
            {
                // The value is used as a composite format: "Lv {0}" with arguments ["5"] becomes
                // "Lv 5".
                if (_texts != null && _texts.Length > 0)
                {
                    value = string.Format(value, _texts);
                }
                Text txt = GetComponent<Text>();
                if (txt != null)
                {
                    txt.text = value;
                }
                // Returns true for any non-null value, even with no Text component.
                return true;
            }
            return false;
        }

        private bool UpdateImage(string value)
        {
            Image img = GetComponent<Image>();
            if (img != null)
            {
                // "icons@coin" splits into atlas address "icons" and sprite name "coin"; http and
                // https values are only logged.
                string[] strArr = value.Split('@');
                if (value.IndexOf("http://") == 0 || value.IndexOf("https://") == 0)
                {
                    ZLog.Debug("-------http-------------");
                }
                else
                {
                    if (strArr.Length == 2)
                    {
                        AsyncOperationHandle<SpriteAtlas> handler = Addressables.LoadAssetAsync<SpriteAtlas>(strArr[0]);
                        // A handle that has already finished is applied at once; otherwise the
                        // sprite is set when Completed fires.
                        if (handler.IsDone && handler.Status == AsyncOperationStatus.Succeeded)
                        {
                            SpriteAtlas obj = handler.Result;
                            img.sprite = obj.GetSprite(strArr[1]);
                            img.SetNativeSize();
                        } else {
                            // A failed load, done already or later, leaves the current sprite.
                            handler.Completed += (AsyncOperationHandle<SpriteAtlas> val) =>
                            {
                                if (val.Status == AsyncOperationStatus.Succeeded)
                                {
                                    SpriteAtlas obj = handler.Result;
                                    img.sprite = obj.GetSprite(strArr[1]);
                                    img.SetNativeSize();
                                }
                            };
                        }
                        // Only the atlas path returns true; the single-sprite path returns false
                        // even though it starts a load.
                        return true;
                    }
                    else
                    {
                        // Values without exactly one '@', such as "coin" or "a@b@c", load as a
                        // single Sprite address, and a failure is logged with that address.
                        Addressables.LoadAssetAsync<Sprite>(value).Completed += (AsyncOperationHandle<Sprite> obj) =>
                        {
                            if (obj.Status == AsyncOperationStatus.Succeeded)
                            {
                                img.sprite = obj.Result;
                                img.SetNativeSize();
                            }
                            else
                            {
                                ZLog.Error("加载图片文件失败:" + value);
                            }
                        };
                    }
                }
            }
            return false;
        }

        public void SetText(string[] values)
        {
            // A null or empty array is ignored, so earlier arguments stay; the text path is used
            // whatever _type is.
            if (values != null && values.Length > 0)
            {
                _texts = values;
                UpdateText(Singleton<LanguageManager>.Instance.GetValue(LanCurrentID));
            }
        }

        /// <summary>
        /// LanguageManager calls this with a stored value or the bare key; the mode chosen in Start
        /// decides how it is shown.
        /// </summary>
        public void UpdateValue(string value)
        {
            if (_type == 2)
            {
                UpdateImage(value);
            }
            else
            {
                UpdateText(value);
            }
        }

        void OnDestroy()
        {
            // Unlinks the component so the manager stops pushing values to it.
            Singleton<LanguageManager>.Instance.Remove(this);
        }
    }
}
