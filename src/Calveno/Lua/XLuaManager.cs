using UnityEngine;
using XLua;

namespace Calveno.Lua
{
    /// <summary>Owns the Lua state. Declared here; the Lua glue issue fills it.</summary>
    public class XLuaManager : MonoSingleton<XLuaManager>
    {
        protected override void Init() { }

        public LuaTable CreateLuaClass(string name)
        {
            return null;
        }

        public LuaTable StartLuaScene(string name)
        {
            return null;
        }
    }
}
