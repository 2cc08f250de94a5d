/*
 * Connects a GameObject to a Lua table. Awake loads the script named by LuaFileName through
 * XLuaManager, subscribes to each configured UI component event, and then starts the OnAwake
 * coroutine. UI callbacks, 2D collisions and triggers, and mouse presses each become a call to a
 * function looked up by name in the shared _luaInstance table, with that table passed first as
 * self. BindLua replaces the table and pushes the serialized binds into it, handing child tables
 * their GameObjects through Lua's BindGameObject. While _luaInstance is null every dispatch is
 * skipped, and OnDestroy runs Lua's teardown before clearing the table.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Calveno.Event;
using Calveno.Lua;
using XLua;

namespace Calveno.UI
{
    /// <summary>
    /// LuaMonoBehaviour 是 Lua 和 MonoBehaviour 的粘合類, 在每個GameObject上動態添加此mono
    /// 可以讀取lua中的數據或者傳遞給lua
    /// </summary>
    [LuaCallCSharp(XLua.GenFlag.No)]
    public class LuaMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// lua 腳本
        /// </summary>
        public string LuaFileName;
        /// <summary>
        /// table
        /// </summary>
        [SerializeField]
        internal List<Injection> binds;

        /// <summary>
        /// Each entry pairs a component with an EventType and a tag. Awake subscribes to each entry
        /// once, and Lua receives the tag to tell the sources apart. Null entries, or entries
        /// without a component, are logged and skipped.
        /// </summary>
        [SerializeField]
        internal List<EventComponent> events;

        /// <summary>
        /// lua腳本之實現
        /// </summary>
        protected LuaTable _luaInstance;

        /// <summary>
        /// 碰撞
        /// </summary>
        private LuaOnCollisionEnter2DDelegate _onCollisionEnter2DDelegate;

        /// <summary>
        /// 觸發
        /// </summary>
        private LuaOnTriggerEnter2DDelegate _onTriggerEnter2DDelegate;

        /// <summary>
        /// 鼠標監聽
        /// </summary>
        private LuaOnMouseActionDelegate _onMouseActionDelegate;

        /// <summary>
        /// 創建一個 GameObject
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static GameObject CreateGameObject(string name, Transform parent = null)
        {
            // The constructor adds LuaMonoBehaviour and runs its Awake before any LuaFileName can
            // be set, so no script loads here. Lua has to be attached afterwards with
            // LoadLuaScript or BindLua.
            GameObject go = new GameObject(name, new Type[] { typeof(RectTransform), typeof(LuaMonoBehaviour) });            
            UIUtils.SetAnchor(go, AnchorPresets.StretchAll, true);
            // Without a parent the new object stays at the scene root.
            if (parent != null)
            {
                UIUtils.SetParent(go.transform, parent);
            }
            return go;
        }
        /// <summary>
        /// lua的物件，對應 Lua 中 CS 的接口
        /// </summary>
        /// <returns></returns>
        public LuaTable luaInstance => _luaInstance;

        //Unity函數

        protected virtual void Awake()//Lua執行之前調用
        {
            #region 第零部分，lua模塊優先啟動
            //第零部分，lua模塊優先啟動
            if (this.LuaFileName != null && this.LuaFileName.Length > 0)
            {
                // The script loads first, so the Lua table and its BindGameObject setup exist
                // before events are wired and before OnAwake starts.
                this.LoadLuaScript(this.LuaFileName);
            }
            #endregion

            #region 第一部分
            //綁定事件
            if (this.events != null && this.events.Count > 0)
            {
                // An event type the switch below does not handle gets no subscription and no log.
                for (int i = 0; i < this.events.Count; i++)
                {
                    // item is declared inside the loop body, so each listener closure captures its
                    // own entry and reports that entry's tag, not the last one's.
                    var item = this.events[i];
                    if (item == null || item.component == null)
                    {
                        ZLog.Error(this.name + " : 绑定Event失败:" + i);
                        continue;
                    }
                    // Each case casts the component to the type its EventType expects. A component
                    // of another type casts to null and only logs an error, so the mismatch
                    // surfaces at Awake and not when the event would fire.
                    EventType type = item.type;
                    switch (type)
                    {
                        case EventType.Click://單按
                            Button btn = item.component as Button;
                            if(btn != null)
                            {
                                // The listener checks btn and its gameObject again with Unity's
                                // overloaded null test, which is false once the Button has been
                                // destroyed, before building anything.
                                btn.onClick.AddListener(delegate ()
                                {
                                    if (btn != null && btn.gameObject != null)
                                    {
                                        // A click is forwarded only if more than 500 units of
                                        // DateTimeUtil.longStamp have passed since
                                        // SystemUtil.UIMutex. With UIMutex at 10000, a stamp of
                                        // 10600 gives 600 and passes, while 10300 gives 300 and is
                                        // only logged. This handler reads UIMutex but never
                                        // updates it.
                                        if (DateTimeUtil.longStamp - SystemUtil.UIMutex > 500)
                                        {
                                            ClickInfo info = new ClickInfo();
                                            // pos is the mouse position converted into world
                                            // coordinates by Camera.main, so a main camera must
                                            // exist when the click arrives.
                                            info.pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                                            // target is always the Button's own object.
                                            // currentTarget can be a different, frontmost object
                                            // found by the raycast at the pointer.
                                            info.target = btn.gameObject;
                                            // The current target comes from a UI raycast at the
                                            // first touch, or at the mouse position without one.
                                            info.currentTarget = this.GetCurrentTarget();
                                            // Clicks end in OnButtonClick, which hands the tag and
                                            // ClickInfo to Lua's InComponentClick.
                                            this.OnButtonClick(item.tag, info);
                                        }
                                        else
                                            ZLog.Info($"Operation too frequently! {SystemUtil.UIMutex}, {DateTimeUtil.longStamp - SystemUtil.UIMutex}");

                                    }
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 Button component");                            
                            break;
                        case EventType.DoubleClick://雙擊
                            // Double clicks skip the throttle above. Their currentTarget is the
                            // EventSystem's selected object, not a raycast hit.
                            DoubleClickController btnDouble = item.component as DoubleClickController;
                            if (btnDouble != null)
                            {
                                btnDouble.onDoubleClickEvent.AddListener(delegate ()
                                {
                                    if (btnDouble != null && btnDouble.gameObject != null)
                                    {
                                        ClickInfo info = new ClickInfo();
                                        info.pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                                        // isDouble lets the shared InComponentClick handler tell
                                        // this from a single click that has the same tag.
                                        info.isDouble = true;
                                        info.target = btnDouble.gameObject;
                                        info.currentTarget = EventSystem.current.currentSelectedGameObject;
                                        this.OnButtonClick(item.tag, info);
                                    }
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 Button component");
                           
                            break;
                        case EventType.LongPress://長按
                            LongPressController btnL = item.component as LongPressController;
                            if (btnL != null)
                            {
                                // Every state change of the press is reported with its duration.
                                // There is no destroyed-object check here, and target stays unset
                                // while the pressed object goes in currentTarget.
                                btnL.onControllerEvent.AddListener(delegate (string state, float duration) {
                                    ClickInfo info = new ClickInfo();
                                    info.pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                                    info.isLongPress = true;
                                    info.state = state;
                                    info.duration = duration;
                                    info.currentTarget = btnL.gameObject;
                                    this.OnButtonClick(item.tag, info);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 Button component");
                            break;                            
                        case EventType.Gestures:
                            GesturesController btnG = item.component as GesturesController;
                            if (btnG != null)
                            {
                                // Gestures carry no position or target. The distance is passed in
                                // the duration field, and state names the gesture phase reported
                                // by the controller.
                                btnG.onGesturesEvent.AddListener(delegate (string state, float distance)
                                {
                                    ClickInfo info = new ClickInfo();
                                    info.state = state;
                                    info.duration = distance;
                                    this.OnButtonClick(item.tag, info);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 Button component");
                            break;
                        case EventType.Toggle:
                            Toggle tg = item.component as Toggle;
                            if(tg != null)
                            {
                                tg.onValueChanged.AddListener(delegate (bool value)
                                {

                                    // Value events go to InComponentChangeValue instead of
                                    // InComponentClick, with the new bool boxed as object.
                                    this.LuaComponentChangeValue(item.tag, value, tg.gameObject);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 Toggle component");

                            break;
                        case EventType.ToggleGroup://toggle group
                            LuaToggleGroup tGroup = item.component as LuaToggleGroup;
                            if(tGroup != null)
                            {
                                tGroup.onValueChanged.AddListener(delegate (string action, object value)
                                {
                                    // The group's action string is dropped, so Lua sees only the
                                    // entry's tag and the value.
                                    this.LuaComponentChangeValue(item.tag, value, tGroup.gameObject);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 LuaToggleGroup component");

                            break;
                        case EventType.Slider:
                            Slider slider = item.component as Slider;
                            if (slider != null)
                            {
                                slider.onValueChanged.AddListener(delegate (float value)
                                {
                                    // The slider's float arrives in Lua boxed, together with the
                                    // slider's GameObject as the target.
                                    this.LuaComponentChangeValue(item.tag, value, slider.gameObject);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 LuaToggleGroup component");
                            break;
                        case EventType.PopWindow:
                            LuaPopWindow window = item.component as LuaPopWindow;
                            if (window != null)
                            {
                                window.onValueChanged.AddListener(delegate (string action, object value)
                                {
                                    // Here the window's action string, not the entry's tag, is
                                    // sent as the tag, so Lua tells the window's actions apart by
                                    // that string.
                                    this.LuaComponentChangeValue(action, value , window.gameObject);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 LuaPopWindow component");
                            break;
                        case EventType.InputField:
                            InputField inputs = item.component as InputField;
                            if (inputs != null)
                            {
                                inputs.onValueChanged.AddListener((string value) => {
                                    // Fires on every edit of the text, not only when editing ends,
                                    // so Lua receives each intermediate string.
                                    this.LuaComponentChangeValue(item.tag, value, inputs.gameObject);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 InputField");
                            break;
                        case EventType.Trigger:
                            ButtonTriggerController btnTrigger = item.component as ButtonTriggerController;
                            if (btnTrigger != null)
                            {
                                btnTrigger.onTriggerEvent.AddListener((string state, float duration) =>
                                {
                                    ClickInfo info = new ClickInfo();
                                    info.pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                                    // Trigger is the only handler that also records posMouse, the
                                    // raw screen-space mouse position next to the world-space pos.
                                    info.posMouse = Input.mousePosition;
                                    info.state = state;
                                    info.duration = duration;
                                    info.currentTarget = EventSystem.current.currentSelectedGameObject;
                                    this.OnButtonClick(item.tag, info);

                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 Button component");
                            break;
                        case EventType.InputKey:
                            InputKeyController inputKey = item.component as InputKeyController;
                            if(inputKey != null)
                            {
                                // Key events use their own InputKeyInfo payload and go to
                                // InComponentInputKey rather than the click path.
                                inputKey.onControllerEvent.AddListener((bool isDown, int keyCode) =>
                                {
                                    InputKeyInfo info = new InputKeyInfo();
                                    info.isDown = isDown;
                                    info.keyCode = keyCode;
                                    this.OnInputKeyEvent(item.tag, info);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 InputKeyController");
                            break;
                        case EventType.DropDown:
                            LuaDropdown dropdown = item.component as LuaDropdown;
                            if(dropdown != null)
                            {
                                dropdown.onValueChanged.AddListener((int value) =>
                                {
                                    // The selected index is boxed and forwarded like the other
                                    // value events.
                                    this.LuaComponentChangeValue(item.tag, value, dropdown.gameObject);
                                });
                            }
                            else
                                ZLog.Error("绑定Event失败, 不存在 LuaDropdown");
                            break;
                    }
                }
            }
            #endregion
            #region 第二部分
            //綁定元件之後
            this.StartCoroutine(this.OnAwake());
            #endregion
        }


        /// <summary>
        /// 获取当前点击目标
        /// </summary>
        /// <returns></returns>
        private GameObject GetCurrentTarget()
        {
            // Only the first touch is used; with no touch the ray starts at the mouse position.
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            // Each axis is taken separately from the same source, either touch 0 when any touch
            // exists or the mouse.
            eventData.position = new Vector2((Input.touchCount > 0 ? Input.GetTouch(0).position.x : Input.mousePosition.x), (Input.touchCount > 0 ? Input.GetTouch(0).position.y : Input.mousePosition.y));
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            // RaycastAll queries every raycaster known to the EventSystem and sorts the hits, so
            // index 0 is the frontmost object under the point.
            EventSystem.current.RaycastAll(eventData, raycastResults);

            if (raycastResults.Count > 0)
            {
                return raycastResults[0].gameObject;
            }
            // Null is returned when the point hits no UI raycast target.
            return null;
        }


        /// <summary>
        /// 在Awake之後執行
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerator OnAwake()
        {
            // Ends at once. Subclasses override it for work that must follow event binding, and
            // StartCoroutine runs it up to its first yield while Awake is still running.
            yield break;
        }

        //Level - 1
        #region LUA 相關
        /// <summary>
        /// 從文件中讀取 Lua
        /// </summary>
        /// <param name="luaFileName"></param>
        public virtual void LoadLuaScript(string luaFileName)
        {
            if (luaFileName != null && luaFileName.Length > 0)
            {
                // The result is stored even when it is null, which overwrites any earlier table
                // and leaves every dispatcher doing nothing.
                this._luaInstance = MonoSingleton<XLuaManager>.Instance.CreateLuaClass(luaFileName);
                if (this._luaInstance != null)
                {
                    // BindGameObject is optional in the script. When present it is called as a
                    // method, with the table as self, and receives this component's GameObject.
                    LuaBindGameObjectDelegate bindObjs = this._luaInstance.Get<LuaBindGameObjectDelegate>("BindGameObject");
                    if (bindObjs != null)
                    {
                        bindObjs(this._luaInstance, this.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// 將傳進來的LuaTable綁定到luaInstance
        /// </summary>
        /// <param name="table"></param>
        public virtual void BindLua(LuaTable table)
        {
            // The table is replaced even when null, which turns off all Lua dispatch for this
            // component. Binds are pushed only into a non-null table.
            this._luaInstance = table;
            if (this._luaInstance != null && this.binds != null && this.binds.Count > 0)
            {
                // Binds are applied in list order, so a later entry that sets the same name
                // overwrites an earlier one in the Lua table.
                for (int i = 0, cnt = this.binds.Count; i < cnt; i++)
                {
                    var item = this.binds[i];
                    if(item != null)
                    {

                        switch (item.type)
                        {
                            // The Lua side must already hold a table under the GameObject's name.
                            // This code never creates that table, and only logs when it is
                            // missing.
                            case BindType.GameObject:
                                //綁定
                                if (item.go != null)
                                {
                                    LuaTable ltable;
                                    this._luaInstance.Get<string, LuaTable>(item.go.name, out ltable);
                                    if (ltable != null)
                                    {
                                        // A LuaMonoBehaviour is added when missing, but the table
                                        // reaches the child only through Lua's BindGameObject, not
                                        // through the child's BindLua.
                                        if (item.go.GetComponent<LuaMonoBehaviour>() == null)
                                        {
                                            item.go.AddComponent<LuaMonoBehaviour>();
                                        }
                                        LuaBindGameObjectDelegate bindObjs = ltable.Get<LuaBindGameObjectDelegate>("BindGameObject");
                                        if (bindObjs != null)
                                        {
                                            bindObjs(ltable, item.go);
                                        }
                                    }
                                    else
                                        ZLog.Error(string.Format("{0}: Lua端尚未定義 [{1}] 變量", this.name, item.go.name));
                                }
                                else
                                    ZLog.Error(string.Format("CS 尚未绑定有效值"));
                                break;
                            case BindType.List_GameObject:
                                // An unnamed entry is skipped alone; the binds after it still run.
                                if(item.name == null || item.name.Length == 0)
                                {
                                    ZLog.Error(string.Format("数组绑定名称尚未填写!"));
                                    continue;
                                }
                                // A null or empty list is skipped and leaves the Lua field as it
                                // was.
                                if(item.list != null && item.list.Count > 0)
                                {
                                    LuaTable tableList;
                                    this._luaInstance.Get<string, LuaTable>(item.name, out tableList);
                                    // If Lua has no table under item.name, the whole C# list is
                                    // stored there as a List<GameObject>.
                                    if(tableList != null)
                                    {
                                        for (int j = 0; j< item.list.Count; j++)
                                        {
                                            var value = item.list[j];
                                            LuaTable ltable;

                                            // Lua arrays start at 1, so element j maps to slot
                                            // j+1. For three objects where only slot 1 holds a
                                            // table, object 0 is bound through that table's
                                            // BindGameObject and objects 1 and 2 are written
                                            // directly into slots 2 and 3.
                                            tableList.Get<int, LuaTable>(j+1, out ltable);
                                            if (ltable != null)
                                            {
                                                if (value.GetComponent<LuaMonoBehaviour>() == null)
                                                {
                                                    value.AddComponent<LuaMonoBehaviour>();
                                                }
                                                LuaBindGameObjectDelegate bindObjs = ltable.Get<LuaBindGameObjectDelegate>("BindGameObject");
                                                if (bindObjs != null)
                                                {
                                                    bindObjs(ltable, value);
                                                }
                                            }
                                            else
                                                tableList.Set<int, GameObject>(j+1, value);
                                        }
                                    }
                                    else
                                        this._luaInstance.Set<string, List<GameObject>>(item.name, item.list);
                                }
                                
                                
                                break;
                            case BindType.Spine:
                                if (item.name == null || item.name.Length == 0)
                                {
                                    ZLog.Error(string.Format("数组绑定名称尚未填写!"));
                                    continue;
                                }
                                // With isList the whole vals list is stored. Otherwise only
                                // vals[0] is set and any further entries are ignored.
                                if(this._luaInstance != null && item.vals != null && item.vals.Count > 0)
                                {
                                    if (item.isList)
                                        this._luaInstance.Set<string, List<UnityEngine.Object>>(item.name, item.vals);
                                    else
                                        this._luaInstance.Set(item.name, item.vals[0]);
                                }
                                break;
                            // String binds follow the same skip rule for a missing name as the
                            // list case.
                            case BindType.String:
                                if (item.name == null || item.name.Length == 0)
                                {
                                    ZLog.Error(string.Format("数组绑定名称尚未填写!"));
                                    continue;
                                }
                                // A null szVal leaves any existing Lua value under that name
                                // unchanged.
                                if (this._luaInstance != null && item.szVal != null)
                                {
                                    this._luaInstance.Set(item.name, item.szVal);
                                }
                                break;
                            default:
                                // Any other bind type stores item.list under its name, even when
                                // that list is null or empty.
                                if (item.name == null || item.name.Length == 0)
                                {
                                    ZLog.Error(string.Format("数组绑定名称尚未填写!"));
                                    continue;
                                }
                                if (this._luaInstance != null)
                                {
                                    this._luaInstance.Set(item.name, item.list);
                                }
                                break;
                        }
                    }
                }
            }
        }

        #endregion


        protected virtual void Start()//Lua執行之後調用
        {
            // Start only launches OnStart. Because it runs after Awake, overrides see the script
            // loaded and the events bound.
            this.StartCoroutine(this.OnStart());
        }


        /// <summary>
        /// 在Start之後執行
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerator OnStart()
        {
            // Ends at once; subclasses override it for work that runs after Start.
            yield break;
        }

        //Level - 2
        #region Lua self 交互

        /// <summary>
        /// 組件點擊回調, 當OnInspectorGUI方法設置Lua組件點擊的事件需要在子類重寫調用
        /// </summary>
        /// <param name="tag"></param>
        public virtual void LuaComponentClick(string tag)
        {
            // This entry point fills only pos, leaving target and currentTarget unset. It skips
            // the click throttle used by Button listeners.
            ClickInfo info = new ClickInfo();
            info.pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            this.OnButtonClick(tag, info);
        }

        /// <summary>
        /// 調用lua腳本方法
        /// </summary>
        /// <param name="fun"></param>
        /// <param name="value"></param>
        public void CallLuaFunction(string fun, string value)
        {
            if (this._luaInstance != null)
            {
                // fun is a Lua field name. When the table or the function is missing nothing
                // happens; otherwise the function receives the table as self and value as its only
                // argument.
                LuaCallFunctionDelegate func = this._luaInstance.Get<LuaCallFunctionDelegate>(fun);
                if (func != null)
                {
                    func(this._luaInstance, value);
                }
            }
        }

        /// <summary>
        /// 組件數值改變, 當OnInspectorGUI方法設置Lua組件點擊的事件需要在子類重寫調用
        /// </summary>
        /// <param name="tag"></param>
        protected virtual void LuaComponentChangeValue(string tag, object value, GameObject currentTarget)
        {
            if (this._luaInstance != null)
            {
                // The function is looked up on every call, not cached, so a replacement assigned
                // on the Lua table takes effect on the next change.
                LuaComponentChangeValueDelegate func = this._luaInstance.Get<LuaComponentChangeValueDelegate>("InComponentChangeValue");
                if (func != null)
                {
                    func(this._luaInstance, tag, value, currentTarget);
                }
            }
        }

        /// <summary>
        /// 按鈕回調
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="info"></param>
        protected virtual void OnButtonClick(string tag, ClickInfo info)
        {
            if (this._luaInstance != null)
            {
                // Every click-like event ends here, including clicks, double clicks, long presses,
                // gestures and triggers. Lua's InComponentClick receives self, the tag and the
                // ClickInfo.
                LuaComponentClickDelegate func = this._luaInstance.Get<LuaComponentClickDelegate>("InComponentClick");
                if (func != null)
                {
                    func(this._luaInstance, tag, info);
                }
            }
        }

        /// <summary>
        /// 键盘输入回调
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="info"></param>
        protected virtual void OnInputKeyEvent(string tag, InputKeyInfo info)
        {
            if (this._luaInstance != null)
            {
                // Like the other dispatchers, the function is looked up on every call and skipped
                // when absent.
                LuaComponentInputKeyDelegate func = this._luaInstance.Get<LuaComponentInputKeyDelegate>("InComponentInputKey");
                if (func != null)
                {
                    func(this._luaInstance, tag, info);
                }
            }
        }

        #endregion


        protected virtual void OnDestroy()
        {
            if (this._luaInstance != null)
            {
                // The Lua teardown runs only while IsRealState holds, but the reference is cleared
                // either way.
                if (this._luaInstance.IsRealState)
                {
                    // OnMonoDestroy is preferred. OnDestroy is the fallback when the table has no
                    // OnMonoDestroy function, so at most one of them runs.
                    LuaDestroyDelegate action = this._luaInstance.Get<LuaDestroyDelegate>("OnMonoDestroy");
                    if (action == null)
                    {
                        action = this._luaInstance.Get<LuaDestroyDelegate>("OnDestroy");
                    }
                    if (action != null)
                    {
                        action(this._luaInstance);
                    }
                }

                // Once the table is cleared, any collision, mouse or UI callback that still
                // arrives returns without touching Lua.
                this._luaInstance = null;
            }
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        protected virtual void OnApplicationQuit()
        {
        }
        #region 监听碰撞(rigidbody)事件
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (this._luaInstance != null)
            {
                // The delegate is fetched on the first collision and reused after that. If Lua
                // lacks the function, the lookup is tried again on each later collision.
                if (this._onCollisionEnter2DDelegate == null)
                {
                    this._onCollisionEnter2DDelegate = this._luaInstance.Get<LuaOnCollisionEnter2DDelegate>("OnCollisionEnter2D");
                }
                if (this._onCollisionEnter2DDelegate != null)
                {
                    this._onCollisionEnter2DDelegate(this._luaInstance, collision);
                }
            }
        }
        #endregion

        #region 监听碰撞(collider)事件
        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (this._luaInstance != null)
            {
                if (this._onTriggerEnter2DDelegate == null)
                {
                    // Same lazy caching as the collision handler, with a separate field for the
                    // trigger function.
                    this._onTriggerEnter2DDelegate = this._luaInstance.Get<LuaOnTriggerEnter2DDelegate>("OnTriggerEnter2D");
                }
                if (this._onTriggerEnter2DDelegate != null)
                {
                    this._onTriggerEnter2DDelegate(this._luaInstance, collider);
                }
            }
        }
        #endregion

        #region 鼠标点击事件
        /// <summary>
        /// 鼠标按下
        /// </summary>
        private void OnMouseDown()
        {
            if (this._luaInstance != null)
            {
                if (this._onMouseActionDelegate == null)
                {
                    // OnMouseDown and OnMouseUp share one cached OnMouseAction delegate; whichever
                    // fires first fetches it.
                    this._onMouseActionDelegate = this._luaInstance.Get<LuaOnMouseActionDelegate>("OnMouseAction");
                }
                if (this._onMouseActionDelegate != null)
                {
                    // 1 marks a press here; OnMouseUp sends 2 for a release through the same
                    // function.
                    this._onMouseActionDelegate(this._luaInstance, 1);
                }
            }
        }

        /// <summary>
        /// 鼠标松開
        /// </summary>
        private void OnMouseUp()
        {
            if (this._luaInstance != null)
            {
                if (this._onMouseActionDelegate == null)
                {
                    this._onMouseActionDelegate = this._luaInstance.Get<LuaOnMouseActionDelegate>("OnMouseAction");
                }
                if (this._onMouseActionDelegate != null)
                {
                    // 2 marks a release, so a full click reaches Lua as 1 followed by 2.
                    this._onMouseActionDelegate(this._luaInstance, 2);
                }
            }
        }
        #endregion
    }
}
