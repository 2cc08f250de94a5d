using System;
using System.IO;
using UnityEngine;
using XLua;

namespace Calveno.Lua
{
    /// <summary>
    /// Owns the one Lua state. Modules load from &lt;Application.dataPath&gt;/Lua, dots as slashes;
    /// a class is a module's table, and an instance is a new table whose __index is that class.
    /// </summary>
    public class XLuaManager : MonoSingleton<XLuaManager>
    {
        private LuaEnv _env;
        private Func<string, bool, LuaTable> _newInstance;

        protected override void Init()
        {
            _env = new LuaEnv();
            _env.AddLoader((ref string filepath) =>
            {
                string path = Path.Combine(Path.Combine(Application.dataPath, "Lua"), filepath.Replace('.', '/') + ".lua");
                if (!File.Exists(path))
                {
                    return null;
                }
                filepath = path;
                return File.ReadAllBytes(path);
            });
            LuaTable helpers = (LuaTable)_env.DoString(@"
return { new = function(name, fresh)
    if fresh then package.loaded[name] = nil end
    local class = require(name)
    if type(class) ~= 'table' then error('module ' .. name .. ' gives no class table') end
    return setmetatable({}, { __index = class })
end }", "XLuaManager")[0];
            _newInstance = helpers.Get<Func<string, bool, LuaTable>>("new");
        }

        LuaTable NewInstance(string name, bool fresh)
        {
            try
            {
                return _newInstance(name, fresh);
            }
            catch (Exception e)
            {
                ZLog.Error(e.Message);
                return null;
            }
        }

        public LuaTable CreateLuaClass(string name)
        {
            return NewInstance(name, false);
        }

        /// <summary>Like CreateLuaClass, but the module runs afresh, as a reloaded scene needs.</summary>
        public LuaTable StartLuaScene(string name)
        {
            return NewInstance(name, true);
        }

        void OnDestroy()
        {
            _env?.Dispose();
        }
    }
}
