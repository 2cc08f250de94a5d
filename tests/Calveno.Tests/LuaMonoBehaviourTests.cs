/*
 * Drives LuaMonoBehaviour end to end with Lua modules written to disk, then reads back what the
 * Lua side printed. The first test wires one component of every event type to a panel and checks
 * the line each handler prints. The second checks field injection through BindLua, direct calls,
 * physics and mouse messages, and which destroy hook runs. Objects stay inactive while
 * LuaFileName, events or binds are set, so the component sees them when it first wakes.
 */
using System.Collections.Generic;
using System.Linq;
using Calveno.Event;
using Calveno.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using EventType = Calveno.UI.EventType;

namespace Calveno.Tests
{
    public class LuaMonoBehaviourTests : LuaTest
    {
        /// <summary>
        /// Lua's print joins its arguments with tabs, so the expected lines are tab-separated; n
        /// prints a missing object as nil, and the duration is rounded to a whole number.
        /// </summary>
        const string Panel = @"
local M = {}
local function n(go) return go and go.name or 'nil' end
function M:BindGameObject(go) print('bind', go.name) end
function M:InComponentClick(tag, info)
    print('click', tag, n(info.target), n(info.currentTarget), info.state, string.format('%.0f', info.duration), tostring(info.isDouble))
end
function M:InComponentChangeValue(tag, value, go) print('change', tag, tostring(value), n(go)) end
function M:InComponentInputKey(tag, info) print('key', tag, tostring(info.isDown), info.keyCode) end
return M";

