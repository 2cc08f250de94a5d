/*
 * Exposes Calveno.UI.PhotoControl to Lua through xLua. __Register fills the type's Lua tables with
 * three instance methods, four field getter/setter pairs and a constructor. The method, getter and
 * setter callbacks follow one path: find the ObjectTranslator for the Lua state, read the
 * PhotoControl from stack slot 1, convert the later slots to C# values, touch the member, and
 * return how many values were pushed back to Lua. Any C# exception raised on the way becomes a Lua
 * error through luaL_error, so it never crosses into native Lua code.
 */
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;

    public class CalvenoUIPhotoControlWrap
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type type = typeof(Calveno.UI.PhotoControl);
            // The counts 0, 3, 4, 4 are the meta-method, method, getter and setter counts, and
            // they match the registrations below; update them together when a member is added or
            // removed.
            Utils.BeginObjectRegister(type, L, translator, 0, 3, 4, 4, -1);

            Utils.RegisterFunc(L, Utils.METHOD_IDX, "StartCamera", new LuaCSFunction(_m_StartCamera));
            Utils.RegisterFunc(L, Utils.METHOD_IDX, "GalleryUsePhoto", new LuaCSFunction(_m_GalleryUsePhoto));
            Utils.RegisterFunc(L, Utils.METHOD_IDX, "OnGetTextureFromPath", new LuaCSFunction(_m_OnGetTextureFromPath));

            Utils.RegisterFunc(L, Utils.GETTER_IDX, "callback", new LuaCSFunction(_g_get_callback));
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "_camera", new LuaCSFunction(_g_get__camera));
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "_editor", new LuaCSFunction(_g_get__editor));
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "btnPhoto", new LuaCSFunction(_g_get_btnPhoto));

            Utils.RegisterFunc(L, Utils.SETTER_IDX, "callback", new LuaCSFunction(_s_set_callback));
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "_camera", new LuaCSFunction(_s_set__camera));
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "_editor", new LuaCSFunction(_s_set__editor));
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "btnPhoto", new LuaCSFunction(_s_set_btnPhoto));

            Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);

            // Registers __CreateInstance as the constructor; no static getters or setters are
            // added, so the class side only allows construction.
            Utils.BeginClassRegister(type, L, new LuaCSFunction(__CreateInstance), 1, 0, 0);
            Utils.EndClassRegister(type, L, translator);
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int __CreateInstance(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Only a call with exactly one stack value is accepted, so passing any constructor
                // argument from Lua skips this branch and ends in the invalid-arguments error.
                if (LuaAPI.lua_gettop(L) == 1)
                {
                    Calveno.UI.PhotoControl instance = new Calveno.UI.PhotoControl();
                    translator.Push(L, instance);
                    return 1;
                }
            }
            catch (System.Exception e)
            {
                // luaL_error raises the Lua error itself; the return statement only satisfies the
                // C# signature.
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to Calveno.UI.PhotoControl constructor!");
        }

        /// <summary>
        /// Checks the required StartCamera slots: slot 2 must be a string or nil, slots 3 to 7 must
        /// be numbers, and slot 8 must convert to Action&lt;int, string, Sprite&gt;. For example
        /// photo:StartCamera("a", 256, 256, 0, 0, 1, fn) passes, while a table in slot 4 makes the
        /// overload check fail.
        /// </summary>
        static bool HasStartCameraArguments(RealStatePtr L, ObjectTranslator translator)
        {
            if (!(LuaAPI.lua_isnil(L, 2) || LuaAPI.lua_type(L, 2) == LuaTypes.LUA_TSTRING))
            {
                return false;
            }
            // Slots 3, 4 and 7 are later read as integers and 5 and 6 as floats, but this test
            // only needs the Lua number type for each.
            for (int index = 3; index <= 7; index++)
            {
                if (LuaAPI.lua_type(L, index) != LuaTypes.LUA_TNUMBER)
                {
                    return false;
                }
            }
            return translator.Assignable<System.Action<int, string, UnityEngine.Sprite>>(L, 8);
        }

        /// <summary>
        /// Returns true when every slot from first to last holds a Lua boolean. An empty range,
        /// such as first 9 and last 8 when StartCamera gets no optional flags, skips the loop and
        /// returns true.
        /// </summary>
        static bool AreBooleans(RealStatePtr L, int first, int last)
        {
            for (int index = first; index <= last; index++)
            {
                if (LuaAPI.lua_type(L, index) != LuaTypes.LUA_TBOOLEAN)
                {
                    return false;
                }
            }
            return true;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _m_StartCamera(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);

                int paramCount = LuaAPI.lua_gettop(L);
                // Slot 1 is the PhotoControl, slots 2 to 8 are required and slots 9 to 11 are
                // optional flags. With 10 values, slots 9 and 10 must be booleans and showCamera
                // takes its default; with 12 values the range test fails and the call ends in the
                // invalid-arguments error.
                if (paramCount >= 8 && paramCount <= 11
                    && HasStartCameraArguments(L, translator)
                    && AreBooleans(L, 9, paramCount))
                {
                    string name = LuaAPI.lua_tostring(L, 2);
                    int width = LuaAPI.xlua_tointeger(L, 3);
                    int height = LuaAPI.xlua_tointeger(L, 4);
                    float x = (float)LuaAPI.lua_tonumber(L, 5);
                    float y = (float)LuaAPI.lua_tonumber(L, 6);
                    int rename = LuaAPI.xlua_tointeger(L, 7);
                    // The Lua function in slot 8 is turned into a C# delegate, so PhotoControl can
                    // call back into Lua with an int, a string and a Sprite.
                    System.Action<int, string, UnityEngine.Sprite> cb = translator.GetDelegate<System.Action<int, string, UnityEngine.Sprite>>(L, 8);
                    // Each missing optional flag defaults to true, so passing false is the only
                    // way to turn one off.
                    bool imageFrame = paramCount >= 9 ? LuaAPI.lua_toboolean(L, 9) : true;
                    bool isGallery = paramCount >= 10 ? LuaAPI.lua_toboolean(L, 10) : true;
                    bool showCamera = paramCount >= 11 ? LuaAPI.lua_toboolean(L, 11) : true;

                    photoControl.StartCamera(name, width, height, x, y, rename, cb, imageFrame, isGallery, showCamera);
                    return 0;
                }
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            // Reached when the count or any type test fails; no partial call to StartCamera has
            // been made at this point.
            return LuaAPI.luaL_error(L, "invalid arguments to Calveno.UI.PhotoControl.StartCamera!");
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _m_GalleryUsePhoto(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);

                // Unlike StartCamera, no count or type test runs here; the slots are converted as
                // given, and the same seven values go to GalleryUsePhoto without the three flags.
                string name = LuaAPI.lua_tostring(L, 2);
                int width = LuaAPI.xlua_tointeger(L, 3);
                int height = LuaAPI.xlua_tointeger(L, 4);
                float x = (float)LuaAPI.lua_tonumber(L, 5);
                float y = (float)LuaAPI.lua_tonumber(L, 6);
                int rename = LuaAPI.xlua_tointeger(L, 7);
                System.Action<int, string, UnityEngine.Sprite> cb = translator.GetDelegate<System.Action<int, string, UnityEngine.Sprite>>(L, 8);

                photoControl.GalleryUsePhoto(name, width, height, x, y, rename, cb);
                // Returns 0 because GalleryUsePhoto hands nothing back to Lua; results arrive only
                // through cb.
                return 0;
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _m_OnGetTextureFromPath(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);

                string filePath = LuaAPI.lua_tostring(L, 2);
                // The IEnumerator is only created here and is not stepped; Lua gets it as a
                // generic object to drive as a coroutine.
                System.Collections.IEnumerator routine = photoControl.OnGetTextureFromPath(filePath);
                translator.PushAny(L, routine);
                // One value, the routine, is left on the stack for the caller.
                return 1;
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _g_get_callback(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // Pushes the current delegate; each getter leaves exactly one value and returns 1.
                translator.Push(L, photoControl.callback);
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _g_get__camera(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // The field value is pushed as is; a null field reaches Lua as nil through the
                // translator.
                translator.Push(L, photoControl._camera);
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _g_get__editor(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // Same pattern as the other getters: read slot 1 as the owner, push the field,
                // return 1.
                translator.Push(L, photoControl._editor);
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _g_get_btnPhoto(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // Lets Lua reach the Button object directly, for example to add listeners from
                // script.
                translator.Push(L, photoControl.btnPhoto);
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _s_set_callback(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // The field's delegate type is Action<Texture2D>, which differs from the
                // Action<int, string, Sprite> callbacks that StartCamera and GalleryUsePhoto take,
                // so a Lua function assigned here is called with a Texture2D.
                photoControl.callback = translator.GetDelegate<System.Action<UnityEngine.Texture2D>>(L, 2);
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            // Setters push nothing, so they return 0.
            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _s_set__camera(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // Slot 2 is converted with GetObject for the WebCamera type and then cast; a value
                // that cannot be cast throws and becomes a Lua error through the catch.
                photoControl._camera = (Calveno.WebCamera)translator.GetObject(L, 2, typeof(Calveno.WebCamera));
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _s_set__editor(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // Same conversion as _camera, with the EditorPhoto type as the target.
                photoControl._editor = (Calveno.UI.EditorPhoto)translator.GetObject(L, 2, typeof(Calveno.UI.EditorPhoto));
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int _s_set_btnPhoto(RealStatePtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Calveno.UI.PhotoControl photoControl = (Calveno.UI.PhotoControl)translator.FastGetCSObj(L, 1);
                // Replaces the Button reference held by the PhotoControl; the getter above returns
                // whatever was last stored here.
                photoControl.btnPhoto = (UnityEngine.UI.Button)translator.GetObject(L, 2, typeof(UnityEngine.UI.Button));
            }
            catch (System.Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 0;
        }
    }
}
