/*
 * Plays the host side of the example in Unity's order. Main sets a 1920x1080 fullscreen
 * resolution, registers an atlas and two loader prefabs under their Addressables addresses, and
 * hands BuildScene to Engine as scene 0 before loading that scene. It then calls Engine.Frames,
 * sends one click to StartButton, calls Engine.Frames again and quits. BuildScene is what creates
 * the cameras, the EventSystem, the canvas with the button and the Boot object.
 */
using System;
using System.Collections.Generic;
using Calveno.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Calveno.Example
{
    /// <summary>
    /// The host's part, as Unity plays it: the screen, scene 0 and the content the code loads,
    /// then frames, one click on the button main.lua bound, and quit.
    /// </summary>
    static class Program
    {
        static void BuildScene()
        {
            new GameObject("UICamera", typeof(Camera));
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("EventSystem", typeof(EventSystem));
            var canvas = new GameObject("Canvas", typeof(Canvas)).GetComponent<Canvas>();
            var button = new GameObject("StartButton", typeof(Image), typeof(Button));
            button.transform.SetParent(canvas.transform, false);

            var boot = new GameObject("Boot");
            // Boot stays inactive while LuaSceneBehaviour is added and its fields are set. Unity
            // runs a component's Awake and OnEnable only when its GameObject becomes active, so
            // SetActive(true) below runs them with LuaFileName and events already filled in.
            boot.SetActive(false);
            var scene = boot.AddComponent<LuaSceneBehaviour>();
            scene.LuaFileName = "main";
            scene.events = new List<EventComponent>
            {
                new EventComponent { type = Calveno.UI.EventType.Click, tag = "start", component = button.GetComponent<Button>() },
            };
            boot.SetActive(true);
        }

        static void RegisterLoader(string address)
        {
            // The prefab is named after the last path segment, so "common/prefab/Loader" gives
            // "Loader". With no '/', LastIndexOf returns -1 and the whole address is kept.
            var prefab = new GameObject(address.Substring(address.LastIndexOf('/') + 1));
            var icon = new GameObject("icon", typeof(Image));
            icon.transform.SetParent(prefab.transform, false);
            icon.SetActive(false);
            prefab.AddComponent<UILoading>().icon = icon;
            Addressables.Register(address, prefab);
        }

        static void Main()
        {
            Screen.SetResolution(1920, 1080, true);
            Addressables.Register("common/atlas/Common/Atlas", new SpriteAtlas());
            RegisterLoader("common/prefab/Loader");
            RegisterLoader("common/prefab/Socket_Loading");
            Engine.RegisterScene(0, BuildScene);
            SceneManager.LoadScene(0);
            Engine.Frames(30);

            // (960, 540) is the centre of the 1920x1080 resolution set above, and it becomes the
            // click's position.
            Input.mousePosition = new Vector3(960, 540);
            var button = GameObject.Find("StartButton");
            // ExecuteEvents.Execute calls the button's IPointerClickHandler directly, with no
            // raycast, so the click reaches the button whatever is drawn at that position.
            ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current) { position = Input.mousePosition }, ExecuteEvents.pointerClickHandler);
            Engine.Frames(30);

            Engine.Quit();
        }
    }
}
