/*
 * Extends Unity's Dropdown so callers can post-process each generated list item through a callback
 * and append single options one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Calveno.UI
{
    public class LuaDropdown : Dropdown
    {
        public Action<GameObject> CreateItemAction = null;
        protected override DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            DropdownItem dropdownItem = base.CreateItem(itemTemplate);
            // The hook runs after the base class has built the item from its template and receives
            // the item's GameObject; a null hook is skipped.
            CreateItemAction?.Invoke(dropdownItem.gameObject);
            return dropdownItem;
        }

        public void AddItem(string text, Sprite image)
        {
            // An option is added when text or image is given; when both are null nothing is added.
            if (text != null || image != null)
            {
                List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
                options.Add(new Dropdown.OptionData(text, image));
                AddOptions(options);
            }
        }
    }
}
