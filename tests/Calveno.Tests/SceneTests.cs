/*
 * Exercises the Lua scene host end to end: a scene built by a registered factory loads a Lua
 * module, which binds to its GameObject, adds UI layers, handles quit and reloads itself into a
 * fresh Lua state. BuildScene creates the cameras the layers look for, then a Boot object whose
 * LuaSceneBehaviour gets its script name while the object is inactive. Other tests check that
 * module loading reuses or reruns a chunk, that a LuaLayer sets up its canvas for the screen and
 * gyro orientation, and that a Lua table can stand behind IList through the bridge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calveno.Lua;
using Calveno.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XLua;
using Xunit;

namespace Calveno.Tests
{
    public class SceneTests : LuaTest
    {
        /// <summary>
        /// Both cameras exist before the scene, and Boot is built inactive so LuaFileName is set
        /// before SetActive(true) runs the component's activation callbacks.
        /// </summary>
        LuaSceneBehaviour BuildScene()
        {
            new GameObject("UICamera", typeof(Camera));
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            var boot = new GameObject("Boot");
            boot.SetActive(false);
            var scene = boot.AddComponent<LuaSceneBehaviour>();
            scene.LuaFileName = "scene";
            boot.SetActive(true);
            return scene;
        }

        [Fact]
        public void SceneScriptLayersQuitAndReload()
        {
            // The module counts its runs in a global, so a second run in the same Lua state would
            // print 2; adding A again, this time with order 5, must return the first A layer.
            Module("scene", @"
runs = (runs or 0) + 1
print('scene run', runs)
local S = {}
function S:BindGameObject(go, data)
    print('scene bind', go.name, tostring(data))
    CS.Calveno.ZLog.Info('scene ready')
    self.scene = go:GetComponent(typeof(CS.Calveno.UI.LuaSceneBehaviour))
    self.a = self.scene:AddLayer('A')
    self.scene:AddLayer('B')
    print('same layer', self.scene:AddLayer('A', 5) == self.a)
end
function S:Reload() self.scene:ReLoadScene() end
function S:OnApplicationQuit() print('scene quit') end
return S");
            // Scene index 0 maps to BuildScene, so LoadScene(0) builds Boot and makes it
            // LuaSceneBehaviour.current.
            Engine.RegisterScene(0, () => BuildScene());
            SceneManager.LoadScene(0);
            var first = LuaSceneBehaviour.current;
            Assert.Equal("Boot", first.name);
            // Lua's print joins its arguments with tabs and tostring(nil) gives nil because no
            // data was passed; carriage returns are stripped so the newline between the two prints
            // matches on any platform.
            Assert.Contains("scene run\t1\nscene bind\tBoot\tnil", Log.Replace("\r", ""));
            Assert.Contains("<color=#22FF22>scene ready</color>", Log);

            var a = first.GetLayer("A");
            var b = first.GetLayer("B");
            Assert.Contains("same layer\ttrue", Log);
            Assert.Null(first.GetLayer("C"));
            // Order follows creation: A stays at 0 even after AddLayer('A', 5), and B comes next
            // at 1000.
            Assert.Equal(0, a.GetComponent<Canvas>().sortingOrder);
            Assert.Equal(1000, b.GetComponent<Canvas>().sortingOrder);
            // Setting the mode on the scene reaches every layer, so both switch to the portrait
            // reference size 1080 by 1920.
            first.screenMatchMode = "height";
            Assert.All(new[] { a, b }, l => Assert.Equal(new Vector2(1080, 1920), l.GetComponent<CanvasScaler>().referenceResolution));

            Engine.Quit();
            Assert.Contains("scene quit", Log);

            // The old table is kept so the test can see that the reload disposes its Lua state.
            var oldTable = first.luaInstance;
            first.CallLuaFunction("Reload", null);
            // The new scene appears on a later frame, so frames run for up to 2 until current
            // changes.
            Assert.True(Engine.RunUntil(() => LuaSceneBehaviour.current != first, 2));
            Assert.False(oldTable.IsRealState);
            // Unity's equality reports a destroyed object as null, so the reload destroyed the old
            // behaviour.
            Assert.True(first == null);
            Assert.Equal("Boot", LuaSceneBehaviour.current.name);
            // a fresh Lua state runs the scene script again
            Assert.Equal(2, Log.Split('\n').Count(l => l.StartsWith("scene run\t1")));
        }

        [Fact]
        public void StartLuaSceneRunsTheModuleAfreshAndBadModulesGiveNull()
        {
            Module("again", "runs = (runs or 0) + 1 return { runs = runs }");
            Module("broken", "return 42");
            var manager = XLuaManager.Instance;
            // Both CreateLuaClass calls see 1, so the chunk ran once for both; StartLuaScene runs
            // it again in the same state, where runs already holds 1, giving 2.
            Assert.Equal(1L, manager.CreateLuaClass("again").Get<long>("runs"));
            Assert.Equal(1L, manager.CreateLuaClass("again").Get<long>("runs"));
            Assert.Equal(2L, manager.StartLuaScene("again").Get<long>("runs"));
            // A module that returns no table and one that cannot be found both give null; the
            // missing one also logs the loader's error.
            Assert.Null(manager.CreateLuaClass("broken"));
            Assert.Null(manager.CreateLuaClass("missing"));
            Assert.Contains("module 'missing' not found", Log);
        }

        [Fact]
        public void LuaLayerCanvasOrderClearAndMatchModes()
        {
            // A 2400 by 1080 screen is landscape, so the new layer starts at 1920 by 1080 matching
            // height (1).
            Screen.SetResolution(2400, 1080, true);
            var ui = new GameObject("UICamera", typeof(Camera)).GetComponent<Camera>();
            var layer = LuaLayer.CreateGameObject("L");
            var canvas = layer.GetComponent<Canvas>();
            var scaler = layer.GetComponent<CanvasScaler>();
            Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
            Assert.Same(ui, canvas.worldCamera);
            Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);
            Assert.Equal(1, scaler.matchWidthOrHeight);
            // 5 is Unity's built-in UI layer, and the GraphicRaycaster lets the canvas receive
            // pointer input.
            Assert.Equal(5, layer.gameObject.layer);
            Assert.NotNull(layer.GetComponent<GraphicRaycaster>());

            layer.SetOrderInLayer(7);
            Assert.Equal(7, canvas.sortingOrder);
            new GameObject("child").transform.SetParent(layer.transform);
            // Clear removes every child at once, so childCount is already 0 in the same frame.
            layer.Clear();
            Assert.Equal(0, layer.transform.childCount);

            // Gravity mostly along y makes height mode allow only the two portrait orientations,
            // swap the reference size to 1080 by 1920 and match width (0).
            Input.gyro.gravity = new Vector3(0, 1, -0.1f);
            layer.SetMatchMode("height");
            Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
            Assert.True(Screen.autorotateToPortrait && Screen.autorotateToPortraitUpsideDown);
            Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight);
            Assert.Equal(new Vector2(1080, 1920), scaler.referenceResolution);
            Assert.Equal(0, scaler.matchWidthOrHeight);

            // Gravity along x gives the landscape case: both landscape sides allowed, 1920 by
            // 1080, matching height (1).
            Input.gyro.gravity = new Vector3(1, 0, -0.1f);
            layer.SetMatchMode("width");
            Assert.True(Screen.autorotateToLandscapeLeft && Screen.autorotateToLandscapeRight);
            Assert.False(Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown);
            Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);
            Assert.Equal(1, scaler.matchWidthOrHeight);
            // a layer made in portrait matches the same way once turned to landscape
            Screen.SetResolution(1080, 2400, true);
            var portrait = LuaLayer.CreateGameObject("P");
            portrait.SetMatchMode("width");
            Assert.Equal(1, portrait.GetComponent<CanvasScaler>().matchWidthOrHeight);
            // held upright the device reads portrait; lying flat, noise in y forces no side
            var check = typeof(LuaLayer).GetMethod("CheckOrientation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Input.gyro.gravity = new Vector3(0, -1, 0);
            Assert.Equal(ScreenOrientation.Portrait, check.Invoke(null, null));
            Input.gyro.gravity = new Vector3(0, -0.05f, -1);
            Assert.Equal(ScreenOrientation.AutoRotation, check.Invoke(null, null));
        }

        [Fact]
        public void LuaTableSeenAsIListThroughTheBridges()
        {
            var env = new LuaEnv();
            env.Global.Set("csList", new List<object> { "x", "y" });
            // make builds a table with every member IList asks for; Lua arrays start at 1, so each
            // index from C# is shifted by one and IndexOf shifts back, returning -1 when absent.
            env.DoString(@"
function make()
    local l = { items = {}, Count = 0, IsReadOnly = false }
    function l:Add(v) table.insert(self.items, v) self.Count = #self.items end
    function l:get_Item(i) return self.items[i + 1] end
    function l:set_Item(i, v) self.items[i + 1] = v end
    function l:IndexOf(v) for i, x in ipairs(self.items) do if x == v then return i - 1 end end return -1 end
    function l:Insert(i, v) table.insert(self.items, i + 1, v) self.Count = #self.items end
    function l:RemoveAt(i) table.remove(self.items, i + 1) self.Count = #self.items end
    function l:Contains(v) return self:IndexOf(v) >= 0 end
    function l:Remove(v) local i = self:IndexOf(v) if i < 0 then return false end self:RemoveAt(i) return true end
    function l:Clear() self.items = {} self.Count = 0 end
    function l:CopyTo(array, index) for i, x in ipairs(self.items) do array:SetValue(x, index + i - 1) end end
    function l:GetEnumerator() return csList:GetEnumerator() end
    return l
end
objects = make()
strings = make()
strings.GetEnumerator = function() return nil end
broken = {}");
            var objects = env.Global.Get<IList<object>>("objects");
            objects.Add("a");
            objects.Add(2L);
            // Trace: the adds give a, 2; Insert at 0 gives z, a, 2, so Count is 3 and index 2 is
            // the Lua integer 2, read back as a long.
            objects.Insert(0, "z");
            Assert.Equal(3, objects.Count);
            Assert.False(objects.IsReadOnly);
            Assert.Equal("z", objects[0]);
            Assert.Equal(2L, objects[2]);
            // Setting index 1 gives z, b, 2; Remove(z) then RemoveAt(0) leaves only 2, which
            // CopyTo writes at array index 1.
            objects[1] = "b";
            Assert.Equal(1, objects.IndexOf("b"));
            Assert.True(objects.Contains("z"));
            Assert.True(objects.Remove("z"));
            objects.RemoveAt(0);
            var array = new object[3];
            objects.CopyTo(array, 1);
            Assert.Equal(new object[] { null, 2L, null }, array);
            // The enumerator comes from csList, so the first item is x from that C# list, not from
            // the Lua items.
            var enumerator = ((System.Collections.IEnumerable)objects).GetEnumerator();
            Assert.True(enumerator.MoveNext());
            Assert.Equal("x", enumerator.Current);
            objects.Clear();
            Assert.Equal(0, objects.Count);

            // The overridden GetEnumerator returns nil, which arrives in C# as null.
            var strings = env.Global.Get<IList<string>>("strings");
            strings.Add("s");
            Assert.Equal("s", strings[0]);
            Assert.Null(((System.Collections.IEnumerable)strings).GetEnumerator());

            var broken = env.Global.Get<IList<object>>("broken");
            // An empty table still binds; the failure comes only when a member is called, as a
            // LuaException naming the missing function.
            Assert.Contains("no such function Add", Assert.Throws<LuaException>(() => broken.Add(1)).Message);
        }
    }
}
