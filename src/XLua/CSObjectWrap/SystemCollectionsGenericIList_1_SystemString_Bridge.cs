/*
 * Exposes a Lua table as a C# IList<string>, so C# callers run Lua code whenever they use the
 * list. Each method and the indexer follow one stack sequence: push the error handler, push the
 * table held by luaReference, look up a function named after the member, call it with the table as
 * the first argument plus the converted C# arguments, read any result, and then reset the stack.
 * Count and IsReadOnly read table fields instead of calling functions. The class keeps no fields
 * of its own, and every call runs on luaEnv.L.
 */
namespace XLua.CSObjectWrap
{
    using XLua;
    using System.Collections.Generic;
    using LuaAPI = XLua.LuaDLL.Lua;
    using RealStatePtr = System.IntPtr;

    /// <summary>
    /// Every interface member is implemented explicitly, so these members can only be reached
    /// through an IList&lt;string&gt;, ICollection&lt;string&gt; or IEnumerable reference, not
    /// through the class type itself.
    /// </summary>
    public class SystemCollectionsGenericIList_1_SystemString_Bridge : LuaBase, System.Collections.Generic.IList<string>
    {
        /// <summary>
        /// Static factory that only runs the constructor, for callers that need a method rather
        /// than a constructor; it adds no state.
        /// </summary>
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new SystemCollectionsGenericIList_1_SystemString_Bridge(reference, luaenv);
        }

        /// <summary>
        /// The reference identifies the Lua table that every member later pushes with lua_getref;
        /// the constructor only forwards both values to LuaBase.
        /// </summary>
        public SystemCollectionsGenericIList_1_SystemString_Bridge(int reference, LuaEnv luaenv) 
            : base(reference, luaenv)
        {
        }

