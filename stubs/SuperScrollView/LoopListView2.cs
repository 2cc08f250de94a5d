// Replacement of the SuperScrollView store asset (Calveno.UI.SuperScrollView): declarations the
// project compiles against. The working list comes with the UI issue.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calveno.UI.SuperScrollView
{
    public class LoopListViewItem2 : MonoBehaviour { }

    public class LoopListView2 : MonoBehaviour
    {
        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex) { }
        public LoopListViewItem2 NewListViewItem(string itemPrefabName) => null;
        public void SetListItemCount(int itemCount, bool resetPos = true) { }
        public void ResetListView(bool resetPos = true) { }
        public void MoveToEnd() { }
        public void OnReset() { }
        public IEnumerator UpdateLayout(int index) { yield break; }
    }
}
