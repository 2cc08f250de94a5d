/*
 * Runs a Lua scene script from a MonoBehaviour. LoadLuaScript asks XLuaManager to start the scene.
 * If a Lua instance comes back, it calls that instance's BindGameObject function with this game
 * object. StartLuaApp and OnApplicationQuit call the Lua functions StartApp and OnApplicationQuit,
 * and skip the call when the instance or the function is missing. Named layers are created on
 * first request and kept in a dictionary, and screenMatchMode sends a match mode to the layers
 * held at that moment.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using XLua;
using Calveno.Extensions;
using Calveno.Loader;
using Calveno.Lua;
using Calveno.Util;


namespace Calveno.UI
{
    [LuaCallCSharp(GenFlag.No)]
    public class LuaSceneBehaviour : LuaMonoBehaviour
    {
        /// <summary>
        /// Awake sets this field, so it holds the instance that awoke most recently.
        /// </summary>
        public static LuaSceneBehaviour current = null;
        public bool prepared { get; set; }
        Dictionary<string, LuaLayer> _layers = new Dictionary<string, LuaLayer>();

        /// <summary>
        /// This property has a setter only, and it affects only existing layers, so a layer added
        /// later does not get the mode.
        /// </summary>
        public string screenMatchMode
        {
            set
            {
                foreach (LuaLayer layer in _layers.Values)
                {
                    layer.SetMatchMode(value);
                }
            }
        }



        public override void LoadLuaScript(string luaFileName)
        {
            _luaInstance = MonoSingleton<XLuaManager>.Instance.StartLuaScene(luaFileName);
            if (_luaInstance != null)
            {
                // The Lua function gets the instance as its self argument, then this game object,
                // then null.
                LuaBindGameObjectDelegate bindGameObject = _luaInstance.Get<LuaBindGameObjectDelegate>("BindGameObject");
                if (bindGameObject != null)
                {
                    bindGameObject(_luaInstance, this.gameObject, null);
                }
            }
        }

        protected void StartLuaApp(System.Object data = null)
        {
            if (_luaInstance != null)
            {
                LuaStartLuaAppDelegate startApp = _luaInstance.Get<LuaStartLuaAppDelegate>("StartApp");
                if (startApp != null)
                {
                    startApp(_luaInstance, data);
                }
            }
        }

        protected override void Awake()
        {
            current = this;
            base.Awake();
        }

        /// <summary>
        /// This method ends at once without waiting a frame.
        /// </summary>
        protected override IEnumerator OnStart()
        {
            yield break;
        }


        protected override void OnApplicationQuit()
        {
            if (_luaInstance != null)
            {
                LuaApplicationQuitDelegate quit = _luaInstance.Get<LuaApplicationQuitDelegate>("OnApplicationQuit");
                if (quit != null)
                {
                    quit(_luaInstance);
                }
            }
        }


        /// <summary>
        /// An existing name returns the cached layer and ignores index. With the default of -1,
        /// order is the layer count times 1000, so a third new layer (two cached) gets 2000.
        /// </summary>
        public LuaLayer AddLayer(string name, int index = -1)
        {
            LuaLayer result = null;
            if (_layers.ContainsKey(name))
            {
                _layers.TryGetValue(name, out result);
                return result;
            }
            result = LuaLayer.CreateGameObject(name);
            if (index == -1)
            {
                index = _layers.Count * 1000;
            }
            result.SetOrderInLayer(index);
            _layers.Add(name, result);
            return result;
        }


        /// <summary>
        /// This returns null when no layer has that name.
        /// </summary>
        public LuaLayer GetLayer(string name)
        {
            LuaLayer result = null;
            if (_layers.ContainsKey(name))
            {
                _layers.TryGetValue(name, out result);
                return result;
            }
            return result;
        }

        /// <summary>
        /// The order is to dispose the singleton, wait for the end of the frame, unload build scene
        /// 0 and wait for it, wait for a fixed update, and then load scene 0 again.
        /// </summary>
        IEnumerator ReloadScene(bool release = true)
        {
            Singleton<CalveNo>.Instance.Dispose();
            yield return new WaitForEndOfFrame();
            yield return SceneManager.UnloadSceneAsync(0);
            yield return new WaitForFixedUpdate();
            SceneManager.LoadScene(0);
        }

        public void ReLoadScene(bool release = true)
        {
            StartCoroutine(ReloadScene(release));
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
