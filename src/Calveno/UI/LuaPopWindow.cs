/*
 * Builds and drives a popup panel for Lua scripts: a fixed-size sliced background with a Content
 * child, optional close and return buttons, and a header object named Tabs that holds either a
 * title banner or a row of tab buttons. The PopType chosen through the type setter decides what
 * the header holds. Changing the type clears the header and the tab list, then adds one default
 * tab or title. Tab selection through index swaps each tab's sprite, shows only the selected tab's
 * content and raises the change event. Sprites come from a common Addressables sprite atlas, and
 * every load handle is kept until OnDestroy releases it.
 */
using Welbenia.UI.Layout;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;

namespace Calveno.UI
{
    /// <summary>
    /// Exposed to Lua through the XLua attribute. The serialized fields below can also be set in
    /// the editor, so the runtime setters compare against them and act only when a value actually
    /// changes.
    /// </summary>
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    public class LuaPopWindow : MonoBehaviour
    {
        /// <summary>
        /// Receives every notification as an action string with a number: "valueChanged" with the
        /// new tab index, or "OnClose" and "OnReturn" with 0. While it is null, nothing is raised.
        /// </summary>
        [SerializeField] internal ValueChangedEvent _OnPopEvent;
        /// <summary>
        /// Backing flags for IsShowClose and IsShowReturn. Start reads them through the properties
        /// to decide which buttons to wire.
        /// </summary>
        [SerializeField] internal bool _isShowClose = false;
        [SerializeField] internal bool _isShowReturn = false;
        /// <summary>
        /// Backing value for the type setter, which rebuilds the header when it changes.
        /// </summary>
        [SerializeField] internal PopType _popType;

        /// <summary>
        /// Tab or title entries in header order. In Title mode only entry 0 is used, and it holds
        /// the title text.
        /// </summary>
        [SerializeField] internal List<TabItem> _tabs;
        int _tabCount;
        /// <summary>
        /// Cache for GetTabs. Unity treats a destroyed object as null, so after a destroy the next
        /// call looks the child up or builds it again.
        /// </summary>
        private GameObject _tabsContent;

        /// <summary>
        /// Child that callers fill with the window body. Only CreateGameObject sets it.
        /// </summary>
        private GameObject _content;

        /// <summary>
        /// Tab sprites for the selected and the unselected state. When either one is missing, the
        /// index setter and CreateTabButton load the atlas and fill both.
        /// </summary>
        [SerializeField] Sprite _tab_normal_sprite;
        [SerializeField] Sprite _tab_down_sprite;
        // Set once Start has wired the buttons present then; a button shown later is wired as it
        // is made.
        private bool _started;
        // Each atlas load holds the atlas until the window gives the handles back at destroy.
        private readonly List<AsyncOperationHandle<SpriteAtlas>> _atlasHandles = new List<AsyncOperationHandle<SpriteAtlas>>();

        /// <summary>
        /// Builds the root object at 1490 by 1080 with a sliced Image, this component and a Content
        /// child. The type is set through its setter, so a change from the stored value clears the
        /// header. The object is parented only when a parent is given.
        /// </summary>
        public static GameObject CreateGameObject(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name, typeof(LuaMonoBehaviour), typeof(RectTransform));
            UIUtils.SetSize(go, 1490f, 1080f);
            Image image = go.AddComponent<Image>();
            image.type = Image.Type.Sliced;
            LuaPopWindow popup = go.AddComponent<LuaPopWindow>();

            popup._content = LuaMonoBehaviour.CreateGameObject("Content", popup.transform);
            UIUtils.SetPosition(popup._content, 65f, 65f, 140f, 70f);

            popup.type = PopType.None;

            if (parent != null)
            {
                UIUtils.SetParent(go.transform, parent);
            }
            return go;
        }

        /// <summary>
        /// Creates the event on first read, so a Lua caller can add listeners before anything has
        /// been assigned.
        /// </summary>
        public ValueChangedEvent onValueChanged
        {
            get
            {
                if (_OnPopEvent == null)
                {
                    _OnPopEvent = new ValueChangedEvent();
                }
                return _OnPopEvent;
            }
            set
            {
                _OnPopEvent = value;
            }
        }

