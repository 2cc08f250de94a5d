// Replacement of the SuperScrollView store asset (Calveno.UI.SuperScrollView): a virtual list that
// asks onGetItemByIndex for the items in its view, lines them up top to bottom by height under its
// own rect, and recycles items per template name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calveno.UI.SuperScrollView
{
    public class LoopListViewItem2 : MonoBehaviour { }

    public class LoopListView2 : MonoBehaviour
    {
        /// <summary>The item templates, found by their GameObject's name.</summary>
        public List<LoopListViewItem2> ItemPrefabList = new List<LoopListViewItem2>();

        [NonSerialized] private readonly Dictionary<string, Stack<LoopListViewItem2>> _pools = new Dictionary<string, Stack<LoopListViewItem2>>();
        [NonSerialized] private readonly Dictionary<LoopListViewItem2, string> _templateOf = new Dictionary<LoopListViewItem2, string>();
        [NonSerialized] private readonly Dictionary<int, float> _heights = new Dictionary<int, float>();
        [NonSerialized] private readonly List<KeyValuePair<int, LoopListViewItem2>> _shown = new List<KeyValuePair<int, LoopListViewItem2>>();
        private Func<LoopListView2, int, LoopListViewItem2> _onGetItemByIndex;
        private int _count;
        private float _scroll;

        public IEnumerable<LoopListViewItem2> ShownItems => _shown.Select(p => p.Value);

        RectTransform Rect => (RectTransform)transform;

        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex)
        {
            _onGetItemByIndex = onGetItemByIndex;
            SetListItemCount(itemTotalCount);
        }

        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
        {
            if (_pools.TryGetValue(itemPrefabName, out var pool) && pool.Count > 0)
            {
                var reused = pool.Pop();
                reused.gameObject.SetActive(true);
                return reused;
            }
            var template = ItemPrefabList.FirstOrDefault(t => t != null && t.name == itemPrefabName);
            if (template == null)
            {
                return null;
            }
            var item = Instantiate(template, transform, false);
            item.gameObject.SetActive(true);
            _templateOf[item] = itemPrefabName;
            return item;
        }

        public void SetListItemCount(int itemCount, bool resetPos = true)
        {
            _count = itemCount;
            if (resetPos)
            {
                _scroll = 0;
            }
            Refresh();
        }

        public void ResetListView(bool resetPos = true)
        {
            if (resetPos)
            {
                _scroll = 0;
            }
            Refresh();
        }

        /// <summary>Scrolls so that the last item is in view.</summary>
        public void MoveToEnd()
        {
            // a second pass uses the heights the first one measured
            for (int pass = 0; pass < 2; pass++)
            {
                _scroll = Math.Max(0, Offset(_count) - Rect.rect.height);
                Refresh();
            }
        }

        /// <summary>Returns every item to its pool.</summary>
        public void OnReset()
        {
            foreach (var pair in _shown)
            {
                Recycle(pair.Value);
            }
            _shown.Clear();
        }

        /// <summary>Re-lines the items once item index has changed size.</summary>
        public IEnumerator UpdateLayout(int index)
        {
            yield return null;
            Relayout();
        }

        float Height(int index) => _heights.TryGetValue(index, out var h) ? h : (ItemPrefabList.FirstOrDefault()?.GetComponent<RectTransform>()?.rect.height ?? 100);

        float Offset(int index)
        {
            float y = 0;
            for (int i = 0; i < index; i++)
            {
                y += Height(i);
            }
            return y;
        }

        void Recycle(LoopListViewItem2 item)
        {
            if (item == null)
            {
                return;
            }
            item.gameObject.SetActive(false);
            if (_templateOf.TryGetValue(item, out var name))
            {
                if (!_pools.TryGetValue(name, out var pool))
                {
                    _pools[name] = pool = new Stack<LoopListViewItem2>();
                }
                pool.Push(item);
            }
        }

        /// <summary>
        /// Items are placed only when these public methods run, and the view never follows user
        /// scrolling, unlike SuperScrollView, which updates its items as its ScrollRect moves.
        /// </summary>
        void Refresh()
        {
            OnReset();
            if (_onGetItemByIndex == null)
            {
                return;
            }
            float view = Rect.rect.height;
            float y = 0;
            for (int i = 0; i < _count && y < _scroll + view; i++)
            {
                if (y + Height(i) >= _scroll)
                {
                    var item = _onGetItemByIndex(this, i);
                    if (item != null)
                    {
                        _shown.Add(new KeyValuePair<int, LoopListViewItem2>(i, item));
                        _heights[i] = item.GetComponent<RectTransform>().rect.height;
                    }
                    else
                    {
                        _heights[i] = 0;
                    }
                }
                y += Height(i);
            }
            Relayout();
        }

        void Relayout()
        {
            foreach (var pair in _shown)
            {
                var rect = pair.Value.GetComponent<RectTransform>();
                _heights[pair.Key] = rect.rect.height;
            }
            foreach (var pair in _shown)
            {
                var rect = pair.Value.GetComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1);
                rect.anchoredPosition = new Vector2(0, _scroll - Offset(pair.Key));
            }
        }
    }
}
