// Stand-in for xLua over KeraLua (real Lua 5.4): LuaEnv, LuaBase/LuaTable, the C API calls the
// project and the generated wraps make (LuaDLL.Lua), the ObjectTranslator and its pool, Utils'
// wrap registration and the attributes. CS.A.B reaches any loaded class, by reflection where no
// wrap registers it, and typeof(CS.A.B) gives its System.Type. No Lua error unwinds through a C#
// frame: a C# function called from Lua returns normally, and luaL_error hands its message to a
// Lua-side wrapper that raises it; C# calls into Lua run protected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using KeraLua;
using RealStatePtr = System.IntPtr;

namespace XLua
{
    /// <summary>
    /// Runs Lua through KeraLua. LuaEnv loads a Lua bootstrap whose returned helpers it keeps as
    /// registry refs: the error wrapper, protected get and set, the traceback handler and the
    /// searcher installer. The bootstrap also builds the CS namespace, typeof and print.
    /// ObjectTranslator boxes each C# object as a four-byte userdata holding a slot index, and all
    /// of them share one metatable. Members are found first in the functions the generated wraps
    /// register and then by reflection. LuaDLL.Lua maps the C API names onto KeraLua calls.
    /// </summary>
    public enum GenFlag { No = 0 }
    public enum HotfixFlag { Stateless = 0 }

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
        public delegate byte[] CustomLoader(ref string filepath);

        const string Bootstrap = @"
local ERR, cs_find, cs_print = ...
local select, error, tostring, rawset, setmetatable = select, error, tostring, rawset, setmetatable
local function check(first, ...)
    if first == ERR then error((...), 2) end
    return first, ...
end
local function wrap(f) return function(...) return check(f(...)) end end
cs_find = wrap(cs_find)
local function ns(path)
    return setmetatable({}, {__index = function(t, k)
        local full = path and (path .. '.' .. k) or k
        local found = cs_find(full)
        if found == nil then found = ns(full) end
        rawset(t, k, found)
        return found
    end})
end
CS = ns(nil)
typeof = function(t) return t.UnderlyingSystemType end
print = function(...)
    local parts = {}
    for i = 1, select('#', ...) do parts[i] = tostring((select(i, ...))) end
    cs_print(table.concat(parts, '\t'))
end
return wrap,
    function(t, k) return t[k] end,
    function(t, k, v) t[k] = v end,
    function(msg) return debug.traceback(tostring(msg), 2) end,
    function(f) table.insert(package.searchers, 2, f) end";

        static readonly List<Action<LuaEnv, ObjectTranslator>> s_Initers = new List<Action<LuaEnv, ObjectTranslator>>();
        static readonly List<Delegate> s_KeepAlive = new List<Delegate>();

        internal readonly KeraLua.Lua state;
        internal readonly object luaLock = new object();
        internal bool disposed;
        internal int wrapRef;
        internal int setRef;
        int searcherRef;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();

        public RealStatePtr L;
        public ObjectTranslator translator;
        public int errorFuncRef = -1;

        /// <summary>Runs for every new LuaEnv, as generated code registers itself.</summary>
        public static void AddIniter(Action<LuaEnv, ObjectTranslator> initer)
        {
            s_Initers.Add(initer);
        }