        /// <summary>
        /// Setting the same value again does nothing, so repeated calls never duplicate or destroy
        /// the button.
        /// </summary>
        public bool IsShowClose
        {
            get
            {
                return _isShowClose;
            }
            set
            {
                if (_isShowClose != value)
                {
                    _isShowClose = value;
                    if (!_isShowClose)
                    {
                        // Turning the button off destroys it, and turning it on again recreates
                        // it. It leaves the window at once, so turning it on in the same frame
                        // makes a new one.
                        Transform btnClose = transform.Find("BtnClose");
                        if (btnClose != null)
                        {
                            Destroy(btnClose.gameObject);
                            btnClose.SetParent(null);
                        }
                    }
                    else if (gameObject.activeInHierarchy)
                    {
                        // An existing BtnClose is reused rather than duplicated.
                        StartCoroutine(UpdateBtnClose());
                    }
                    else
                    {
                        // An inactive object starts no coroutine, so the button is made at once.
                        UpdateBtnClose().MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// Finds BtnClose or creates it, anchors it top right at (-30, -15), and gives it the close
        /// icon from the atlas. The icon is set at once when the load has already finished, and
        /// otherwise when it completes. All the work happens before the single yield, so the
        /// MoveNext call in the setter completes it. The click listener is added only after Start
        /// has run, because Start wires a button that exists when it runs.
        /// </summary>
        IEnumerator UpdateBtnClose()
        {
            Transform btnCloseTransform = transform.Find("BtnClose");
            GameObject btnClose = null;
            if (btnCloseTransform == null)
            {
                btnClose = LuaImageButton.CreateGameObject("BtnClose", transform);
            }
            else
            {
                btnClose = btnCloseTransform.gameObject;
            }

            if (btnClose != null)
            {
                LuaImageButton btn = btnClose.GetComponent<LuaImageButton>();
                LuaImage image = btn.texture;
                image.type = Image.Type.Simple;
                UIUtils.SetAnchor(btnClose, AnchorPresets.TopRight);

                // The handle is kept in _atlasHandles so OnDestroy can release this load, even
                // when the load is still in progress.
                var handler = Addressables.LoadAssetAsync<SpriteAtlas>("common/atlas/Common/Atlas");
                _atlasHandles.Add(handler);
                if (handler.IsDone)
                {
                    var spriteAtlas = handler.Result;
                    image.sprite = spriteAtlas.GetSprite("icon_btn_close");
                }
                else
                {
                    handler.Completed += (val) =>
                    {
                        var spriteAtlas = handler.Result;
                        image.sprite = spriteAtlas.GetSprite("icon_btn_close");
                    };
                }


                UIUtils.SetPosition(btnClose, -30f, -15);
                UIUtils.SetSize(btnClose, 100, 100);
                image.SetNativeSize();
                Button button = btnClose.GetComponent<Button>();
                // Before Start, the button is left unwired here because Start adds the listener
                // when IsShowClose is true.
                if (_started && button != null)
                {
                    button.onClick.AddListener(delegate
                    {
                        OnButtonClick("OnClose");
                    });
                }
            }
            yield return null;
        }

        /// <summary>
        /// Same steps as UpdateBtnClose for BtnReturn, except that it is anchored top left at (50,
        /// -15), uses the return icon, and raises "OnReturn".
        /// </summary>
        IEnumerator UpdateBtnReturn()
        {
            Transform btnReturnTransform = transform.Find("BtnReturn");
            GameObject btnReturn = null;
            if (btnReturnTransform == null)
            {
                btnReturn = LuaImageButton.CreateGameObject("BtnReturn", transform);
            }
            else
            {
                btnReturn = btnReturnTransform.gameObject;
            }


            if (btnReturn != null)
            {
                LuaImageButton btn = btnReturn.GetComponent<LuaImageButton>();
                Image image = btn.texture;
                image.type = Image.Type.Simple;
                UIUtils.SetAnchor(btnReturn, AnchorPresets.TopLeft);

                var handler = Addressables.LoadAssetAsync<SpriteAtlas>("common/atlas/Common/Atlas");
                _atlasHandles.Add(handler);
                if (handler.IsDone)
                {
                    var spriteAtlas = handler.Result;
                    image.sprite = spriteAtlas.GetSprite("icon_btn_return");
                }
                else
                {
                    handler.Completed += (val) =>
                    {
                        var spriteAtlas = handler.Result;
                        image.sprite = spriteAtlas.GetSprite("icon_btn_return");
                    };
                }


                UIUtils.SetPosition(btnReturn, 50f, -15);
                UIUtils.SetSize(btnReturn, 100, 100);
                image.SetNativeSize();
                Button button = btnReturn.GetComponent<Button>();
                if (_started && button != null)
                {
                    button.onClick.AddListener(delegate
                    {
                        OnButtonClick("OnReturn");
                    });
                }
            }
            yield return null;
        }

        /// <summary>
        /// Works like IsShowClose for the return button. Turning it off destroys BtnReturn and
        /// detaches it at once, and turning it on reuses or creates the button.
        /// </summary>
        public bool IsShowReturn
        {
            get
            {
                return _isShowReturn;
            }
            set
            {
                if (_isShowReturn != value)
                {
                    _isShowReturn = value;
                    if (!_isShowReturn)
                    {
                        Transform btnReturn = transform.Find("BtnReturn");
                        if (btnReturn != null)
                        {
                            Destroy(btnReturn.gameObject);
                            btnReturn.SetParent(null);
                        }
                    }
                    else if (gameObject.activeInHierarchy)
                    {
                        StartCoroutine(UpdateBtnReturn());
                    }
                    else
                    {
                        UpdateBtnReturn().MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// On a change, every child of Tabs is destroyed and detached, the header's banner Image is
        /// removed immediately, and _tabs is emptied so new entries start at 0. The header is then
        /// positioned for the new type. Tabs mode gets one tab named "Tab1", Title mode gets the
        /// title "Title", and None keeps an empty header.
        /// </summary>
        public PopType type
        {
            get
            {
                return _popType;
            }
            set
            {
                if (_popType != value)
                {
                    _popType = value;
                    GameObject tabsRect = GetTabs();
                    if (tabsRect != null)
                    {
                        int tabsCount = tabsRect.transform.childCount;
                        // Destroy is deferred to the end of the frame, so the old children are also
                        // taken out of Tabs at once: a title or tab made below in the same frame
                        // must not find and reuse them.
                        for (int i = tabsCount - 1; i >= 0; i--)
                        {
                            Transform child = tabsRect.transform.GetChild(i);
                            Destroy(child.gameObject);
                            child.SetParent(null);
                        }

                        // Gone at once for the same reason, so the title setter adds a new banner.
                        Image Ligth = tabsRect.GetComponent<Image>();
                        if (Ligth != null)
                        {
                            DestroyImmediate(Ligth);
                        }
                    }

                    if (_tabs == null)
                    {
                        _tabs = new List<TabItem>();
                    }
                    else
                    {
                        // The entries are removed from the list here; only the children of Tabs
                        // were destroyed above.
                        _tabs.RemoveRange(0, _tabs.Count);
                    }
                    layoutTabContent();

                    switch (value)
                    {
                        case PopType.Tabs:
                            AddTab("Tab1", null);
                            break;
                        case PopType.Title:
                            title = "Title";
                            break;

                    }
                }
            }
        }

        public Button.ButtonClickedEvent onClick { get; set; }

        /// <summary>
        /// Read-only; CreateGameObject is the only place that sets it.
        /// </summary>
        public GameObject Content
        {
            get
            {
                return _content;
            }
        }

        /// <summary>
        /// The getter returns entry 0's name. When the list is empty, it first adds a "Title"
        /// entry. The setter acts only in Title mode. It stores the value in entry 0 and adds the
        /// banner Image to the header, loading its sprite from the atlas, when the Image is
        /// missing. It then writes the value into a child named Text, which it creates with the
        /// configured common font, size 42, centred and unwrapped, plus a shadow.
        /// </summary>
        public string title
        {
            get
            {
                if (_tabs == null)
                {
                    _tabs = new List<TabItem>();
                }

                if (_tabs.Count == 0)
                {
                    _tabs.Add(new TabItem("Title"));
                }
                return _tabs[0].name;
            }
            set
            {
                if (type == PopType.Title)
                {
                    if (_tabs == null)
                    {
                        _tabs = new List<TabItem>();
                    }
                    if (_tabs.Count == 0)
                    {
                        _tabs.Add(new TabItem(value));
                    }

                    _tabs[0].name = value;

                    GameObject tabObject = GetTabs();

                    Image Ligth = tabObject.GetComponent<Image>();
                    if (Ligth == null)
                    {
                        Ligth = tabObject.AddComponent<Image>();
                        var handler = Addressables.LoadAssetAsync<SpriteAtlas>("common/atlas/Common/Atlas");
                        _atlasHandles.Add(handler);
                        if (handler.IsDone)
                        {
                            var spriteAtlas = handler.Result;
                            Ligth.sprite = spriteAtlas.GetSprite("pop_title_light");
                        }
                        else
                        {
                            handler.Completed += (val) =>
                            {
                                var spriteAtlas = handler.Result;
                                Ligth.sprite = spriteAtlas.GetSprite("pop_title_light");
                            };
                        }
                    }

                    Transform boxText = tabObject.transform.Find("Text");
                    LanguageText text = null;
                    if (boxText == null)
                    {
                        // The object is created under the window's own name and renamed "Text" at
                        // once, so the Find above reuses it on the next call.
                        GameObject go = new GameObject(name, typeof(LanguageText));
                        go.transform.SetParent(tabObject.transform);
                        UIUtils.SetLocalPosition(go, 0f, 0f, 0f);
                        go.transform.localScale = Vector3.one;
                        go.name = "Text";

                        text = go.GetComponent<LanguageText>();
                        FontConfig uiFont = AppConfig.Instance.Font;
                        // The component's own font is kept when the config has no font or no
                        // common font.
                        if (uiFont && uiFont.common)
                        {
                            text.font = uiFont.common;
                        }
                        text.fontSize = 42;
                        text.alignment = TextAnchor.MiddleCenter;
                        text.horizontalOverflow = HorizontalWrapMode.Overflow;
                        text.verticalOverflow = VerticalWrapMode.Overflow;
                        UIUtils.AddShadow(go, 3, -3, "#000000");
                    }
                    else
                    {
                        text = boxText.gameObject.GetComponent<LanguageText>();
                    }
                    if (text != null)
                    {
                        text.text = value;
                    }
                }
            }
        }

        /// <summary>
        /// -1 means no tab is selected. That is the starting value, and RemoveTab sets it when the
        /// selected tab is removed.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Setting a new value updates every tab. For example, with three tabs, setting 1 gives tab
        /// 1 _tab_normal_sprite and shows its content, while tabs 0 and 2 get _tab_down_sprite and
        /// hidden content. The event then receives ("valueChanged", 1). Setting the current value
        /// again changes nothing and raises nothing.
        /// </summary>
        public int index
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index != value)
                {
                    _index = value;

                    if (_tabs != null)
                    {
                        for (int i = 0; i < _tabs.Count; i++)
                        {
                            TabItem item = _tabs[i];
                            LuaButton button = item.button.GetComponent<LuaButton>();
                            if (button != null)
                            {
                                item.isSelected = i == _index;

                                // While the atlas is still loading, each tab in this loop starts
                                // its own load and adds another handle. Each completion callback
                                // fills both sprites and sets its own tab from that tab's
                                // isSelected.
                                if (_tab_normal_sprite == null || _tab_down_sprite == null)
                                {
                                    var handler = Addressables.LoadAssetAsync<SpriteAtlas>("common/atlas/Common/Atlas");
                                    _atlasHandles.Add(handler);
                                    if (handler.IsDone)
                                    {
                                        var spriteAtlas = handler.Result;
                                        _tab_normal_sprite = spriteAtlas.GetSprite("tab_bg_select_0");
                                        _tab_down_sprite = spriteAtlas.GetSprite("tab_bg_select_1");
                                        button.normalSprite = item.isSelected ? _tab_normal_sprite : _tab_down_sprite;
                                    }
                                    else
                                    {
                                        handler.Completed += (val) =>
                                        {
                                            var spriteAtlas = handler.Result;
                                            _tab_normal_sprite = spriteAtlas.GetSprite("tab_bg_select_0");
                                            _tab_down_sprite = spriteAtlas.GetSprite("tab_bg_select_1");
                                            button.normalSprite = item.isSelected ? _tab_normal_sprite : _tab_down_sprite;
                                        };
                                    }
                                }
                                else
                                {
                                    button.normalSprite = item.isSelected ? _tab_normal_sprite : _tab_down_sprite;
                                }
                            }
                            if (_tabs[i].content != null)
                            {
                                _tabs[i].content.SetActive(i == _index);
                            }
                        }
                    }

                    if (_OnPopEvent != null)
                    {
                        _OnPopEvent.Invoke("valueChanged", _index);
                    }
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine on the first frame. In Tabs mode, it pairs each existing child of
        /// Tabs with the _tabs entry at the same position, adds a click listener that selects the
        /// entry, and then selects tab 0, which raises the change event unless 0 was already
        /// selected.
        /// </summary>
        protected IEnumerator Start()
        {
            if (type == PopType.Tabs && _tabs.Count > 0)
            {
                GameObject tabsRect = GetTabs();
                if (tabsRect != null)
                {
                    int tabsCount = tabsRect.transform.childCount;
                    for (int i = 0; i < tabsCount; i++)
                    {
                        TabItem item = _tabs[i];
                        if (item != null)
                        {
                            var transform = tabsRect.transform.GetChild(i);
                            if (transform != null)
                            {
                                GameObject buttonObject = transform.gameObject;
                                if (buttonObject != null)
                                {
                                    item.button = buttonObject;
                                    LuaButton luaButton = item.button.GetComponent<LuaButton>();
                                    if (luaButton != null)
                                    {
                                        luaButton.AddEventListener("OnClick", delegate
                                        {
                                            // The position is looked up at click time, so the
                                            // listener still selects the right tab after earlier
                                            // tabs are removed.
                                            int index = _tabs.IndexOf(item);
                                            OnTabClick(index);
                                        });

                                    }
                                }
                            }
                        }
                    }

                    index = 0;
                }
            }

            // Start wires the buttons that exist when it runs; UpdateBtnClose and UpdateBtnReturn
            // wire those shown later.
            if (IsShowClose)
            {
                GameObject btnClose = UIUtils.Find(transform, "BtnClose");
                if (btnClose != null)
                {
                    Button button = btnClose.GetComponent<Button>();
                    if (button != null)
                    {
                        button.onClick.AddListener(delegate
                        {
                            OnButtonClick("OnClose");
                        });
                    }
                }
            }

            if (IsShowReturn)
            {
                GameObject btnReturn = UIUtils.Find(transform, "BtnReturn");
                if (btnReturn != null)
                {
                    Button button = btnReturn.GetComponent<Button>();
                    if (button != null)
                    {
                        button.onClick.AddListener(delegate
                        {
                            OnButtonClick("OnReturn");
                        });
                    }
                }
            }
            // From here on, UpdateBtnClose and UpdateBtnReturn add the click listeners themselves.
            _started = true;

            yield return null;
        }

        /// <summary>
        /// Releases every atlas load the window started, including repeated loads of the same
        /// atlas.
        /// </summary>
        void OnDestroy()
        {
            foreach (var handler in _atlasHandles)
            {
                Addressables.Release(handler);
            }
        }

        /// <summary>
        /// Used by the close and return buttons; the number passed is always 0.
        /// </summary>
        void OnButtonClick(string action)
        {
            if (_OnPopEvent != null)
            {
                _OnPopEvent.Invoke(action, 0);
            }
        }

        /// <summary>
        /// Raises the same ("OnClose", 0) notification as the close button, so Lua can close the
        /// window from code.
        /// </summary>
        public void Close()
        {
            if (_OnPopEvent != null)
            {
                _OnPopEvent.Invoke("OnClose", 0);
            }
        }

        /// <summary>
        /// Title mode centres the header at the top, 15 units down. Tabs mode puts it at the top
        /// left at (130, -12). Any other type leaves the header where it is.
        /// </summary>
        void layoutTabContent()
        {
            GameObject tabsRect = GetTabs();
            if (tabsRect != null)
            {
                switch (type)
                {
                    case PopType.Title:
                        UIUtils.SetAnchor(tabsRect, AnchorPresets.TopCenter);
                        if (tabsRect.GetComponent<RectTransform>() != null)
                        {
                            UIUtils.SetPosition(tabsRect, 0f, -15f);
                        }
                        break;
                    case PopType.Tabs:
                        UIUtils.SetAnchor(tabsRect, AnchorPresets.TopLeft);
                        UIUtils.SetPosition(tabsRect, 130f, -12f);
                        break;
                }
            }

        }

        /// <summary>
        /// Routes every tab click through the index setter, so a click on the selected tab does
        /// nothing.
        /// </summary>
        void OnTabClick(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Returns -1 and logs an error unless the window is in Tabs mode. The tab is always
        /// appended. For example, with two tabs the new tab gets index 2.
        /// </summary>
        public int AddTab(string name, GameObject gameObject)
        {
            if (type != PopType.Tabs)
            {
                ZLog.Error("PopupWindow type is not PopType.Tabs!");
                return -1;
            }

            TabItem tabItem = new TabItem(name);
            tabItem.content = gameObject;
            CreateTabButton(tabItem);
            // Shown only when it is the selected tab, as the index setter does.
            if (gameObject != null)
            {
                gameObject.SetActive(_tabs.Count - 1 == _index);
            }
            // Returns the new tab's index, or -1 when the window is not in Tabs mode.
            return _tabs.Count - 1;
        }

        /// <summary>
        /// Walks backwards, so removing one entry does not skip the next one. Every tab whose name
        /// matches is removed.
        /// </summary>
        public void RemoveTab(string name)
        {
            if (_tabs != null && _tabs.Count > 0)
            {
                for (int i = _tabs.Count - 1; i >= 0; i--)
                {
                    TabItem tabItem = _tabs[i];
                    if (tabItem != null)
                    {
                        if (tabItem.name == name)
                        {
                            RemoveTab(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default of -1 means the last tab. An index out of range changes nothing. The tab's
        /// button and content objects are destroyed. For example, with _index at 2, removing tab 0
        /// moves it to 1, while removing tab 2 sets it to -1. Sprites and content of the remaining
        /// tabs are left as they are, and no change event is raised.
        /// </summary>
        public void RemoveTab(int index = -1)
        {
            if (index == -1)
            {
                index = _tabs.Count - 1;
            }

            if (index >= 0 && index < _tabs.Count)
            {
                TabItem tabItem = _tabs[index];
                if (tabItem != null)
                {
                    if (tabItem.button != null)
                    {
                        Destroy(tabItem.button);
                        tabItem.button = null;
                    }
                    if (tabItem.content != null)
                    {
                        Destroy(tabItem.content);
                        tabItem.content = null;
                    }
                }

                _tabs.RemoveAt(index);
                // The selection stays with its tab; with the selected tab gone none is selected,
                // so a click on any tab selects it.
                if (index < _index)
                {
                    _index--;
                }
                else if (index == _index)
                {
                    _index = -1;
                }
            }
        }

        /// <summary>
        /// Copies the entry's current name onto its button label. Use it after renaming a TabItem
        /// directly, because nothing else refreshes the label.
        /// </summary>
        public void UpdateTab(int index)
        {
            if (index >= 0 && index < _tabs.Count)
            {
                TabItem tabItem = _tabs[index];
                if (tabItem != null)
                {
                    if (tabItem.button != null)
                    {
                        LuaButton button = tabItem.button.GetComponent<LuaButton>();
                        if (button != null)
                        {
                            button.label = tabItem.name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a 260 by 104 button under Tabs with font size 38 and appends the item to _tabs.
        /// The index argument only names an unnamed item and decides its first sprite; for example,
        /// an unnamed third tab becomes "Tab_2". The item at position 0 starts with the selected
        /// sprite whatever _index holds.
        /// </summary>
        private void CreateTabButton(TabItem item, int index = -1)
        {
            if (index == -1)
            {
                index = _tabs.Count;
            }
            if (item.name == null || item.name == "")
            {
                item.name = "Tab_" + index;
            }

            GameObject buttonObject = LuaButton.CreateGameObject(item.name, GetTabs().transform);
            LuaButton button = buttonObject.GetComponent<LuaButton>();
            button.transition = Selectable.Transition.None;

            item.isSelected = (index == 0);
            if (_tab_normal_sprite == null || _tab_down_sprite == null)
            {
                var handler = Addressables.LoadAssetAsync<SpriteAtlas>("common/atlas/Common/Atlas");
                _atlasHandles.Add(handler);
                if (handler.IsDone)
                {
                    var spriteAtlas = handler.Result;
                    _tab_normal_sprite = spriteAtlas.GetSprite("tab_bg_select_0");
                    _tab_down_sprite = spriteAtlas.GetSprite("tab_bg_select_1");
                    button.normalSprite = item.isSelected ? _tab_normal_sprite : _tab_down_sprite;
                }
                else
                {
                    handler.Completed += (val) =>
                    {
                        var spriteAtlas = handler.Result;
                        _tab_normal_sprite = spriteAtlas.GetSprite("tab_bg_select_0");
                        _tab_down_sprite = spriteAtlas.GetSprite("tab_bg_select_1");
                        button.normalSprite = item.isSelected ? _tab_normal_sprite : _tab_down_sprite;
                    };
                }
            }
            else
            {
                button.normalSprite = item.isSelected ? _tab_normal_sprite : _tab_down_sprite;
            }

            var text = button.text;
            if (text != null)
            {
                UIUtils.AddShadow(text.gameObject, 3f, -3f, "#000000");
            }

            // The position is found at click time, so the listener still points at the right tab
            // after earlier tabs are removed.
            button.AddEventListener("OnClick", delegate
            {
                int index = _tabs.IndexOf(item);
                OnTabClick(index);
            });
            UIUtils.SetSize(buttonObject, 260, 104);
            button.fontSize = 38;
            button.label = item.name;
            item.button = buttonObject;
            _tabs.Add(item);
        }

        /// <summary>
        /// Finds a child named Tabs or builds one that fits its children's preferred size and lays
        /// them out in a centred horizontal row. Sibling index 0 puts the header first among the
        /// window's children, so Unity draws the other children after it. That index is set only
        /// when the cache is empty.
        /// </summary>
        private GameObject GetTabs()
        {
            if (_tabsContent == null)
            {
                Transform transform = this.transform.Find("Tabs");
                if (transform != null)
                {
                    _tabsContent = transform.gameObject;
                }
                else
                {
                    _tabsContent = new GameObject("Tabs");
                    UIUtils.SetParent(_tabsContent.transform, this.transform);

                    if (_tabsContent.GetComponent<ContentSizeFitter>() == null)
                    {
                        ContentSizeFitter contentSizeFitter = _tabsContent.AddComponent<ContentSizeFitter>();
                        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                    }

                    if (_tabsContent.GetComponent<AutoHorizontalLayoutGroup>() == null)
                    {
                        _tabsContent.AddComponent<AutoHorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
                    }
                }
                UIUtils.SetSiblingIndex(_tabsContent, 0);
            }
            return _tabsContent;
        }
    }
}
