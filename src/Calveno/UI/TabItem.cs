/*
 * Serializable description of one tab, with its title, index, selection flag, content object and
 * button object, readable from Lua.
 */
using UnityEngine;
using XLua;

namespace Calveno.UI
{
	[LuaCallCSharp(XLua.GenFlag.No)]
	[System.Serializable]
	public class TabItem
	{
        public string name = "Title";
        public int index = 0;
        public bool isSelected;

        public GameObject content;

        public GameObject button;
        public TabItem(string name)
        {
            this.name = name;
        }
    }
}
