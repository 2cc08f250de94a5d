/*
 * Shows modal pop-up windows under one shared pop layer of the current scene and keeps a static
 * list of them for lookup and removal. Each Show overload builds a stretched holder object
 * carrying a PopUpManager, optionally masks it, then calls a matching Popup overload and adds the
 * holder to the list. Windows loaded by path arrive asynchronously: Popup(string) starts an
 * Addressables instantiation whose completion calls Popup(GameObject), which names the holder and
 * wires the content's close event back to Hide. Hide and RemoveAll take entries out of the list
 * and destroy the holder, and OnDestroy hands the content back to Addressables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Events;

namespace Calveno.UI
{
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    public class PopUpManager : LuaMonoBehaviour
    {

        /// <summary>
        /// Cached pop layer shared by all windows; GetPopLayer fills it on first use once a current
        /// scene exists.
        /// </summary>
        private static LuaLayer _popLayer;

        /// <summary>
        /// Open windows in the order they were shown; lookups walk it from the end so the newest
        /// match wins, and entries whose object is gone are pruned on the way.
        /// </summary>
        static List<PopUpManager> _list = new List<PopUpManager>();

        private GameObject _popGO;
		/// <summary>
		/// 窗口的显示序列
		/// </summary>
		public int siblingIndex = 0;

		/// <summary>
		/// 当前窗口是否已经弹出
		/// </summary>
		public bool isPoped = false;


        /// <summary>
        /// When false, doHideAll(false) leaves this window hidden instead of reactivating it.
        /// </summary>
        private bool _canActive = true;
        public bool canActive
        {
            get
            {
                return _canActive;
            }
            set
            {
                this._canActive = value;
            }
        }

        /// <summary>
        /// Returns null while no current scene exists and tries again on the next call; once set,
        /// the same layer is reused, created with the name "PopLayer" and the value 29000 passed to
        /// AddLayer.
        /// </summary>
        private static LuaLayer GetPopLayer() {
            if (_popLayer == null) {
                LuaSceneBehaviour mainBehaviour = LuaSceneBehaviour.current;
                if (mainBehaviour != null) {
                    _popLayer = mainBehaviour.AddLayer("PopLayer", 29000);
                }
            }
            return _popLayer;
        }

        public static void ShowMask(GameObject go) {
            // The image fills the stretched holder, so with raycastTarget on it catches clicks
            // meant for what lies beneath; the colour is black at alpha 120 of 255.
            var image = go.AddComponent<Image>();
            image.color = new Color32(0x00, 0x00, 0x00,120);
            image.raycastTarget = true;
        }

        public static PopUpManager Show(string path, bool mask=true,string name=null,bool canActive=true)
        {
            var rootLayer = GetPopLayer();
            if(name==null) {
                // For example "ui/Shop.prefab" gives the name "Shop".
                name = Path.GetFileNameWithoutExtension(path);
            }
            var go = CreateGameObject(name,rootLayer.transform);
            if(mask) {
                ShowMask(go);
            }
            go.SetAnchor(AnchorPresets.StretchAll, true);
            var pop = go.GetComponent<PopUpManager>();
            // Listed before Popup, so a null path's Hide finds the window and takes it away.
            lock (_list) {
                _list.Add(pop);
            }
            // The content loads asynchronously, so the returned window may still be empty; the
            // holder is renamed once the load succeeds.
            pop.Popup(path,name,canActive);
            return pop;
        }

        public static PopUpManager Show(GameObject go,bool mask=true,string name=null,bool canActive=true)
        {
            var rootLayer = GetPopLayer();
            var popGO = CreateGameObject(name,rootLayer.transform);
            if(mask) {
                ShowMask(popGO);
            }
            popGO.SetAnchor(AnchorPresets.StretchAll, true);
            var pop = popGO.GetComponent<PopUpManager>();

            // Unlike the path overload, this one lists the window only after Popup.
            pop.Popup(go,name,canActive);
            lock (_list) {
                _list.Add(pop);
            }
            return pop;
        }

        /// <summary>
        /// 显示一个弹窗
        /// </summary>
        /// <returns>The show.</returns>
        /// <param name="mask">If set to <c>true</c> mask.</param>
        public static PopUpManager Show(bool mask=true)
        {
            var rootLayer = GetPopLayer();
            // This overload shows only the masked holder, with no content, and marks it popped at
            // once.
            rootLayer.gameObject.SetActive(true);
            var popGO = CreateGameObject("pop",rootLayer.transform);
            if(mask) {
                ShowMask(popGO);
            }
            popGO.SetAnchor(AnchorPresets.StretchAll, true);
            var pop = popGO.GetComponent<PopUpManager>();

            pop.Popup();
            lock (_list) {
                _list.Add(pop);
            }
            return pop;
        }

        /// <summary>
        /// 按名称查找当前的弹出窗口
        /// </summary>
        /// <param name="name">窗口名称</param>
        public static PopUpManager GetWindows(string name)
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (var i = _list.Count - 1; i >= 0; i--)
            {
                var item = _list[i];
                if (item == null || item.gameObject == null)
                {
                    _list.RemoveAt(i);
                }
                else
                {
                    // Matches the holder's name, which Popup sets to the given name or else the
                    // content's own name.
                    if (item.name == name )
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 获取当前弹出窗口数量
        /// </summary>
        public static int GetCount()
        {
            // Counts direct children of the pop layer, not entries of the list.
            return GetPopLayer().transform.childCount;
        }
        /// <summary>
        /// 隐藏的时候.
        /// </summary>
        /// <param name="pop">Pop.</param>
        public static bool Hide(PopUpManager pop)
        {
            lock (_list) {
                // Only a window still in the list is destroyed, so a second Hide of the same
                // window does nothing; the method returns true either way.
                if (_list.Remove(pop))
                {
                    if (pop != null)
                    {
                        pop.DoHide();
                    }
                    pop = null;
                }
            }
            return true;
        }

        public static bool Hide(GameObject instance)
        {
            // Searches the instance and its parents for the holder, so any object inside a window
            // can close it; a null instance counts as success.
            return instance == null || Hide(instance.GetComponentInParent<PopUpManager>());
        }

        /// 隐藏所有的ui
        public static void doHideAll(bool ishide)
        {
            lock (_list) {
                for (var i = _list.Count - 1; i >= 0; i--)
                {
                    var item = _list[i];
                    if (item == null || item.gameObject == null)
                    {
                        _list.RemoveAt(i);
                    }
                    else
                    {
                        if (item.isPoped)
                        {
                            // With ishide true, active popped windows are deactivated; with false,
                            // inactive ones are reactivated unless their canActive is false.
                            // Windows not yet popped are left alone.
                            if (item.gameObject.activeInHierarchy == ishide) {
                                if (ishide || item.canActive) {
                                    item.gameObject.SetActive(!ishide);
                                }
                            }
                        }
                    }
                }
            }
        }
        public static void doHide(bool ishide)
        {
             // The layer's active state is set to the argument itself.
             GetPopLayer().gameObject.SetActive(ishide); 
        }
        /// <summary>
        /// 移除所有.
        /// </summary>
        /// <returns>The remove all.</returns>
        public static bool RemoveAll()
        {
            lock (_list) {
                for (var i = _list.Count - 1; i >= 0; i--)
                {
                    var item = _list[i];
                    // Windows still loading are not popped yet, so they stay listed and are not
                    // destroyed.
                    if (item.isPoped)
                    {
                        if (item != null)
                        {
                            item.DoHide();
                            item = null;
                        }
                        _list.RemoveAt(i);
                    }
                }
            }
            return true;
        }

        public static GameObject CreateGameObject(string name,Transform parent=null)
        {
            // Adding PopUpManager here is what lets each Show read it back with GetComponent.
            var go = new GameObject(name);
            go.AddComponent<PopUpManager>();
            if(parent != null) {
                UIUtils.SetParent(go.transform,parent);
            }
            return go;
        }

        public static void UpdateSiblingIndex()
        {
            var root = GetPopLayer();
            if(root!=null) {
                var pops = root.GetComponentsInChildren<PopUpManager>();
                if(pops.Length == 0) {
                    return;
                }
                // Orders ascending by siblingIndex: -1 when p1 is lower, 1 when higher, 0 when
                // equal. For values 3, 1, 2 the windows take sibling positions 0, 1, 2 in the
                // order 1, 2, 3, so the highest index draws on top.
                Array.Sort(pops,(PopUpManager p1,PopUpManager p2)=> {
                    return p1.siblingIndex <= p2.siblingIndex?(p1.siblingIndex >= p2.siblingIndex?0:-1):1;
                });
                for(int i=0;i<pops.Length; i++) {
                    if(pops[i]) {
                        pops[i].transform.SetSiblingIndex(i);
                    }
                }
            }
        }

        /// <summary>
        /// 弹出这个窗口
        /// </summary> 
        public void Popup(string path,string name=null,bool canActive=true)
        {
            GetPopLayer().gameObject.SetActive(true);
            this.canActive = canActive;
            if (path != null)
            {
                // The content is instantiated as a child of this holder, keeping its local layout.
                var handle = Addressables.InstantiateAsync(path,this.transform,false,true);
                handle.Completed += delegate (AsyncOperationHandle<GameObject> result)
                {
                    // Only a successful load reaches Popup(GameObject); otherwise the holder stays
                    // listed with its mask and no content.
                    if(result.Status == AsyncOperationStatus.Succeeded) {
                        Popup(result.Result,name,canActive);
                    }
                };
            }
            else {
                // Hide finds this window because the path overload of Show lists it before calling
                // Popup.
                Hide(this);
                ZLog.Error($"showPopupInfo error path is null");
            }
        }
 
        public void Popup()
        {
            isPoped = true;
        }

        /// <summary>
        /// 弹出这个窗口
        /// </summary>
        /// <param name="go">Go.</param>
        public void Popup(GameObject go,string name=null,bool canActive=true)
        {
            this.canActive = canActive;
            GetPopLayer().gameObject.SetActive(true);
            _popGO = go;
            if (_popGO != null)
            {
                if(name == null) {
                    name = go.name;
                }
                this.name = name;
                LuaPopWindow window = _popGO.GetComponent<LuaPopWindow>();
                if(window!=null) {
                    // The listener ignores the event value and forwards only the action name.
                    window.onValueChanged.AddListener(delegate(string action,object value) 
                    {
                        OnPopWindowEvent(action,null);
                    });
                }
            }
            isPoped = true;
        }

        public void DoHide()
        {
            // Destruction runs OnDestroy, which releases the content.
            Destroy(this.gameObject);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_popGO != null)
            {
                // Content set by either Popup overload is handed back to Addressables here.
                Addressables.ReleaseInstance(_popGO);
                _popGO = null;
            }
            isPoped = false;
            
        }

        private void OnPopWindowEvent(string tag, object value=null)
        {
            switch(tag) {
                case "OnClose":
                    Hide(this);
                    break;
                // "OnReturn" is accepted but has no effect; any other action is ignored as well.
                case "OnReturn":
                    break;
            }
        }
    }
}
