/*
 * Keeps a table of localized values by key and, for each key, the MultiLanguage components
 * currently showing it, so that storing a value pushes it to every live component with that key.
 * Components register through Add or Update, which first unlink them from their previous key, then
 * list them under their currentID and push the stored value, or the key itself when none is
 * stored. Remove unlinks a component and drops a key's list once it is empty. Dispose nulls both
 * tables, so the manager cannot be used afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;

namespace Calveno.UI
{
    [Hotfix(HotfixFlag.Stateless)]
    [LuaCallCSharp(GenFlag.No)]
    public class LanguageManager : Singleton<LanguageManager>
    {
        /// <summary>
        /// The language code is only stored and returned; no lookup in this class reads it.
        /// </summary>
        private string _brief = "en";

        /// <summary>
        /// Maps each key to the components showing it, so AddSource can refresh them.
        /// </summary>
        private Dictionary<string, List<MultiLanguage>> _list = new Dictionary<string, List<MultiLanguage>>();
        /// <summary>
        /// Maps each key to its localized value; AddSource replaces existing entries.
        /// </summary>
        private Dictionary<string, string> _sources = new Dictionary<string, string>();

        public string brief
        {
            get
            {
                return _brief;
            }
        }

        public void SetLanguage(string brief)
        {
            _brief = brief;
        }

        public bool HasKey(string key)
        {
            if (key != null && _sources.ContainsKey(key)) return true;
            return false;
        }

        public void AddSource(string key, string value)
        {
            if (key != null)
            {
                // Removing first keeps Dictionary.Add from throwing on a duplicate key, so a
                // second AddSource for the same key overwrites the value.
                if (_sources.ContainsKey(key))
                {
                    _sources.Remove(key);
                }
                _sources.Add(key, value);

                List<MultiLanguage> ary;
                _list.TryGetValue(key, out ary);
                if (ary != null && ary.Count > 0)
                {
                    foreach (MultiLanguage t in ary)
                    {
                        // Unity's bool conversion is false for destroyed objects, so components
                        // destroyed but still listed are skipped.
                        if (t)
                        {
                            t.UpdateValue(value);
                        }
                    }
                }
            }
            else
            {
                ZLog.Error("LanguageManager AddSource key is nil");
            }
        }

        /// <summary>
        /// Unlinks t from its previous key: a non-empty cid removes it from that key's list only,
        /// an empty cid does nothing, and a null cid scans every list and removes it from the first
        /// that contains it; emptied lists stay in the table.
        /// </summary>
        private void _CheckComponent(MultiLanguage t, string cid = null)
        {
            if (cid != null)
            {
                if (cid.Length > 0)
                {
                    List<MultiLanguage> ary;
                    _list.TryGetValue(cid, out ary);
                    if (ary != null)
                    {
                        if (ary.Contains(t))
                        {
                            ary.Remove(t);
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, List<MultiLanguage>> pair in _list)
                {
                    if (pair.Value.Contains(t))
                    {
                        pair.Value.Remove(t);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Example: when currentID changes from "a" to "b", the setter passes "a", so t leaves the
        /// "a" list, joins the "b" list, and receives the stored value for "b", or the text "b" if
        /// none is stored.
        /// </summary>
        public void Update(MultiLanguage t, string cid = null)
        {
            if (t != null)
            {
                _CheckComponent(t, cid);

                if (t.currentID != null && t.currentID.Length > 0)
                {

                    List<MultiLanguage> ary;
                    _list.TryGetValue(t.currentID, out ary);
                    if (ary == null)
                    {
                        ary = new List<MultiLanguage>();
                        _list.Add(t.currentID, ary);
                    }
                    // The Contains check keeps a component from being listed twice under the same
                    // key.
                    if (!ary.Contains(t))
                    {
                        ary.Add(t);
                    }
                    if (_sources.ContainsKey(t.currentID))
                    {
                        string str;
                        _sources.TryGetValue(t.currentID, out str);
                        t.UpdateValue(str);
                    }
                    else
                    {
                        t.UpdateValue(t.currentID);
                    }
                }
            }
        }

        /// <summary>
        /// Passing the current key as the old one unlinks and relinks a component that is already
        /// listed, instead of duplicating it.
        /// </summary>
        public void Add(MultiLanguage t)
        {
            Update(t, t.currentID);
        }

        public void Remove(MultiLanguage t)
        {
            if (t != null)
            {
                // A component with no key cannot be found by key, so every list is scanned
                // instead.
                if (t.currentID != null && t.currentID.Length > 0)
                {
                    List<MultiLanguage> ary;
                    _list.TryGetValue(t.currentID, out ary);
                    if (ary != null)
                    {
                        if (ary.Contains(t))
                        {
                            ary.Remove(t);
                        }
                        // Drops the key's list once no component uses it; the stored value in
                        // _sources stays.
                        if (ary == null || ary.Count == 0)
                        {
                            _list.Remove(t.currentID);
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, List<MultiLanguage>> pair in _list)
                    {
                        if (pair.Value.Contains(t))
                        {
                            pair.Value.Remove(t);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// TryGetValue overwrites the empty-string default, so a missing key returns null, and a
        /// null key throws ArgumentNullException.
        /// </summary>
        public string GetValue(string key)
        {
            string value = "";
            _sources.TryGetValue(key, out value);
            return value;
        }

        public override void Dispose()
        {
            if (_list != null)
            {
                _list.Clear();
                _list = null;
            }
            if (_sources != null)
            {
                _sources.Clear();
                _sources = null;
            }
        }
    }
}
