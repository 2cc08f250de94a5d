// Stand-in for xLua over KeraLua (real Lua 5.4): declarations the project's code and the
// generated wraps compile against. The working stand-in comes with the Lua glue issue.
using System;
using RealStatePtr = System.IntPtr;

namespace XLua
{
    public enum GenFlag { No = 0, GCOptimize = 1 }
    public enum HotfixFlag { Stateless = 0, Stateful = 1, ValueTypeBoxing = 2, IgnoreProperty = 4, IgnoreNotPublic = 8, Inline = 16, IntKey = 32, AdaptByDelegate = 64, IgnoreCompilerGenerated = 128, NoBaseProxy = 256 }

    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { }
    }

    public class CSharpCallLuaAttribute : Attribute { }

    public class HotfixAttribute : Attribute
    {
        public HotfixAttribute(HotfixFlag e = HotfixFlag.Stateless) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public enum LuaTypes { LUA_TNONE = -1, LUA_TNIL = 0, LUA_TBOOLEAN = 1, LUA_TLIGHTUSERDATA = 2, LUA_TNUMBER = 3, LUA_TSTRING = 4, LUA_TTABLE = 5, LUA_TFUNCTION = 6, LUA_TUSERDATA = 7, LUA_TTHREAD = 8 }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    public class LuaEnv : IDisposable
    {
        public RealStatePtr L;
        public ObjectTranslator translator;
        public int errorFuncRef;
        public void ThrowExceptionFromError(int oldTop) => throw new NotImplementedException();
        public void Dispose() { }
    }

    public abstract class LuaBase : IDisposable
    {
        protected int luaReference;
        protected LuaEnv luaEnv;

        protected LuaBase(int reference, LuaEnv luaenv)
        {
            luaReference = reference;
            luaEnv = luaenv;
        }

        public void Dispose() { }
    }

    public class LuaTable : LuaBase
    {
        public LuaTable(int reference, LuaEnv luaenv) : base(reference, luaenv) { }
        public bool IsRealState => false;
        public T Get<T>(string key) => default(T);
        public void Get<TKey, TValue>(TKey key, out TValue value) => value = default(TValue);
        public void Set<TKey, TValue>(TKey key, TValue value) { }
    }

    public class ObjectTranslator
    {
        public void Push(RealStatePtr L, object o) { }
        public void PushAny(RealStatePtr L, object o) { }
        public object FastGetCSObj(RealStatePtr L, int index) => null;
        public object GetObject(RealStatePtr L, int index, Type type) => null;
        public T GetDelegate<T>(RealStatePtr L, int index) where T : class => null;
        public bool Assignable<T>(RealStatePtr L, int index) => false;
    }

    public class ObjectTranslatorPool
    {
        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();
        public ObjectTranslator Find(RealStatePtr L) => null;
    }

    public static class Utils
    {
        public const int OBJ_META_IDX = 0;
        public const int METHOD_IDX = 1;
        public const int GETTER_IDX = 2;
        public const int SETTER_IDX = 3;
        public static void BeginObjectRegister(Type type, RealStatePtr L, ObjectTranslator translator, int meta_count, int method_count, int getter_count, int setter_count, int type_id = -1) { }
        public static void RegisterFunc(RealStatePtr L, int idx, string name, LuaDLL.lua_CSFunction func) { }
        public static void EndObjectRegister(Type type, RealStatePtr L, ObjectTranslator translator, LuaDLL.lua_CSFunction csIndexer, LuaDLL.lua_CSFunction csNewIndexer, Type base_type, LuaDLL.lua_CSFunction arrayIndexer, LuaDLL.lua_CSFunction arrayNewIndexer) { }
        public static void BeginClassRegister(Type type, RealStatePtr L, LuaDLL.lua_CSFunction creator, int class_field_count, int static_getter_count, int static_setter_count) { }
        public static void EndClassRegister(Type type, RealStatePtr L, ObjectTranslator translator) { }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(RealStatePtr L);

    public static class Lua
    {
        public static int load_error_func(RealStatePtr L, int Ref) => 0;
        public static int luaL_error(RealStatePtr L, string message) => 0;
        public static void lua_getref(RealStatePtr L, int reference) { }
        public static int lua_gettop(RealStatePtr L) => 0;
        public static bool lua_isfunction(RealStatePtr L, int index) => false;
        public static bool lua_isnil(RealStatePtr L, int index) => true;
        public static int lua_pcall(RealStatePtr L, int nArgs, int nResults, int errfunc) => 0;
        public static void lua_pop(RealStatePtr L, int amount) { }
        public static void lua_pushstring(RealStatePtr L, string str) { }
        public static void lua_pushvalue(RealStatePtr L, int index) { }
        public static void lua_remove(RealStatePtr L, int index) { }
        public static void lua_settop(RealStatePtr L, int newTop) { }
        public static bool lua_toboolean(RealStatePtr L, int index) => false;
        public static double lua_tonumber(RealStatePtr L, int index) => 0;
        public static string lua_tostring(RealStatePtr L, int index) => null;
        public static LuaTypes lua_type(RealStatePtr L, int index) => LuaTypes.LUA_TNIL;
        public static int xlua_pgettable(RealStatePtr L, int idx) => 0;
        public static void xlua_pushasciistring(RealStatePtr L, string str) { }
        public static void xlua_pushinteger(RealStatePtr L, int value) { }
        public static int xlua_tointeger(RealStatePtr L, int index) => 0;
    }
}
