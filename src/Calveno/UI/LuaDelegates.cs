/*
 * Delegate types through which C# calls Lua functions. Each takes the Lua table acting as self
 * first. The CSharpCallLua attribute marks them for XLua, so a Lua function can be fetched and
 * called as one of these types.
 */
using UnityEngine;
using XLua;

namespace Calveno.UI
{
    [CSharpCallLua]
    public delegate void LuaBindGameObjectDelegate(LuaTable self, GameObject go, object data = null);

    [CSharpCallLua]
    public delegate void LuaStartLuaAppDelegate(LuaTable self, object data);

    [CSharpCallLua]
    public delegate void LuaApplicationQuitDelegate(LuaTable self);

    /// <summary>
    /// This is the only delegate here that returns a value: an int computed on the Lua side from
    /// the index.
    /// </summary>
    [CSharpCallLua]
    public delegate int LuaOnChatScrollRect(LuaTable self, int index);

    [CSharpCallLua]
    public delegate void LuaOnCollisionEnter2DDelegate(LuaTable self, Collision2D collision);

    [CSharpCallLua]
    public delegate void LuaOnTriggerEnter2DDelegate(LuaTable self, Collider2D collider);

    [CSharpCallLua]
    public delegate void LuaOnMouseActionDelegate(LuaTable self, int action);

    [CSharpCallLua]
    public delegate void LuaCallFunctionDelegate(LuaTable self, string value);

    /// <summary>
    /// The value is an object, so one signature serves components of any value type; currentTarget
    /// tells the handler which GameObject changed.
    /// </summary>
    [CSharpCallLua]
    public delegate void LuaComponentChangeValueDelegate(LuaTable self, string tag, object value, GameObject currentTarget);

    [CSharpCallLua]
    public delegate void LuaComponentClickDelegate(LuaTable self, string tag, ClickInfo info);

    [CSharpCallLua]
    public delegate void LuaComponentInputKeyDelegate(LuaTable self, string tag, InputKeyInfo info);

    [CSharpCallLua]
    public delegate void LuaDestroyDelegate(LuaTable self);
}
