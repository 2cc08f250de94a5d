/*
 * Gives each Lua test a throwaway folder that modules are loaded from, plus helpers to write
 * modules, filter the log, build scripts and a clickable scene, and send pointer events. The
 * constructor makes the folder and points Application.dataPath at it; Dispose restores the path
 * and removes the folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Calveno.Tests
{
    /// <summary>A test with its own Lua folder under Application.dataPath, and a UI scene to click in.</summary>
    public abstract class LuaTest : EngineTest
    {
        /// <summary>
        /// A new GUID per instance keeps module folders apart, since xUnit makes a fresh instance
        /// for each test.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "calveno-" + System.Guid.NewGuid().ToString("N"));

        protected LuaTest()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Lua"));
            Application.dataPath = Root;
        }

        protected void Module(string name, string code)
        {
            // Dots become folders: ui.panel is written to Lua/ui/panel.lua under Root.
            string path = Path.Combine(Root, "Lua", name.Replace('.', '/') + ".lua");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, code);
        }

        /// <summary>The lines logged that start with prefix.</summary>
        protected List<string> Lines(string prefix) => Log.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(prefix)).ToList();

        /// <summary>A script on a LuaMonoBehaviour, as the game runs its Lua; CallLuaFunction runs its functions.</summary>
        protected Calveno.UI.LuaMonoBehaviour Script(string name, string code)
        {
            Module(name, code);
            var go = new GameObject(name);
            // Kept inactive until LuaFileName is set, so the component loads the named module when
            // it wakes.
            go.SetActive(false);
            var script = go.AddComponent<Calveno.UI.LuaMonoBehaviour>();
            script.LuaFileName = name;
            go.SetActive(true);
            return script;
        }

        /// <summary>The host's scene: cameras, an event system and a screen-space canvas.</summary>
        protected Transform Scene()
        {
            var ui = new GameObject("UICamera", typeof(Camera));
            // Only this second camera has the MainCamera tag; the first one is the canvas's world
            // camera.
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("EventSystem", typeof(EventSystem));
            var canvas = new GameObject("Canvas", typeof(Canvas)).GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = ui.GetComponent<Camera>();
            return canvas.transform;
        }

        protected static PointerEventData Pointer(Vector2 position)
        {
            // Uses whatever EventSystem.current is at the call, so Scene runs first when the
            // scene's event system is wanted.
            return new PointerEventData(EventSystem.current) { position = position };
        }

        protected static void Click(GameObject go)
        {
            // Clicks at the current Input.mousePosition, which a test can set beforehand.
            ExecuteEvents.Execute(go, Pointer(Input.mousePosition), ExecuteEvents.pointerClickHandler);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Restores dataPath to the test binaries' folder without a trailing slash, then
            // removes Root. An IOException, such as one from a file still open, leaves the folder
            // in place.
            Application.dataPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
