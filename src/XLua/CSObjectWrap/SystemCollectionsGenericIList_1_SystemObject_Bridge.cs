/*
 * Presents a Lua object, held through a registry reference, as a C# IList<object>, so C# code can
 * use a list implemented in Lua through the standard interface. Each member looks up a method of
 * the same name on the Lua object (get_Item and set_Item for the indexer) and calls it with the
 * object as self. It then converts any result back through the environment's translator and
 * restores the Lua stack to its height before the call. Count and IsReadOnly are read as plain
 * fields instead of being called. Lookup errors, call errors and lookups that find no function all
 * become C# exceptions raised by the LuaEnv.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using System.Collections.Generic;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Keeps no state of its own; it uses the reference and environment held by LuaBase, and every
    /// member shares the single stack of luaEnv.L. Members are explicit interface implementations,
    /// so they can be reached only through an IList&lt;object&gt; or ICollection&lt;object&gt;
    /// reference.
    /// </summary>
    public class SystemCollectionsGenericIList_1_SystemObject_Bridge : LuaBase, IList<object>
    {
        /// <summary>
        /// Static factory that forwards to the constructor and returns the bridge typed as LuaBase.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {            return new SystemCollectionsGenericIList_1_SystemObject_Bridge(reference, luaenv);
        }

        /// <summary>
        /// Passes the reference and environment straight to LuaBase; nothing else is set up here.
        /// </summary>
        public SystemCollectionsGenericIList_1_SystemObject_Bridge(int reference, LuaEnv luaenv): base(reference, luaenv)
        {
        }
        int IList<object>.IndexOf( object item)
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            // Pushes the error handler and returns its stack index. The same value later serves as
            // the pcall handler index, and oldTop - 1 is the stack height before this method ran.
            // For example, with 3 values already on the stack the handler sits at 4, so oldTop is
            // 4.
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                // Pushes the Lua object and then the method name, so the name sits directly above
                // the object.
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "IndexOf");
            
                // Replaces the name on top with obj[name] through a protected lookup, so an error
                // raised inside an __index metamethod comes back as a nonzero status rather than
                // unwinding the C# frame. The error path unwinds to oldTop - 1, which also drops
                // the handler.
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                // A missing method reads as nil and fails this check, so a descriptive message is
                // pushed before the exception is raised.
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function IndexOf");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                // Copies the object above the function and then removes the original below it. The
                // stack goes from handler, obj, func to handler, func, obj, which is a method call
                // with the object as its first argument.
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                // PushAny chooses the Lua representation from the item's runtime type, so null and
                // boxed values are both accepted here.
                translator.PushAny(L, item);
                
                // Two arguments (self and item) and one result, with the handler at oldTop
                // formatting any error.
                if (LuaAPI.lua_pcall(L, 2, 1, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }                
                // pcall replaces the function and its arguments with the result, so it lands at
                // oldTop + 1. In the example above that is slot 5. The returned integer is passed
                // through unchanged, with no adjustment between Lua and C# index bases.
                int __gen_ret = LuaAPI.xlua_tointeger(L, oldTop + 1);
            // Drops the result and the handler together, leaving the stack at the height it had on
            // entry.
            LuaAPI.lua_settop(L, oldTop - 1);
            return __gen_ret;
        }
        
        void IList<object>.Insert( int index, object item)
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Insert");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Insert");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // The C# index is pushed as given, so the Lua Insert must treat it as a zero-based
                // position if it is to match IList semantics.
                LuaAPI.xlua_pushinteger(L, index);
                
                translator.PushAny(L, item);
                
                // Three arguments (self, index, item) and no results are requested, so only the
                // handler remains above the entry height afterwards.
                if (LuaAPI.lua_pcall(L, 3, 0, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_settop(L, oldTop - 1);
        }
        
        /// <summary>
        /// Only an integer is pushed, so the translator is not needed here.
        /// </summary>
        void IList<object>.RemoveAt( int index)
        {
            var L = luaEnv.L;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "RemoveAt");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function RemoveAt");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, index);
                
                if (LuaAPI.lua_pcall(L, 2, 0, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_settop(L, oldTop - 1);
        }
        
        /// <summary>
        /// Calls the same Lua GetEnumerator as the generic overload below; only the conversion type
        /// differs.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function GetEnumerator");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                // One argument, the object itself, and one result.
                if (LuaAPI.lua_pcall(L, 1, 1, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }                
                // GetObject converts the Lua result toward IEnumerator, and the cast throws if the
                // converted value does not implement that interface.
                System.Collections.IEnumerator __gen_ret = (System.Collections.IEnumerator)translator.GetObject(L, oldTop + 1, typeof(System.Collections.IEnumerator));
            LuaAPI.lua_settop(L, oldTop - 1);
            return __gen_ret;
        }
        
        void ICollection<object>.Add( object item)
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Add");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Add");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                // Add passes self and item and discards any value the Lua method returns.
                translator.PushAny(L, item);
                
                if (LuaAPI.lua_pcall(L, 2, 0, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_settop(L, oldTop - 1);
        }
        
        void ICollection<object>.Clear()
        {
            var L = luaEnv.L;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Clear");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Clear");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                // Clear passes only self, so the call takes one argument and requests no results.
                if (LuaAPI.lua_pcall(L, 1, 0, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_settop(L, oldTop - 1);
        }
        
        bool ICollection<object>.Contains( object item)
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Contains");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Contains");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                translator.PushAny(L, item);
                
                if (LuaAPI.lua_pcall(L, 2, 1, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }                
                // lua_toboolean follows Lua truthiness: a nil or false result gives false, and any
                // other value, including 0, gives true.
                bool __gen_ret = LuaAPI.lua_toboolean(L, oldTop + 1);
            LuaAPI.lua_settop(L, oldTop - 1);
            return __gen_ret;
        }
        
        void ICollection<object>.CopyTo( object[] array, int arrayIndex)
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "CopyTo");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function CopyTo");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // The array is pushed with Push instead of PushAny, followed by arrayIndex
                // unchanged, so the Lua CopyTo receives three arguments including self.
                translator.Push(L, array);
                LuaAPI.xlua_pushinteger(L, arrayIndex);
                
                if (LuaAPI.lua_pcall(L, 3, 0, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_settop(L, oldTop - 1);
        }
        
        bool ICollection<object>.Remove( object item)
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Remove");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Remove");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                translator.PushAny(L, item);
                
                if (LuaAPI.lua_pcall(L, 2, 1, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }                
                // As in Contains, a Lua method that returns nothing yields nil here, which reads
                // as false.
                bool __gen_ret = LuaAPI.lua_toboolean(L, oldTop + 1);
            LuaAPI.lua_settop(L, oldTop - 1);
            return __gen_ret;
        }
        
        System.Collections.Generic.IEnumerator<object> System.Collections.Generic.IEnumerable<object>.GetEnumerator()
        {
            var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function GetEnumerator");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                if (LuaAPI.lua_pcall(L, 1, 1, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }                
                // Same lookup and call as the non-generic enumerator; the result is converted to
                // IEnumerator<object> and cast to it.
                System.Collections.Generic.IEnumerator<object> __gen_ret = (System.Collections.Generic.IEnumerator<object>)translator.GetObject(L, oldTop + 1, typeof(System.Collections.Generic.IEnumerator<object>));
            LuaAPI.lua_settop(L, oldTop - 1);
            return __gen_ret;
        }
        
        int ICollection<object>.Count
        {
            get
            {
                var L = luaEnv.L;
                // This getter pushes no error handler, so oldTop is simply the current top and
                // error unwinding returns straight to it.
                int oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Count");
                // Count is read as a field of the Lua object, not called, so the Lua side must
                // keep it as a value rather than a function.
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop);
                }
                // The field value sits on top at -1, above the Lua object.
                int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                // Pops the value and the object, restoring the entry height.
                LuaAPI.lua_pop(L, 2);
                return __gen_ret;
            }
        }
        
        bool ICollection<object>.IsReadOnly
        {
            get
            {
                var L = luaEnv.L;
                int oldTop = LuaAPI.lua_gettop(L);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "IsReadOnly");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop);
                }
                // A missing IsReadOnly field reads as nil, which lua_toboolean turns into false.
                bool __gen_ret = LuaAPI.lua_toboolean(L, -1);
                LuaAPI.lua_pop(L, 2);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// Indexer get and set map to the Lua methods get_Item and set_Item, using the same call
        /// pattern as the methods above.
        /// </summary>
        object IList<object>.this[int index]
        {
            get
            {
                var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "get_Item");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function get_Item");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // The index is pushed unchanged as the single argument after self.
                LuaAPI.xlua_pushinteger(L, index);
                
                if (LuaAPI.lua_pcall(L, 2, 1, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }                
                // The result is converted with object as the target type, so the translator's
                // default mapping for the Lua value decides its C# type.
                object __gen_ret = translator.GetObject(L, oldTop + 1, typeof(object));
            LuaAPI.lua_settop(L, oldTop - 1);
            return __gen_ret;
            }
            set
            {
                var L = luaEnv.L;
            var translator = luaEnv.translator;
            int oldTop = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "set_Item");
            
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
        
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function set_Item");
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                // Pushes the index and then the new value, giving set_Item three arguments
                // including self; no result is read.
                LuaAPI.xlua_pushinteger(L, index);
                
                translator.PushAny(L, value);
                
                if (LuaAPI.lua_pcall(L, 3, 0, oldTop) != 0)
                {
                    luaEnv.ThrowExceptionFromError(oldTop - 1);
                }
                LuaAPI.lua_settop(L, oldTop - 1);
            }
        }
        
	}
}
