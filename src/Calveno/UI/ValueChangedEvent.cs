/*
 * Serializable UnityEvent that carries an action string and an object value, callable from Lua.
 */
using UnityEngine;
using UnityEngine.Events;
using XLua;

namespace Calveno.UI
{
    [LuaCallCSharp(XLua.GenFlag.No)]
    [System.Serializable]
    public class ValueChangedEvent : UnityEvent<string, object>
    {

    }
}