        public LuaEnv()
        {
            state = new KeraLua.Lua(true);
            // only Dispose closes the state, as in xLua: a finalizer's lua_close at exit runs __gc
            // metamethods into a runtime already torn down
            GC.SuppressFinalize(state);
            L = state.Handle;
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.Add(L, translator);

            state.NewTable();
            state.SetField((int)LuaRegistry.Index, "xlua_err");
            if (state.LoadString(Bootstrap, "xlua") != LuaStatus.OK)
            {
                throw new LuaException(state.ToString(-1, false));
            }
            state.GetField((int)LuaRegistry.Index, "xlua_err");
            state.PushCFunction(Keep(CsFind));
            state.PushCFunction(Keep(CsPrint));
            if (state.PCall(3, 5, 0) != LuaStatus.OK)
            {
                throw new LuaException(state.ToString(-1, false));
            }
            searcherRef = state.Ref(LuaRegistry.Index);
            errorFuncRef = state.Ref(LuaRegistry.Index);
            setRef = state.Ref(LuaRegistry.Index);
            state.SetField((int)LuaRegistry.Index, "xlua_pget");
            wrapRef = state.Ref(LuaRegistry.Index);
            translator.Init();

            var register = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("XLua.CSObjectWrap.XLuaGenAutoRegister", false))
                .FirstOrDefault(t => t != null);
            if (register != null)
            {
                RuntimeHelpers.RunClassConstructor(register.TypeHandle);
            }
            foreach (var initer in s_Initers.ToArray())
            {
                initer(this, translator);
            }
        }

        internal static LuaFunction Keep(LuaDLL.lua_CSFunction f)
        {
            LuaFunction native = p =>
            {
                try
                {
                    return f(p);
                }
                catch (Exception e)
                {
                    return LuaDLL.Lua.luaL_error(p, "c# exception:" + e);
                }
            };
            lock (s_KeepAlive)
            {
                s_KeepAlive.Add(native);
            }
            return native;
        }

        /// <summary>Pushes a C# function as a Lua function that raises the errors it reports.</summary>
        internal void PushCSFunction(LuaDLL.lua_CSFunction f)
        {
            state.RawGetInteger(LuaRegistry.Index, wrapRef);
            state.PushCFunction(Keep(f));
            state.Call(1, 1);
        }

        int CsFind(RealStatePtr ptr)
        {
            string name = LuaDLL.Lua.lua_tostring(ptr, 1);
            if (!translator.PushClass(ptr, name))
            {
                KeraLua.Lua.FromIntPtr(ptr).PushNil();
            }
            return 1;
        }

        /// <summary>
        /// Writes the joined print arguments to the console; xLua instead logs them through Unity's
        /// Debug.Log.
        /// </summary>
        int CsPrint(RealStatePtr ptr)
        {
            Console.WriteLine(LuaDLL.Lua.lua_tostring(ptr, 1));
            return 0;
        }

        public LuaTable Global
        {
            get
            {
                lock (luaLock)
                {
                    state.RawGetInteger(LuaRegistry.Index, (long)LuaRegistryIndex.Globals);
                    return new LuaTable(state.Ref(LuaRegistry.Index), this);
                }
            }
        }

        /// <summary>
        /// The env argument is ignored in this stub, so the chunk always runs with the globals
        /// table. In xLua, a non-null env becomes the chunk's environment.
        /// </summary>
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            lock (luaLock)
            {
                int oldTop = state.GetTop();
                int errFunc = LuaDLL.Lua.load_error_func(L, errorFuncRef);
                if (state.LoadBuffer(Encoding.UTF8.GetBytes(chunk), chunkName) != LuaStatus.OK || LuaDLL.Lua.lua_pcall(L, 0, -1, errFunc) != 0)
                {
                    ThrowExceptionFromError(oldTop);
                }
                var results = new object[state.GetTop() - errFunc];
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = translator.GetObject(L, errFunc + 1 + i, typeof(object));
                }
                state.SetTop(oldTop);
                return results;
            }
        }

        /// <summary>Adds a loader that require uses before Lua's own searchers.</summary>
        public void AddLoader(CustomLoader loader)
        {
            lock (luaLock)
            {
                loaders.Add(loader);
                if (loaders.Count > 1)
                {
                    return;
                }
                state.RawGetInteger(LuaRegistry.Index, searcherRef);
                PushCSFunction(Searcher);
                state.Call(1, 0);
            }
        }

        int Searcher(RealStatePtr ptr)
        {
            string name = LuaDLL.Lua.lua_tostring(ptr, 1);
            foreach (var loader in loaders.ToArray())
            {
                string path = name;
                byte[] bytes = loader(ref path);
                if (bytes != null)
                {
                    if (state.LoadBuffer(bytes, "@" + path) != LuaStatus.OK)
                    {
                        return LuaDLL.Lua.luaL_error(ptr, LuaDLL.Lua.lua_tostring(ptr, -1));
                    }
                    LuaDLL.Lua.lua_pushstring(ptr, path);
                    return 2;
                }
            }
            LuaDLL.Lua.lua_pushstring(ptr, "\n\tno custom loader file for '" + name + "'");
            return 1;
        }

        /// <summary>Throws a LuaException with the message on top, restoring the stack to oldTop.</summary>
        public void ThrowExceptionFromError(int oldTop)
        {
            string message = LuaDLL.Lua.lua_tostring(L, -1) ?? "unknown lua error";
            state.SetTop(oldTop);
            throw new LuaException(message);
        }

        /// <summary>
        /// Closes the state without xLua's check for C# delegates still bound to Lua functions,
        /// which throws there. In this stub, a delegate from GetDelegate that outlives the env
        /// instead throws LuaException from LuaFunctionRef.Call when it is invoked. Such a call
        /// sees disposed set before the state is gone because it is read under the same lock.
        /// </summary>
        public void Dispose()
        {
            lock (luaLock)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                ObjectTranslatorPool.Instance.Remove(L);
                state.Dispose();
            }
        }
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

        internal int Reference => luaReference;

        public bool IsRealState => luaEnv != null && !luaEnv.disposed;

        /// <summary>
        /// No finalizer backs this in the stub, unlike xLua's LuaBase, whose finalizer queues the
        /// unref. A table or function that is never disposed keeps its registry slot until the
        /// state is closed. Setting the reference to 0 keeps a second Dispose from unreferencing
        /// again.
        /// </summary>
        public virtual void Dispose()
        {
            lock (luaEnv.luaLock)
            {
                if (IsRealState && luaReference > 0)
                {
                    luaEnv.state.Unref(LuaRegistry.Index, luaReference);
                }
                luaReference = 0;
            }
        }
    }

    public class LuaTable : LuaBase
    {
        public LuaTable(int reference, LuaEnv luaenv) : base(reference, luaenv) { }

        public T Get<T>(string key)
        {
            Get(key, out T value);
            return value;
        }

        public void Get<TKey, TValue>(TKey key, out TValue value)
        {
            lock (luaEnv.luaLock)
            {
                var L = luaEnv.L;
                int oldTop = LuaDLL.Lua.lua_gettop(L);
                LuaDLL.Lua.lua_getref(L, luaReference);
                luaEnv.translator.Push(L, key);
                if (LuaDLL.Lua.xlua_pgettable(L, -2) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop);
                }
                object result = luaEnv.translator.GetObject(L, -1, typeof(TValue));
                LuaDLL.Lua.lua_settop(L, oldTop);
                value = result == null ? default(TValue) : (TValue)result;
            }
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            lock (luaEnv.luaLock)
            {
                var L = luaEnv.L;
                var state = luaEnv.state;
                int oldTop = state.GetTop();
                state.RawGetInteger(LuaRegistry.Index, luaEnv.setRef);
                LuaDLL.Lua.lua_getref(L, luaReference);
                luaEnv.translator.Push(L, key);
                luaEnv.translator.Push(L, value);
                if (LuaDLL.Lua.lua_pcall(L, 3, 0, 0) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop);
                }
                state.SetTop(oldTop);
            }
        }

        public override string ToString() => "table :" + luaReference;
    }

    /// <summary>A Lua function held from C#; Call runs it protected and converts its first result.</summary>
    internal class LuaFunctionRef : LuaBase
    {
        public LuaFunctionRef(int reference, LuaEnv luaenv) : base(reference, luaenv) { }

        public object Call(object[] args, Type returnType)
        {
            lock (luaEnv.luaLock)
            {
                if (!IsRealState)
                {
                    throw new LuaException("the LuaEnv of this function is disposed");
                }
                var L = luaEnv.L;
                int oldTop = LuaDLL.Lua.lua_gettop(L);
                int errFunc = LuaDLL.Lua.load_error_func(L, luaEnv.errorFuncRef);
                LuaDLL.Lua.lua_getref(L, luaReference);
                foreach (var arg in args)
                {
                    luaEnv.translator.Push(L, arg);
                }
                if (LuaDLL.Lua.lua_pcall(L, args.Length, 1, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop);
                }
                object result = returnType == typeof(void) ? null : luaEnv.translator.GetObject(L, -1, returnType);
                LuaDLL.Lua.lua_settop(L, oldTop);
                return result;
            }
        }
    }

    public class ObjectTranslator
    {
        class Registration
        {
            public readonly Dictionary<string, int> methods = new Dictionary<string, int>();
            public readonly Dictionary<string, LuaDLL.lua_CSFunction> getters = new Dictionary<string, LuaDLL.lua_CSFunction>();
            public readonly Dictionary<string, LuaDLL.lua_CSFunction> setters = new Dictionary<string, LuaDLL.lua_CSFunction>();
            public int classRef = -1;
        }

        readonly LuaEnv env;
        readonly List<object> objects = new List<object>();
        readonly Stack<int> freeSlots = new Stack<int>();
        readonly Dictionary<object, int> reverse = new Dictionary<object, int>(new ReferenceComparer());
        readonly Dictionary<Type, Action<RealStatePtr>> delayWraps = new Dictionary<Type, Action<RealStatePtr>>();
        readonly Dictionary<Type, Func<int, LuaEnv, LuaBase>> bridges = new Dictionary<Type, Func<int, LuaEnv, LuaBase>>();
        readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        readonly Dictionary<string, int> reflectedMethods = new Dictionary<string, int>();
        Registration current;
        int metaRef;
        int cacheRef;

        class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal ObjectTranslator(LuaEnv env)
        {
            this.env = env;
        }

        KeraLua.Lua S => env.state;

        internal void Init()
        {
            S.NewTable();
            S.NewTable();
            S.PushString("v");
            S.SetField(-2, "__mode");
            S.SetMetaTable(-2);
            cacheRef = S.Ref(LuaRegistry.Index);

            S.NewTable();
            foreach (var pair in new (string, LuaDLL.lua_CSFunction)[] { ("__index", Index), ("__newindex", NewIndex), ("__call", CallDelegate), ("__tostring", ToStringMeta) })
            {
                env.PushCSFunction(pair.Item2);
                S.SetField(-2, pair.Item1);
            }
            S.PushCFunction(LuaEnv.Keep(Collect));
            S.SetField(-2, "__gc");
            metaRef = S.Ref(LuaRegistry.Index);
        }

        public void DelayWrapLoader(Type type, Action<RealStatePtr> loader) => delayWraps[type] = loader;

        public void AddInterfaceBridgeCreator(Type type, Func<int, LuaEnv, LuaBase> creator) => bridges[type] = creator;

        void EnsureRegistered(Type type)
        {
            if (delayWraps.TryGetValue(type, out var loader))
            {
                delayWraps.Remove(type);
                loader(env.L);
            }
        }

        internal void BeginRegister(Type type)
        {
            if (!registrations.TryGetValue(type, out current))
            {
                registrations[type] = current = new Registration();
            }
        }

        internal void RegisterFunc(int idx, string name, LuaDLL.lua_CSFunction func)
        {
            if (idx == Utils.GETTER_IDX)
            {
                current.getters[name] = func;
            }
            else if (idx == Utils.SETTER_IDX)
            {
                current.setters[name] = func;
            }
            else
            {
                env.PushCSFunction(func);
                current.methods[name] = S.Ref(LuaRegistry.Index);
            }
        }

        /// <summary>
        /// Makes the class table: UnderlyingSystemType is the type (for typeof), its static members
        /// and nested types are read and written by reflection, and calling it runs creator, or
        /// else the constructor the arguments fit.
        /// </summary>
        internal void RegisterClass(Type type, LuaDLL.lua_CSFunction creator)
        {
            BeginRegister(type);
            S.NewTable();
            Push(env.L, type);
            S.SetField(-2, "UnderlyingSystemType");
            S.NewTable();
            env.PushCSFunction(p => StaticIndex(p, type));
            S.SetField(-2, "__index");
            env.PushCSFunction(p => StaticNewIndex(p, type));
            S.SetField(-2, "__newindex");
            env.PushCSFunction(creator ?? (p => Invoke(p, Resolve(type.GetConstructors(), p, 2), null, 2, type.Name + " constructor")));
            S.SetField(-2, "__call");
            S.SetMetaTable(-2);
            current.classRef = S.Ref(LuaRegistry.Index);
        }

        /// <summary>Pushes the class table of the loaded type of that full name; a wrapped type goes through its wrap.</summary>
        internal bool PushClass(RealStatePtr L, string fullName)
        {
            var type = delayWraps.Keys.Concat(registrations.Keys).FirstOrDefault(t => t.FullName == fullName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                return false;
            }
            PushClass(L, type);
            return true;
        }

        void PushClass(RealStatePtr L, Type type)
        {
            EnsureRegistered(type);
            if (!registrations.TryGetValue(type, out var reg) || reg.classRef < 0)
            {
                RegisterClass(type, null);
                reg = registrations[type];
            }
            LuaDLL.Lua.lua_getref(L, reg.classRef);
        }

        IEnumerable<Registration> Chain(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                EnsureRegistered(t);
                if (registrations.TryGetValue(t, out var reg))
                {
                    yield return reg;
                }
            }
        }

        public void PushAny(RealStatePtr L, object o) => Push(L, o);

        public void Push(RealStatePtr L, object o)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            switch (o)
            {
                case null:
                    s.PushNil();
                    return;
                case bool b:
                    s.PushBoolean(b);
                    return;
                case string str:
                    s.PushBuffer(Encoding.UTF8.GetBytes(str));
                    return;
                case int _:
                case long _:
                case short _:
                case byte _:
                case sbyte _:
                case ushort _:
                case uint _:
                case Enum _:
                    s.PushInteger(Convert.ToInt64(o));
                    return;
                case float _:
                case double _:
                case decimal _:
                case ulong _:
                    s.PushNumber(Convert.ToDouble(o));
                    return;
                case LuaBase lb:
                    s.RawGetInteger(LuaRegistry.Index, lb.Reference);
                    return;
            }
            if (reverse.TryGetValue(o, out int slot))
            {
                s.RawGetInteger(LuaRegistry.Index, cacheRef);
                s.RawGetInteger(-1, slot);
                s.Remove(-2);
                if (!s.IsNil(-1))
                {
                    return;
                }
                s.Pop(1);
            }
            else
            {
                slot = freeSlots.Count > 0 ? freeSlots.Pop() : objects.Count;
                if (slot == objects.Count)
                {
                    objects.Add(o);
                }
                else
                {
                    objects[slot] = o;
                }
                reverse[o] = slot;
            }
            Marshal.WriteInt32(s.NewUserData(4), slot);
            s.RawGetInteger(LuaRegistry.Index, metaRef);
            s.SetMetaTable(-2);
            s.RawGetInteger(LuaRegistry.Index, cacheRef);
            s.PushCopy(-2);
            s.RawSetInteger(-2, slot);
            s.Pop(1);
        }

        int Slot(KeraLua.Lua s, int index)
        {
            if (s.Type(index) != LuaType.UserData || !s.GetMetaTable(index))
            {
                return -1;
            }
            s.RawGetInteger(LuaRegistry.Index, metaRef);
            bool ours = s.RawEqual(-1, -2);
            s.Pop(2);
            return ours ? Marshal.ReadInt32(s.ToUserData(index)) : -1;
        }

        public object FastGetCSObj(RealStatePtr L, int index)
        {
            int slot = Slot(KeraLua.Lua.FromIntPtr(L), index);
            return slot >= 0 && slot < objects.Count ? objects[slot] : null;
        }

        int RefAt(KeraLua.Lua s, int index)
        {
            s.PushCopy(index);
            return s.Ref(LuaRegistry.Index);
        }

        public object GetObject(RealStatePtr L, int index, Type type)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            index = s.AbsIndex(index);
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            switch (s.Type(index))
            {
                case LuaType.None:
                case LuaType.Nil:
                    return type.IsValueType && underlying == type && type != typeof(void) ? Activator.CreateInstance(type) : null;
                case LuaType.Boolean:
                    return s.ToBoolean(index);
                case LuaType.Number:
                    if (underlying == typeof(object))
                    {
                        return s.IsInteger(index) ? (object)s.ToInteger(index) : s.ToNumber(index);
                    }
                    if (underlying.IsEnum)
                    {
                        return Enum.ToObject(underlying, s.ToInteger(index));
                    }
                    if (underlying == typeof(string))
                    {
                        return LuaDLL.Lua.lua_tostring(L, index);
                    }
                    return Convert.ChangeType(s.ToNumber(index), underlying);
                case LuaType.String:
                    return LuaDLL.Lua.lua_tostring(L, index);
                case LuaType.UserData:
                    return FastGetCSObj(L, index);
                case LuaType.Function:
                    return typeof(Delegate).IsAssignableFrom(type) ? GetDelegate(L, index, type) : null;
                case LuaType.Table:
                    if (bridges.TryGetValue(type, out var creator))
                    {
                        return creator(RefAt(s, index), env);
                    }
                    return type.IsAssignableFrom(typeof(LuaTable)) ? new LuaTable(RefAt(s, index), env) : null;
                default:
                    return null;
            }
        }

        public T GetDelegate<T>(RealStatePtr L, int index) where T : class => (T)(object)GetDelegate(L, index, typeof(T));

        Delegate GetDelegate(RealStatePtr L, int index, Type type)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            if (s.Type(index) == LuaType.UserData)
            {
                return FastGetCSObj(L, index) as Delegate;
            }
            if (s.Type(index) != LuaType.Function)
            {
                return null;
            }
            var function = new LuaFunctionRef(RefAt(s, index), env);
            Func<LuaFunctionRef, Delegate> factory;
            lock (delegateFactories)
            {
                if (!delegateFactories.TryGetValue(type, out factory))
                {
                    delegateFactories[type] = factory = DelegateFactory(type);
                }
            }
            return factory(function);
        }

        static readonly Dictionary<Type, Func<LuaFunctionRef, Delegate>> delegateFactories = new Dictionary<Type, Func<LuaFunctionRef, Delegate>>();

        /// <summary>Compiled once a delegate type: makes a T that calls the function and converts its first result.</summary>
        static Func<LuaFunctionRef, Delegate> DelegateFactory(Type type)
        {
            var function = Expression.Parameter(typeof(LuaFunctionRef), "function");
            var invoke = type.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var args = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
            Expression body = Expression.Call(function, typeof(LuaFunctionRef).GetMethod("Call"), args, Expression.Constant(invoke.ReturnType, typeof(Type)));
            body = invoke.ReturnType == typeof(void) ? Expression.Block(typeof(void), body) : (Expression)Expression.Convert(body, invoke.ReturnType);
            var make = Expression.Lambda(type, body, parameters);
            return Expression.Lambda<Func<LuaFunctionRef, Delegate>>(make, function).Compile();
        }

        public bool Assignable<T>(RealStatePtr L, int index) => Assignable(L, index, typeof(T));

        bool Assignable(RealStatePtr L, int index, Type type)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            switch (s.Type(index))
            {
                case LuaType.None:
                case LuaType.Nil:
                    return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
                case LuaType.Function:
                    return typeof(Delegate).IsAssignableFrom(type);
                case LuaType.Table:
                    return type.IsAssignableFrom(typeof(LuaTable)) || bridges.ContainsKey(type);
                case LuaType.Number:
                    return type == typeof(object) || type.IsPrimitive && type != typeof(bool) || type.IsEnum;
                case LuaType.String:
                    return type == typeof(string) || type == typeof(object);
                case LuaType.Boolean:
                    return type == typeof(bool) || type == typeof(object);
                case LuaType.UserData:
                    var o = FastGetCSObj(L, index);
                    return o == null || type.IsInstanceOfType(o);
                default:
                    return false;
            }
        }

        // ---- the userdata metatable ----

        const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;
        const BindingFlags Statics = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        int Index(RealStatePtr L)
        {
            var s = KeraLua.Lua.FromIntPtr(L);
            object obj = FastGetCSObj(L, 1);
            string key = LuaDLL.Lua.lua_tostring(L, 2);
            if (obj == null || key == null)
            {
                s.PushNil();
                return 1;
            }
            foreach (var reg in Chain(obj.GetType()))
            {
                if (reg.methods.TryGetValue(key, out int method))
                {
                    s.RawGetInteger(LuaRegistry.Index, method);
                    return 1;
                }
                if (reg.getters.TryGetValue(key, out var getter))
                {
                    return getter(L);
                }
            }
            if (!PushMember(L, obj.GetType(), obj, key))
            {
                s.PushNil();
            }
            return 1;
        }

        /// <summary>
        /// Pushes the public field, property or method named key of target, or of the type's
        /// statics when target is null; false when there is none.
        /// </summary>
        bool PushMember(RealStatePtr L, Type type, object target, string key)
        {
            var flags = target == null ? Statics : Members;
            var field = type.GetField(key, flags);
            if (field != null)
            {
                Push(L, field.GetValue(target));
                return true;
            }
            var property = type.GetProperty(key, flags, null, null, Type.EmptyTypes, null);
            if (property != null && property.CanRead)
            {
                Push(L, property.GetValue(target, null));
                return true;
            }
            if (!type.GetMethods(flags).Any(m => m.Name == key))
            {
                return false;
            }
            string id = type.FullName + (target == null ? "::" : ".") + key;
            if (!reflectedMethods.TryGetValue(id, out int fref))
            {
                env.PushCSFunction(p => CallMethod(p, type, key, flags));
                reflectedMethods[id] = fref = S.Ref(LuaRegistry.Index);
            }
            LuaDLL.Lua.lua_getref(L, fref);
            return true;
        }

        /// <summary>
        /// Sets the public field or property named key of target, or of the type's statics when
        /// target is null, to the value at 3; false when there is none that can be written.
        /// </summary>
        bool SetMember(RealStatePtr L, Type type, object target, string key)
        {
            var flags = target == null ? Statics : Members;
            var field = type.GetField(key, flags);
            var property = type.GetProperty(key, flags, null, null, Type.EmptyTypes, null);
            if (field != null && !field.IsLiteral && !(field.IsStatic && field.IsInitOnly))
            {
                field.SetValue(target, GetObject(L, 3, field.FieldType));
            }
            else if (property != null && property.CanWrite)
            {
                property.SetValue(target, GetObject(L, 3, property.PropertyType), null);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>Lua's arguments from first on; an optional parameter that Lua left out takes its default.</summary>
        object[] Arguments(RealStatePtr L, ParameterInfo[] parameters, int first)
        {
            int top = LuaDLL.Lua.lua_gettop(L);
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                args[i] = first + i > top && parameters[i].IsOptional ? Type.Missing : GetObject(L, first + i, parameters[i].ParameterType);
            }
            return args;
        }

        /// <summary>
        /// The overload that Lua's arguments from first on fit, by their number and types, with any
        /// parameters left over optional; the one with the fewest parameters wins.
        /// </summary>
        MethodBase Resolve(IEnumerable<MethodBase> overloads, RealStatePtr L, int first)
        {
            int count = LuaDLL.Lua.lua_gettop(L) - first + 1;
            return overloads.Where(m => !m.IsGenericMethodDefinition)
                .Select(m => (method: m, parameters: m.GetParameters()))
                .Where(m => m.parameters.Length >= count && m.parameters.Skip(count).All(p => p.IsOptional)
                    && m.parameters.Take(count).Select((p, i) => Assignable(L, first + i, p.ParameterType)).All(ok => ok))
                .OrderBy(m => m.parameters.Length)
                .Select(m => m.method)
                .FirstOrDefault();
        }

        int Invoke(RealStatePtr L, MethodBase method, object self, int first, string name)
        {
            if (method == null)
            {
                return LuaDLL.Lua.luaL_error(L, "invalid arguments to " + name);
            }
            object result;
            try
            {
                var args = Arguments(L, method.GetParameters(), first);
                result = method is ConstructorInfo constructor ? constructor.Invoke(args) : method.Invoke(self, args);
            }
            catch (TargetInvocationException e)
            {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + e.InnerException);
            }
            if (method is MethodInfo info && info.ReturnType == typeof(void))
            {
                return 0;
            }
            Push(L, result);
            return 1;
        }

        /// <summary>A static method takes Lua's arguments from 1; an instance method is called on the object at 1 with the rest.</summary>
        int CallMethod(RealStatePtr L, Type type, string name, BindingFlags flags)
        {
            bool isStatic = flags == Statics;
            object self = isStatic ? null : FastGetCSObj(L, 1);
            int first = isStatic ? 1 : 2;
            var method = !isStatic && self == null ? null : Resolve(type.GetMethods(flags).Where(m => m.Name == name), L, first);
            return Invoke(L, method, self, first, type.Name + "." + name);
        }

        // ---- class tables: static members by reflection ----

        int StaticIndex(RealStatePtr L, Type type)
        {
            string key = LuaDLL.Lua.lua_tostring(L, 2);
            if (key != null && PushMember(L, type, null, key))
            {
                return 1;
            }
            var nested = key == null ? null : type.GetNestedType(key);
            if (nested != null)
            {
                PushClass(L, nested);
            }
            else
            {
                KeraLua.Lua.FromIntPtr(L).PushNil();
            }
            return 1;
        }

        int StaticNewIndex(RealStatePtr L, Type type)
        {
            string key = LuaDLL.Lua.lua_tostring(L, 2);
            if (key == null || !SetMember(L, type, null, key))
            {
                return LuaDLL.Lua.luaL_error(L, "no static field " + key + " in " + type.Name);
            }
            return 0;
        }

        int NewIndex(RealStatePtr L)
        {
            object obj = FastGetCSObj(L, 1);
            string key = LuaDLL.Lua.lua_tostring(L, 2);
            if (obj == null || key == null)
            {
                return LuaDLL.Lua.luaL_error(L, "cannot set a field of this object");
            }
            foreach (var reg in Chain(obj.GetType()))
            {
                if (reg.setters.TryGetValue(key, out var setter))
                {
                    KeraLua.Lua.FromIntPtr(L).Remove(2);
                    return setter(L);
                }
            }
            if (!SetMember(L, obj.GetType(), obj, key))
            {
                return LuaDLL.Lua.luaL_error(L, "no such field " + key + " in " + obj.GetType().Name);
            }
            return 0;
        }

        int CallDelegate(RealStatePtr L)
        {
            if (!(FastGetCSObj(L, 1) is Delegate d))
            {
                return LuaDLL.Lua.luaL_error(L, "attempt to call a c# object");
            }
            var method = d.Method;
            object result;
            try
            {
                result = d.DynamicInvoke(Arguments(L, d.GetType().GetMethod("Invoke").GetParameters(), 2));
            }
            catch (TargetInvocationException e)
            {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + e.InnerException);
            }
            if (d.GetType().GetMethod("Invoke").ReturnType == typeof(void))
            {
                return 0;
            }
            Push(L, result);
            return 1;
        }

        int ToStringMeta(RealStatePtr L)
        {
            Push(L, FastGetCSObj(L, 1)?.ToString() ?? "null");
            return 1;
        }

        int Collect(RealStatePtr L)
        {
            int slot = Slot(KeraLua.Lua.FromIntPtr(L), 1);
            if (slot >= 0 && slot < objects.Count && objects[slot] != null)
            {
                reverse.Remove(objects[slot]);
                objects[slot] = null;
                freeSlots.Push(slot);
            }
            return 0;
        }
    }

    public class ObjectTranslatorPool
    {
        readonly Dictionary<RealStatePtr, ObjectTranslator> translators = new Dictionary<RealStatePtr, ObjectTranslator>();

        public static ObjectTranslatorPool Instance { get; } = new ObjectTranslatorPool();

        internal void Add(RealStatePtr L, ObjectTranslator translator)
        {
            lock (translators) translators[L] = translator;
        }

        internal void Remove(RealStatePtr L)
        {
            lock (translators) translators.Remove(L);
        }

        /// <summary>The translator of the state, or of the main state a Lua thread belongs to.</summary>
        public ObjectTranslator Find(RealStatePtr L)
        {
            lock (translators)
            {
                if (translators.TryGetValue(L, out var translator))
                {
                    return translator;
                }
                var s = KeraLua.Lua.FromIntPtr(L);
                s.RawGetInteger(LuaRegistry.Index, (long)LuaRegistryIndex.MainThread);
                var main = s.ToThread(-1);
                s.Pop(1);
                return main != null && translators.TryGetValue(main.Handle, out translator) ? translator : null;
            }
        }
    }

    public static class Utils
    {
        public const int METHOD_IDX = 1;
        public const int GETTER_IDX = 2;
        public const int SETTER_IDX = 3;

        public static void BeginObjectRegister(Type type, RealStatePtr L, ObjectTranslator translator, int meta_count, int method_count, int getter_count, int setter_count, int type_id = -1)
        {
            translator.BeginRegister(type);
        }

        public static void RegisterFunc(RealStatePtr L, int idx, string name, LuaDLL.lua_CSFunction func)
        {
            ObjectTranslatorPool.Instance.Find(L).RegisterFunc(idx, name, func);
        }

        /// <summary>
        /// Empty in this stub, unlike xLua, where this call builds the type's metatable. Here
        /// csIndexer, csNewIndexer, base_type and the array indexers are ignored. Index and
        /// NewIndex walk BaseType through Chain, using the getters, setters and methods that
        /// BeginObjectRegister and RegisterFunc recorded, and fall back to reflection after that.
        /// </summary>
        public static void EndObjectRegister(Type type, RealStatePtr L, ObjectTranslator translator, LuaDLL.lua_CSFunction csIndexer, LuaDLL.lua_CSFunction csNewIndexer, Type base_type, LuaDLL.lua_CSFunction arrayIndexer, LuaDLL.lua_CSFunction arrayNewIndexer)
        {
        }

        /// <summary>Makes the type's class table, reachable from Lua as CS.namespace.Name; calling it runs creator.</summary>
        public static void BeginClassRegister(Type type, RealStatePtr L, LuaDLL.lua_CSFunction creator, int class_field_count, int static_getter_count, int static_setter_count)
        {
            ObjectTranslatorPool.Instance.Find(L).RegisterClass(type, creator);
        }

        public static void EndClassRegister(Type type, RealStatePtr L, ObjectTranslator translator)
        {
        }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(RealStatePtr L);

    /// <summary>The C API calls the code makes, on KeraLua.</summary>
    public static class Lua
    {
        static KeraLua.Lua S(RealStatePtr L) => KeraLua.Lua.FromIntPtr(L);

        public static int load_error_func(RealStatePtr L, int Ref)
        {
            var s = S(L);
            if (Ref < 0)
            {
                s.PushNil();
            }
            else
            {
                s.RawGetInteger(LuaRegistry.Index, Ref);
            }
            return s.GetTop();
        }

        /// <summary>Hands the message to the Lua-side wrapper, which raises it once this function has returned.</summary>
        public static int luaL_error(RealStatePtr L, string message)
        {
            var s = S(L);
            s.GetField((int)LuaRegistry.Index, "xlua_err");
            lua_pushstring(L, message);
            return 2;
        }

        public static void lua_getref(RealStatePtr L, int reference) => S(L).RawGetInteger(LuaRegistry.Index, reference);
        public static int lua_gettop(RealStatePtr L) => S(L).GetTop();
        public static bool lua_isfunction(RealStatePtr L, int index) => S(L).IsFunction(index);
        public static bool lua_isnil(RealStatePtr L, int index) => S(L).IsNil(index);
        /// <summary>
        /// Runs in a finally block, where Mono holds back Thread.Abort (SocketIO aborts its queue
        /// thread), so an abort is raised only once the call is back in C#, never across Lua's frames.
        /// </summary>
        public static int lua_pcall(RealStatePtr L, int nArgs, int nResults, int errfunc)
        {
            int status = 0;
            try
            {
            }
            finally
            {
                status = (int)S(L).PCall(nArgs, nResults, errfunc);
            }
            return status;
        }
        public static void lua_pop(RealStatePtr L, int amount) => S(L).Pop(amount);
        public static void lua_pushstring(RealStatePtr L, string str) => S(L).PushBuffer(Encoding.UTF8.GetBytes(str ?? ""));
        public static void lua_pushvalue(RealStatePtr L, int index) => S(L).PushCopy(index);
        public static void lua_remove(RealStatePtr L, int index) => S(L).Remove(index);
        public static void lua_settop(RealStatePtr L, int newTop) => S(L).SetTop(newTop);
        public static bool lua_toboolean(RealStatePtr L, int index) => S(L).ToBoolean(index);
        public static double lua_tonumber(RealStatePtr L, int index) => S(L).ToNumber(index);
        public static LuaTypes lua_type(RealStatePtr L, int index) => (LuaTypes)(int)S(L).Type(index);
        public static void xlua_pushasciistring(RealStatePtr L, string str) => S(L).PushString(str);
        public static void xlua_pushinteger(RealStatePtr L, int value) => S(L).PushInteger(value);
        public static int xlua_tointeger(RealStatePtr L, int index) => (int)S(L).ToNumber(index);

        public static string lua_tostring(RealStatePtr L, int index)
        {
            var s = S(L);
            var type = s.Type(index);
            if (type != LuaType.String && type != LuaType.Number)
            {
                return null;
            }
            var bytes = s.ToBuffer(index, false);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>t[k] for the table at idx and the key on top, run protected: the key is replaced by the value (or the error).</summary>
        public static int xlua_pgettable(RealStatePtr L, int idx)
        {
            var s = S(L);
            idx = s.AbsIndex(idx);
            s.GetField((int)LuaRegistry.Index, "xlua_pget");
            s.PushCopy(idx);
            s.PushCopy(-3);
            int status = lua_pcall(L, 2, 1, 0);
            s.Remove(-2);
            return status;
        }
    }
}
