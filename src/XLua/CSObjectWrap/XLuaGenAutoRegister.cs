/*
 * Adds an initializer to LuaEnv. It tells each Lua environment, through its ObjectTranslator,
 * about a wrap for PhotoControl that is loaded on demand, and about bridges that let Lua tables
 * stand in for IList<object> and IList<string>.
 */
using System.Collections.Generic;

namespace XLua.CSObjectWrap
{
    /// <summary>Registers the generated wraps and bridges with every new LuaEnv.</summary>
    public class XLuaGenAutoRegister
    {
        static XLuaGenAutoRegister()
        {
            // The static constructor runs once, on the first use of this class, so it registers
            // the initer a single time.
            LuaEnv.AddIniter(Init);
        }

        static void Init(LuaEnv luaenv, ObjectTranslator translator)
        {
            // DelayWrapLoader defers registering the PhotoControl wrap until Lua first reaches
            // that type.
            translator.DelayWrapLoader(typeof(Calveno.UI.PhotoControl), CalvenoUIPhotoControlWrap.__Register);
            translator.AddInterfaceBridgeCreator(typeof(IList<object>), SystemCollectionsGenericIList_1_SystemObject_Bridge.__Create);
            translator.AddInterfaceBridgeCreator(typeof(IList<string>), SystemCollectionsGenericIList_1_SystemString_Bridge.__Create);
        }
    }
}