        /// <summary>
        /// Returns the component the new object already has when T is one of them, such as
        /// RectTransform, and adds one otherwise.
        /// </summary>
        static T Child<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        [Fact]
        public void EveryEventTypeReachesLua()
        {
            Module("ui.panel", Panel);
            var canvas = Scene();
            var root = new GameObject("Panel", typeof(RectTransform));
            root.SetActive(false);
            root.transform.SetParent(canvas, false);
            var lmb = root.AddComponent<LuaMonoBehaviour>();
            lmb.LuaFileName = "ui.panel";

            var button = Child<Image>(root.transform, "Btn").gameObject.AddComponent<Button>();
            var dbl = Child<DoubleClickController>(root.transform, "Dbl");
            var hold = Child<LongPressController>(root.transform, "Hold");
            var swipe = Child<GesturesController>(root.transform, "Swipe");
            var fire = Child<ButtonTriggerController>(root.transform, "Fire");
            var toggle = Child<Toggle>(root.transform, "Tog");
            var group = Child<LuaToggleGroup>(root.transform, "Group");
            Child<Toggle>(group.transform, "A");
            var second = Child<Toggle>(group.transform, "B");
            var slider = Child<Slider>(root.transform, "Slider");
            var input = Child<InputField>(root.transform, "Input");
            var drop = Child<LuaDropdown>(root.transform, "Drop");
            var window = Child<LuaPopWindow>(root.transform, "Pop");
            var keys = Child<InputKeyController>(root.transform, "Keys");
            lmb.events = new List<EventComponent>
            {
                new EventComponent { type = EventType.Click, tag = "btn", component = button },
                new EventComponent { type = EventType.DoubleClick, tag = "dbl", component = dbl },
                new EventComponent { type = EventType.LongPress, tag = "hold", component = hold },
                new EventComponent { type = EventType.Gestures, tag = "swipe", component = swipe },
                new EventComponent { type = EventType.Trigger, tag = "fire", component = fire },
                new EventComponent { type = EventType.Toggle, tag = "tog", component = toggle },
                new EventComponent { type = EventType.ToggleGroup, tag = "group", component = group },
                new EventComponent { type = EventType.Slider, tag = "slider", component = slider },
                new EventComponent { type = EventType.InputField, tag = "input", component = input },
                new EventComponent { type = EventType.DropDown, tag = "drop", component = drop },
                new EventComponent { type = EventType.PopWindow, tag = "pop", component = window },
                new EventComponent { type = EventType.InputKey, tag = "keys", component = keys },
                new EventComponent { type = EventType.Click, tag = "missing", component = null },
            };
            root.SetActive(true);
            Engine.Frame();
            Assert.Contains("bind\tPanel", Log);
            // The last entry has a null component; the logged failure ends with its index, 12, and
            // the other twelve still bind.
            Assert.Contains("Panel : 绑定Event失败:12", Log);

            // the click's current target is what the mouse is over
            Input.mousePosition = new Vector3(960, 540);
            // UIMutex at 0 lets the first button click through; once it is set to the current
            // stamp, the next click is refused and logged, so only one btn line is printed.
            SystemUtil.UIMutex = 0;
            Click(button.gameObject);
            SystemUtil.UIMutex = DateTimeUtil.longStamp;
            Click(button.gameObject);
            Assert.Contains("Operation too frequently!", Log);
            Click(dbl.gameObject);
            // Two clicks on the double-click controller give a single line with isDouble true and
            // no current target.
            Click(dbl.gameObject);

            // Across 36 frames the long press reports down, then hold and up, the last two with a
            // rounded duration of 1.
            ExecuteEvents.Execute(hold.gameObject, Pointer(Vector2.zero), ExecuteEvents.pointerDownHandler);
            Engine.Frames(36);
            ExecuteEvents.Execute(hold.gameObject, Pointer(Vector2.zero), ExecuteEvents.pointerUpHandler);

            // The 201 in the swipe line matches the drag length: (100, 100) to (80, 300) is
            // sqrt(20² + 200²) ≈ 200.998, printed as 201.
            ExecuteEvents.Execute(swipe.gameObject, Pointer(new Vector2(100, 100)), ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(swipe.gameObject, Pointer(new Vector2(80, 300)), ExecuteEvents.endDragHandler);

            // Held for 15 frames, the trigger controller reports down, trigger and up in that
            // order.
            ExecuteEvents.Execute(fire.gameObject, Pointer(Vector2.zero), ExecuteEvents.pointerDownHandler);
            Engine.Frames(15);
            ExecuteEvents.Execute(fire.gameObject, Pointer(Vector2.zero), ExecuteEvents.pointerUpHandler);

            var clicks = Lines("click");
            Assert.Equal("click\tbtn\tBtn\tBtn\tnil\t0\tfalse", clicks[0]);
            Assert.Equal("click\tdbl\tDbl\tnil\tnil\t0\ttrue", clicks[1]);
            Assert.Equal("click\thold\tnil\tHold\tdown\t0\tfalse", clicks[2]);
            Assert.Equal("click\thold\tnil\tHold\thold\t1\tfalse", clicks[3]);
            Assert.Equal("click\thold\tnil\tHold\tup\t1\tfalse", clicks.First(c => c.Contains("\tup\t")));
            Assert.Contains("click\tswipe\tnil\tnil\tup\t201\tfalse", clicks);
            Assert.Equal(new[] { "down", "trigger", "up" }, clicks.Where(c => c.Contains("\tfire\t")).Select(c => c.Split('\t')[4]));

            // Each change below reaches InComponentChangeValue. The group reports index 1 of its
            // second toggle, the dropdown reports its new value 1, and closing the pop window
            // reports the tag OnClose with 0.
            toggle.isOn = true;
            second.isOn = true;
            slider.value = 0.5f;
            input.text = "hi";
            drop.AddItem("a", null);
            drop.AddItem("b", null);
            drop.value = 1;
            window.Close();
            Input.SetKey(KeyCode.A, true);
            Engine.Frame();

            Assert.Equal(new[]
            {
                "change\ttog\ttrue\tTog", "change\tgroup\t1\tGroup", "change\tslider\t0.5\tSlider", "change\tinput\thi\tInput",
                "change\tdrop\t1\tDrop", "change\tOnClose\t0\tPop"
            }, Lines("change"));
            // KeyCode.A is 97, and only its key-down is reported in this frame.
            Assert.Equal(new[] { "key\tkeys\ttrue\t97" }, Lines("key"));
        }

        [Fact]
        public void BindsCallsPhysicsAndDestroyReachLua()
        {
            // BindGameObject hands the table to BindLua, so the injections are applied when Lua
            // asks. The child table and items[1] have their own BindGameObject, which runs for the
            // object bound to them.
            Module("ui.binder", @"
local M = {}
M.child = { BindGameObject = function(self, go) print('child', go.name) end }
M.items = { { BindGameObject = function(self, go) print('item', go.name) end } }
function M:BindGameObject(go) go:GetComponent('LuaMonoBehaviour'):BindLua(self) end
function M:Report() print('report', self.title, self.items[2].name, self.spine.name) end
function M:Hello(v) print('hello', v) end
function M:InComponentClick(tag, info) print('click', tag, info ~= nil) end
function M:OnCollisionEnter2D(c) print('collision') end
function M:OnTriggerEnter2D(c) print('trigger') end
function M:OnMouseAction(a) print('mouse', a) end
function M:OnMonoDestroy() print('mono destroy') end
function M:OnDestroy() print('plain destroy') end
return M");
            Module("ui.plain", "return { OnDestroy = function() print('plain destroy') end }");
            Scene();
            var go = new GameObject("Binder");
            go.SetActive(false);
            var lmb = go.AddComponent<LuaMonoBehaviour>();
            lmb.LuaFileName = "ui.binder";
            var child = new GameObject("child");
            var a = new GameObject("a");
            var b = new GameObject("b");
            // The first bind has no name and goes to the child table; the second is a list with an
            // empty name, which is logged, and the binds after it still apply.
            lmb.binds = new List<Injection>
            {
                new Injection { type = BindType.GameObject, go = child },
                new Injection { type = BindType.List_GameObject, name = "" },
                new Injection { type = BindType.List_GameObject, name = "items", list = new List<GameObject> { a, b } },
                new Injection { type = BindType.String, name = "title", szVal = "hello" },
                new Injection { type = BindType.Spine, name = "spine", vals = new List<Object> { child } },
            };
            go.SetActive(true);

            Assert.Contains("数组绑定名称尚未填写!", Log);
            Assert.Contains("child\tchild", Log);
            Assert.Contains("item\ta", Log);
            // Item a was bound through the items table and so has a LuaMonoBehaviour of its own.
            Assert.NotNull(a.GetComponent<LuaMonoBehaviour>());
            // Report reads the injected title, the name b of the second list entry, which has no
            // table in items, and the first value of the Spine bind.
            lmb.CallLuaFunction("Report", null);
            Assert.Contains("report\thello\tb\tchild", Log);

            lmb.CallLuaFunction("Hello", "world");
            lmb.LuaComponentClick("tag");
            go.SendMessage("OnCollisionEnter2D", new Collision2D());
            go.SendMessage("OnTriggerEnter2D", go.AddComponent<Collider2D>());
            go.SendMessage("OnMouseDown");
            go.SendMessage("OnMouseUp");
            Assert.Contains("hello\tworld", Log);
            Assert.Contains("click\ttag\ttrue", Log);
            // Collision and trigger messages arrive before the mouse ones; OnMouseDown reaches Lua
            // as action 1 and OnMouseUp as 2. Carriage returns are dropped so the check holds for
            // either line ending.
            Assert.Contains("collision\ntrigger\nmouse\t1\nmouse\t2", Log.Replace("\r", ""));

            var plain = new GameObject("plain");
            plain.SetActive(false);
            plain.AddComponent<LuaMonoBehaviour>().LuaFileName = "ui.plain";
            plain.SetActive(true);
            // The binder defines both OnMonoDestroy and OnDestroy, but only OnMonoDestroy runs;
            // the plain module's OnDestroy runs. That gives one line each.
            Object.Destroy(go);
            Object.Destroy(plain);
            Engine.Frame();
            Assert.Single(Lines("mono destroy"));
            Assert.Single(Lines("plain destroy"));

            // once the Lua state is gone, destroy reaches nothing
            var late = new GameObject("late");
            late.SetActive(false);
            late.AddComponent<LuaMonoBehaviour>().LuaFileName = "ui.plain";
            late.SetActive(true);
            // With the XLuaManager's object gone, destroying late prints nothing, so there is
            // still only one plain destroy line.
            Object.Destroy(Lua.XLuaManager.Instance.gameObject);
            Engine.Frame();
            Object.Destroy(late);
            Engine.Frame();
            Assert.Single(Lines("plain destroy"));
        }
    }
}
