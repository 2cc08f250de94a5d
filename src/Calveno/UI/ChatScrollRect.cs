/*
 * Connects a LoopListView2 to a chat list that Lua controls. Init registers OnUpdate as the list's
 * item factory with zero items, and SetCount sets how many rows exist. For each row the list
 * builds, OnUpdate asks the Lua instance's OnUpdateChatItem for a type, creates an item from the
 * matching ItemList prefab, and passes the item's GameObject and index to the handle so the caller
 * can fill it. OnReset empties both the local count and the list.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using Calveno.UI.SuperScrollView;

namespace Calveno.UI
{
    [LuaCallCSharp(GenFlag.No)]
    public class ChatScrollRect : LuaMonoBehaviour
    {
        [SerializeField] private LoopListView2           listView;
        [SerializeField] private List<LoopListViewItem2> ItemList;

        /// <summary>
        /// _count bounds the indices OnUpdate accepts and must match the list's item count.
        /// SetCount and OnReset keep the two in step.
        /// </summary>
        private int _count;

        [CSharpCallLua] public System.Action<GameObject, int> m_handle;

        public void Init(System.Action<GameObject, int> handle)
        {
            _count         = 0;
            m_handle       = handle;
            
            this.listView.InitListView(0, this.OnUpdate);
        }

        private LoopListViewItem2 OnUpdate(LoopListView2 view, int index)
        {
            if (index<0 || _count<=index)
            {
                return null;
            }

            LuaOnChatScrollRect func = _luaInstance.Get<LuaOnChatScrollRect>("OnUpdateChatItem");
            int                 type = 0;
            if (func != null)
            {
                type = func(_luaInstance, index);
                func = null;
            }

            // Type 1 picks ItemList[0] and type 2 picks ItemList[1]. When the Lua function is
            // missing, type stays 0 and no item is made.
            if (type == 1 || type == 2)
            {
                LoopListViewItem2 item = view.NewListViewItem(this.ItemList[type - 1].name);
                if (item != null)
                {
                    m_handle?.Invoke(item.gameObject, index);
                }

                return item;
            }

            return null;
        }

        public void SetCount(int count)
        {
            _count = count;
            
            this.listView.SetListItemCount(count);
            this.listView.ResetListView();
        }

        public void MoveToEnd()
        {
            this.listView.MoveToEnd();
        }

        public void OnReset()
        {
            _count = 0;
            
            this.listView.SetListItemCount(0);
            this.listView.OnReset();
            this.listView.ResetListView();
        }

        public void OnItemSizeChanged(int index)
        {
            // UpdateLayout returns an enumerator, so the relayout after a row's size change runs
            // as a coroutine of this behaviour.
            StartCoroutine(this.listView.UpdateLayout(index));
        }
    }
}