        /// <summary>
        /// Trace with __cnt = 4: the table goes to 5, and the key goes to 6 and is then replaced by
        /// the function; the table is copied to 7, and the original at 5 is removed, leaving
        /// function 5, self 6, item 7. After pcall the single result sits at 5, and settop(3) drops
        /// it together with the handler.
        /// </summary>
        int System.Collections.Generic.IList<string>.IndexOf(string item)
        {
            RealStatePtr L = luaEnv.L;
            // The code uses __cnt as the stack index of the error handler, which is passed to
            // pcall; __cnt - 1 is the stack height before the handler, and every exit path
            // restores that height.
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "IndexOf");
            // xlua_pgettable replaces the key on top with the table's value for that key; a
            // nonzero status means the lookup raised an error, which is then turned into a C#
            // exception.
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            // A missing or non-function field would make pcall fail with a vaguer message, so the
            // message naming the member is pushed as the error object before throwing.
            if(!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function IndexOf");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            // Copying the table above the function and then deleting the original places the table
            // as the first argument, giving the Lua function method-style self access.
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            LuaAPI.lua_pushstring(L, item);
            
            // Two arguments: the table as self and the searched string; exactly one result is
            // kept.
            if (LuaAPI.lua_pcall(L, 2, 1, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
                
            // After the call the function and arguments are gone, so the single result occupies
            // the slot just above the handler.
            int __gen_ret = LuaAPI.xlua_tointeger(L, __cnt + 1);
            // Removes the result and the handler in one step, returning the stack to its height
            // before the call.
            LuaAPI.lua_settop(L, __cnt - 1);
            return __gen_ret;
            
        }
        
        /// <summary>
        /// The index is passed unchanged, so whether it counts from 0 or from 1 is decided by the
        /// Lua Insert function.
        /// </summary>
        void System.Collections.Generic.IList<string>.Insert(int index, string item)
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "Insert");
            if( 0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if(!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function Insert");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            LuaAPI.xlua_pushinteger(L, index);
            LuaAPI.lua_pushstring(L, item);
            // Three arguments (self, index, item) and zero results, so nothing needs to be read
            // back before the reset.
            if (LuaAPI.lua_pcall(L, 3, 0, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            LuaAPI.lua_settop(L, __cnt - 1);
            
        }
        
        /// <summary>
        /// Same sequence as Insert, but only the index follows the self argument.
        /// </summary>
        void System.Collections.Generic.IList<string>.RemoveAt(int index)
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "RemoveAt");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if(!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function RemoveAt");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            LuaAPI.xlua_pushinteger(L, index);

            if (LuaAPI.lua_pcall(L, 2, 0, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            // With zero results only the handler remains above the old top, and settop removes it.
            LuaAPI.lua_settop(L, __cnt - 1);
            
        }
        
		/// <summary>
		/// The non-generic enumerator calls the same Lua GetEnumerator function as the generic
		/// version further down; only the requested conversion type differs.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            ObjectTranslator translator = luaEnv.translator;

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
            if(0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if(!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function GetEnumerator");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            
            if (LuaAPI.lua_pcall(L, 1, 1, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            
            // The Lua return value is converted by the environment's translator into an
            // IEnumerator; the cast then requires the converted object to be of that type.
            System.Collections.IEnumerator __gen_ret = (System.Collections.IEnumerator)translator.GetObject(L, __cnt + 1, typeof(System.Collections.IEnumerator));
            LuaAPI.lua_settop(L, __cnt - 1);
            return __gen_ret;
            
        }
        
        /// <summary>
        /// Add passes the string as the only argument after self and expects no result.
        /// </summary>
        void System.Collections.Generic.ICollection<string>.Add(string item)
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "Add");
            if(0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if (!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function Add");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            LuaAPI.lua_pushstring(L, item);
            
            if (LuaAPI.lua_pcall(L, 2, 0, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            LuaAPI.lua_settop(L, __cnt - 1);
            
        }
        
        /// <summary>
        /// Clear passes only the table itself, so pcall receives one argument.
        /// </summary>
        void System.Collections.Generic.ICollection<string>.Clear()
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "Clear");
            if(0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if (!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function Clear");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            
            if (LuaAPI.lua_pcall(L, 1, 0, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            LuaAPI.lua_settop(L, __cnt - 1);
            
        }
        
        /// <summary>
        /// Contains runs the Lua function and reads its one result as a boolean.
        /// </summary>
        bool System.Collections.Generic.ICollection<string>.Contains(string item)
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "Contains");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if (!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function Contains");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            LuaAPI.lua_pushstring(L, item);
            
            if (LuaAPI.lua_pcall(L, 2, 1, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
                
            // lua_toboolean follows Lua truthiness: only nil and false give false, so a result of
            // 0 or an empty string counts as true.
            bool __gen_ret = LuaAPI.lua_toboolean(L, __cnt + 1);
            LuaAPI.lua_settop(L, __cnt - 1);
            return __gen_ret;
            
        }
        
        /// <summary>
        /// CopyTo is passed the C# array and start index; any filling of the array happens inside
        /// the Lua function.
        /// </summary>
        void System.Collections.Generic.ICollection<string>.CopyTo(string[] array, int arrayIndex)
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            ObjectTranslator translator = luaEnv.translator;

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "CopyTo");
            if(0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if(!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function CopyTo");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            // Unlike the string arguments, the array goes through the translator, because
            // lua_pushstring only handles strings.
            translator.Push(L, array);
            LuaAPI.xlua_pushinteger(L, arrayIndex);

            if (LuaAPI.lua_pcall(L, 3, 0, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            LuaAPI.lua_settop(L, __cnt - 1);
            
        }
        
        /// <summary>
        /// Remove returns the Lua function's result read as a Lua truth value, so a function that
        /// returns nothing yields false.
        /// </summary>
        bool System.Collections.Generic.ICollection<string>.Remove(string item)
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "Remove");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if (!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function Remove");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            LuaAPI.lua_pushstring(L, item);
            
            if (LuaAPI.lua_pcall(L, 2, 1, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
                
            bool __gen_ret = LuaAPI.lua_toboolean(L, __cnt + 1);
            LuaAPI.lua_settop(L, __cnt - 1);
            return __gen_ret;
            
        }
        
        /// <summary>
        /// The generic enumerator requests IEnumerator&lt;string&gt; from the translator, and the
        /// cast requires the converted object to be of that type.
        /// </summary>
        System.Collections.Generic.IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
        {
            RealStatePtr L = luaEnv.L;
            int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            ObjectTranslator translator = luaEnv.translator;

            LuaAPI.lua_getref(L, luaReference);

            LuaAPI.xlua_pushasciistring(L, "GetEnumerator");
            if(0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }

            if(!LuaAPI.lua_isfunction(L, -1))
            {
                LuaAPI.xlua_pushasciistring(L, "no such function GetEnumerator");
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            
            if (LuaAPI.lua_pcall(L, 1, 1, __cnt) != 0)
                luaEnv.ThrowExceptionFromError(__cnt - 1);
            
            System.Collections.Generic.IEnumerator<string> __gen_ret = (System.Collections.Generic.IEnumerator<string>)translator.GetObject(L, __cnt + 1, typeof(System.Collections.Generic.IEnumerator<string>));
            LuaAPI.lua_settop(L, __cnt - 1);
            return __gen_ret;
            
        }
        
        
        
        /// <summary>
        /// Count is read as a plain field of the table, whatever the lookup yields, not by calling
        /// a Lua function.
        /// </summary>
        int System.Collections.Generic.ICollection<string>.Count
        {
            get {
                RealStatePtr L = luaEnv.L;
                // No error handler is pushed here, so the saved top is passed unchanged to
                // ThrowExceptionFromError instead of __cnt - 1.
                int __cnt = LuaAPI.lua_gettop(L);
                
                LuaAPI.lua_getref(L, luaReference);
            LuaAPI.xlua_pushasciistring(L, "Count");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt);
            }

                // The field value is read from the top of the stack, where xlua_pgettable left it.
                int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                // Pops the field value and the table, leaving the stack as it was on entry.
                LuaAPI.lua_pop(L, 2);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// IsReadOnly is read as a table field in the same way as Count, with the value converted
        /// by Lua truthiness, so a missing field gives false.
        /// </summary>
        bool System.Collections.Generic.ICollection<string>.IsReadOnly
        {
            get {
                RealStatePtr L = luaEnv.L;
                int __cnt = LuaAPI.lua_gettop(L);
                
                LuaAPI.lua_getref(L, luaReference);
            LuaAPI.xlua_pushasciistring(L, "IsReadOnly");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(__cnt);
            }

                bool __gen_ret = LuaAPI.lua_toboolean(L, -1);
                LuaAPI.lua_pop(L, 2);
                return __gen_ret;
            }
        }
        
        /// <summary>
        /// The indexer maps reads to a Lua function named get_Item and writes to one named
        /// set_Item, passing the index unchanged.
        /// </summary>
        string System.Collections.Generic.IList<string>.this[int index]
        {
            get {
                RealStatePtr L = luaEnv.L;
                int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "get_Item");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(__cnt - 1);
                }

                if(!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function get_Item");
                    luaEnv.ThrowExceptionFromError(__cnt - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, index);

                if (LuaAPI.lua_pcall(L, 2, 1, __cnt) != 0)
                    luaEnv.ThrowExceptionFromError(__cnt - 1);
                    
                // The result at __cnt + 1 is converted with lua_tostring before the stack is
                // reset.
                string __gen_ret = LuaAPI.lua_tostring(L, __cnt + 1);
                LuaAPI.lua_settop(L, __cnt - 1);
                return __gen_ret;
                
            }
			// The setter passes self, the index and the new value, and expects no result.
			set
            {
                RealStatePtr L = luaEnv.L;
                int __cnt = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);

                LuaAPI.lua_getref(L, luaReference);

                LuaAPI.xlua_pushasciistring(L, "set_Item");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(__cnt - 1);
                }

                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function set_Item");
                    luaEnv.ThrowExceptionFromError(__cnt - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, index);
                // value is the string assigned through the indexer, pushed after the index as the
                // third argument.
                LuaAPI.lua_pushstring(L, value);

                if (LuaAPI.lua_pcall(L, 3, 0, __cnt) != 0)
                    luaEnv.ThrowExceptionFromError(__cnt - 1);
                // Only the handler remains above the old height here, and this call removes it.
                LuaAPI.lua_settop(L, __cnt - 1);
				
            }
        }
        
		
	}
}
