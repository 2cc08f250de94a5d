/*
 * Declares two data classes that Lua can access. ClickInfo carries a pointer press's state,
 * duration, long-press and double flags, positions and targets. InputKeyInfo carries a key code
 * and whether the key went down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using XLua;

namespace Calveno.UI
{
    [LuaCallCSharp(GenFlag.No)]
    public class ClickInfo
    {
        public string state;
        public float duration;
        public bool isLongPress;
        public bool isDouble;
        public Vector3 pos;
        public GameObject target;
        public GameObject currentTarget;
        public Vector3 posMouse;
    }

    [LuaCallCSharp(GenFlag.No)]
    public class InputKeyInfo
    {
        public bool isDown;
        public int keyCode;
    }
}
