/*
 * Tests the pop-up layer: PopUpManager showing, finding, hiding and ordering windows; LuaPopWindow
 * tabs, title banner and buttons; ChatScrollRect choosing each item's template through Lua; and
 * Loading placing its loaders on the pop layer. Prefabs and the common sprite atlas are registered
 * with Addressables under fixed addresses before use. Most checks run a frame or two later,
 * because loads and destroys finish on later frames.
 */
using System.Collections.Generic;
using System.Linq;
using Calveno.UI;
using Calveno.UI.SuperScrollView;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Calveno.Tests
{
    public class PopUpTests : LuaTest
    {
        /// <summary>
        /// Boot needs the scene and the common atlas registered; the LuaSceneBehaviour it returns
        /// gives access to layers such as PopLayer.
        /// </summary>
        LuaSceneBehaviour Boot()
        {
            Scene();
            Addressables.Register("common/atlas/Common/Atlas", new SpriteAtlas());
            return new GameObject("Boot").AddComponent<LuaSceneBehaviour>();
        }

        static GameObject Prefab(string name, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            // The inner child lets Hide be given an object nested inside a window's content.
            new GameObject("inner").transform.SetParent(go.transform, false);
            return go;
        }

        [Fact]
        public void PopUpManagerShowsFindsHidesAndOrders()
        {
            var boot = Boot();
            Addressables.Register("ui/Shop", Prefab("ShopPrefab"));
            Addressables.Register("ui/Dialog", Prefab("DialogPrefab", typeof(LuaPopWindow)));

            var script = Script("pop", @"
local M = {}
local PopUpManager = CS.Calveno.UI.PopUpManager
function M:Open()
    self.shop = PopUpManager.Show('ui/Shop')
    self.card = PopUpManager.Show(CS.UnityEngine.GameObject('Card'), false, nil, false)
    self.empty = PopUpManager.Show(false)
    self.dialog = PopUpManager.Show('ui/Dialog', true, 'Dialog')
end
return M");
            // Shop and Dialog load from addresses, Card wraps an existing object, and the third is
            // shown with only false.
            script.CallLuaFunction("Open", null);
            var (shop, card, empty, dialog) = (script.luaInstance.Get<PopUpManager>("shop"), script.luaInstance.Get<PopUpManager>("card"),
                script.luaInstance.Get<PopUpManager>("empty"), script.luaInstance.Get<PopUpManager>("dialog"));
            // windows still loading stay
            PopUpManager.RemoveAll();
            Engine.Frame();
            // RemoveAll destroyed Card and the empty window at once, while Shop and Dialog, still
            // loading, survive. Unity objects convert to false once destroyed.
            Assert.Equal(new[] { true, false, false, true }, new[] { shop, card, empty, dialog }.Select(p => (bool)p).ToArray());
            var newest = PopUpManager.Show("ui/Shop");
            var layer = boot.GetLayer("PopLayer");
            // The pop layer's canvas is sorted at 29000.
            Assert.Equal(29000, layer.GetComponent<Canvas>().sortingOrder);
            Engine.Frames(2);

            // Shop, given no name, is named after the last segment of its address. Its prefab
            // instance is a direct child of the window, over a background image of alpha 120.
            Assert.Equal("Shop", shop.name);
            Assert.Same(shop.transform, shop.transform.Find("ShopPrefab(Clone)").parent);
            Assert.Equal(120, ((Color32)shop.GetComponent<Image>().color).a);
            // With two windows named Shop, GetWindows returns the newest; the count is 3: shop,
            // dialog and newest.
            Assert.Same(newest, PopUpManager.GetWindows("Shop"));
            Assert.Same(dialog, PopUpManager.GetWindows("Dialog"));
            Assert.Equal(3, PopUpManager.GetCount());

            PopUpManager.doHideAll(true);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.False(shop.gameObject.activeSelf);
            // A window with canActive false stays hidden when doHideAll(false) brings the others
            // back.
            var extra = PopUpManager.Show(false);
            extra.canActive = false;
            PopUpManager.doHideAll(true);
            Assert.False(extra.gameObject.activeSelf);
            PopUpManager.doHideAll(false);
            Assert.True(shop.gameObject.activeSelf);
            Assert.False(extra.gameObject.activeSelf);
            // doHide switches the whole layer's GameObject rather than each window.
            PopUpManager.doHide(false);
            Assert.False(layer.gameObject.activeSelf);
            PopUpManager.doHide(true);

            shop.siblingIndex = 5;
            newest.siblingIndex = 1;
            dialog.siblingIndex = 3;
            // Windows are ordered by their siblingIndex field, lowest first: newest 1, dialog 3,
            // shop 5.
            PopUpManager.UpdateSiblingIndex();
            Assert.True(newest.transform.GetSiblingIndex() < dialog.transform.GetSiblingIndex());
            Assert.True(dialog.transform.GetSiblingIndex() < shop.transform.GetSiblingIndex());

            dialog.GetComponentInChildren<LuaPopWindow>().Close();
            // Hide accepts an object deep inside a window and removes the window that holds it.
            PopUpManager.Hide(newest.transform.Find("ShopPrefab(Clone)/inner").gameObject);
            PopUpManager.Hide(extra);
            Engine.Frame();
            Assert.True(dialog == null && newest == null && extra == null);
            // With newest gone, the older shop is the one GetWindows finds for Shop.
            Assert.Same(shop, PopUpManager.GetWindows("Shop"));

            // with no path the window is taken away again
            var none = PopUpManager.Show((string)null);
            Engine.Frame();
            Assert.True(none == null);
        }

        [Fact]
        public void PopWindowTabsTitleAndButtons()
        {
            Boot();
            // CreateGameObject returns an object whose window already has a Content.
            var go = LuaPopWindow.CreateGameObject("W");
            var window = go.GetComponent<LuaPopWindow>();
            Assert.NotNull(window.Content);
            var events = new List<string>();
            window.onValueChanged.AddListener((action, value) => events.Add(action + ":" + value));

            // Tabs can only be added to a Tabs window; otherwise AddTab returns -1 and logs an
            // error.
            Assert.Equal(-1, window.AddTab("nope", null));
            Assert.Contains("PopupWindow type is not PopType.Tabs!", Log);
            window.type = PopType.Tabs;
            var second = new GameObject("second");
            // A Tabs window starts with a default tab, Tab1, at index 0, so the first tab added
            // gets index 1.
            Assert.Equal(1, window.AddTab("Second", second));
            Assert.Equal(2, window.AddTab("Third", new GameObject("third")));
            window.IsShowClose = true;
            window.IsShowReturn = true;
            Engine.Frames(2);
            var tabs = go.transform.Find("Tabs");
            Assert.Equal(new[] { "Tab1", "Second", "Third" }, tabs.Cast<Transform>().Select(t => t.name));

            Click(tabs.GetChild(1).gameObject);
            Assert.Contains("valueChanged:1", events);
            Assert.True(second.activeSelf);
            // The selected tab uses tab_bg_select_0 and the others use tab_bg_select_1.
            Assert.Equal("tab_bg_select_0", tabs.GetChild(1).GetComponent<LuaButton>().normalSprite.name);
            Assert.Equal("tab_bg_select_1", tabs.GetChild(0).GetComponent<LuaButton>().normalSprite.name);
            // a tab added once the sprites are loaded gets its own, and its content waits hidden
            var fourth = new GameObject("fourth");
            Assert.Equal(3, window.AddTab("Fourth", fourth));
            Assert.False(fourth.activeSelf);
            Assert.Equal("tab_bg_select_1", tabs.GetChild(3).GetComponent<LuaButton>().normalSprite.name);

            // Renaming the tab data changes nothing on screen until UpdateTab refreshes that
            // button's label.
            window._tabs[0].name = "First";
            window.UpdateTab(0);
            Assert.Equal("First", tabs.GetChild(0).GetComponent<LuaButton>().label);
            // Removing Third by name, then index 1, which is Second, leaves First and Fourth;
            // Second's content is destroyed with its tab.
            window.RemoveTab("Third");
            window.RemoveTab(1);
            Engine.Frame();
            Assert.True(second == null);
            Assert.Equal(2, tabs.childCount);
            // the selected tab removed, the one that slid into its place is selected by a click
            Click(tabs.GetChild(1).gameObject);
            Assert.Equal(2, events.Count(e => e == "valueChanged:1"));
            Assert.True(fourth.activeSelf);

            Click(go.transform.Find("BtnClose").gameObject);
            Click(go.transform.Find("BtnReturn").gameObject);
            window.Close();
            // The Close and Return buttons and Close() each report their action with value 0, in
            // that order.
            Assert.Equal(new[] { "OnClose:0", "OnReturn:0", "OnClose:0" }, events.Where(e => e.StartsWith("On")));
            window.IsShowClose = false;
            Engine.Frame();
            // Hiding the close button destroys it after a frame.
            Assert.Null(go.transform.Find("BtnClose"));
            // shown again after Start, the close button still reports its click
            window.IsShowClose = true;
            Click(go.transform.Find("BtnClose").gameObject);
            Assert.Equal(3, events.Count(e => e == "OnClose:0"));
            // turned off and on in one frame while the window is hidden, it is there when shown
            go.SetActive(false);
            window.IsShowClose = false;
            window.IsShowClose = true;
            Engine.Frame();
            go.SetActive(true);
            Click(go.transform.Find("BtnClose").gameObject);
            Assert.Equal(4, events.Count(e => e == "OnClose:0"));

            // In Title mode the Tabs object becomes a banner: an Image with a Text child that
            // shows the title.
            window.type = PopType.Title;
            window.title = "Shop";
            Engine.Frame();
            Assert.Equal("Shop", go.transform.Find("Tabs/Text").GetComponent<LanguageText>().text);
            Assert.NotNull(go.transform.Find("Tabs").GetComponent<Image>());
            // back to Title in the frame it left it, the banner and its text are made again
            window.type = PopType.None;
            window.type = PopType.Title;
            Engine.Frame();
            // Made again in the same frame, the text shows Title rather than the earlier Shop.
            Assert.Equal("Title", go.transform.Find("Tabs/Text").GetComponent<LanguageText>().text);
            Assert.NotNull(go.transform.Find("Tabs").GetComponent<Image>());
            // each atlas load is given back when the window goes
            Object.Destroy(go);
            Engine.Frame();
            // Destroying the window releases every atlas load it made, so the reference count goes
            // back to 0.
            Assert.Equal(0, Addressables.References("common/atlas/Common/Atlas"));
        }

        [Fact]
        public void ChatScrollRectAsksLuaForEachItemsTemplate()
        {
            // The Lua module picks each item's template from index % 3.
            Module("chat", "return { OnUpdateChatItem = function(self, index) return index % 3 end }");
            var root = new GameObject("Chat", typeof(RectTransform));
            root.SetActive(false);
            var list = new GameObject("List", typeof(RectTransform)).AddComponent<LoopListView2>();
            list.transform.SetParent(root.transform, false);
            ((RectTransform)list.transform).sizeDelta = new Vector2(300, 300);
            var mine = new GameObject("Mine", typeof(RectTransform)).AddComponent<LoopListViewItem2>();
            var theirs = new GameObject("Theirs", typeof(RectTransform)).AddComponent<LoopListViewItem2>();
            ((RectTransform)theirs.transform).sizeDelta = new Vector2(300, 50);
            Addressables.Register("templates", mine.gameObject);
            Addressables.Register("templates2", theirs.gameObject);
            list.ItemPrefabList = new List<LoopListViewItem2> { mine, theirs };
            var chat = root.AddComponent<ChatScrollRect>();
            chat.LuaFileName = "chat";
            Serialize(chat, "listView", list);
            Serialize(chat, "ItemList", new List<LoopListViewItem2> { mine, theirs });
            root.SetActive(true);

            var handled = new List<string>();
            // Init's callback gets each built item's object and index; items 1 and 2 use Mine and
            // Theirs, and index 0 is not reported.
            chat.Init((go, index) => handled.Add(index + go.name));
            chat.SetCount(3);
            Assert.Equal(new[] { "1Mine(Clone)", "2Theirs(Clone)" }, handled.Distinct());
            // The second shown item starts 100 below the first.
            Assert.Equal(-100, ((RectTransform)list.ShownItems.ElementAt(1).transform).anchoredPosition.y);

            handled.Clear();
            chat.SetCount(30);
            chat.MoveToEnd();
            // Only items near the end are built: 29 % 3 = 2 gives Theirs and 28 % 3 = 1 gives
            // Mine, and nothing for index 1 is built after item 29.
            Assert.Contains("29Theirs(Clone)", handled);
            Assert.Contains("28Mine(Clone)", handled);
            Assert.DoesNotContain("1Mine(Clone)", handled.Skip(handled.IndexOf("29Theirs(Clone)")));

            var first = list.ShownItems.First();
            ((RectTransform)first.transform).sizeDelta = new Vector2(300, 200);
            // After the first item grows to 200 high, OnItemSizeChanged and two frames place the
            // next item 200 below it.
            chat.OnItemSizeChanged(0);
            Engine.Frames(2);
            var second = list.ShownItems.ElementAt(1);
            Assert.Equal(((RectTransform)first.transform).anchoredPosition.y - 200, ((RectTransform)second.transform).anchoredPosition.y);

            // OnReset clears the shown items and leaves every item under the list inactive.
            chat.OnReset();
            Assert.Empty(list.ShownItems);
            Assert.DoesNotContain(list.GetComponentsInChildren<LoopListViewItem2>(), i => i.gameObject.activeSelf);
        }

        [Fact]
        public void LoadingShowsTheLoaderOnThePopLayer()
        {
            // with no scene, and then with no prefab, nothing shows and a later Show still works;
            // a frame first makes the engine's context the one the load resumes on, as in Unity
            Engine.Frame();
            Loading.Show(0);
            var boot = Boot();
            Loading.Show(0);
            Engine.Frames(2);
            // Each loader prefab has an icon that starts hidden.
            foreach (var address in new[] { "common/prefab/Loader", "common/prefab/Socket_Loading" })
            {
                var prefab = new GameObject(address.Split('/').Last());
                var icon = new GameObject("icon");
                icon.transform.SetParent(prefab.transform, false);
                icon.SetActive(false);
                prefab.AddComponent<UILoading>().icon = icon;
                Addressables.Register(address, prefab);
            }
            Engine.Frame();
            Loading.Show(0);
            Engine.Frames(2);
            var layer = boot.GetLayer("PopLayer");
            var loader = layer.transform.Find("Loader(Clone)");
            Assert.NotNull(loader);
            var loaderIcon = loader.Find("icon").gameObject;
            // The loader appears at once, but its icon shows only after a delay, seen here after
            // 60 more frames.
            Assert.False(loaderIcon.activeSelf);
            Engine.Frames(60);
            Assert.True(loaderIcon.activeSelf);

            // Dismiss hides the icon at once and destroys the loader on the next frame.
            Loading.Dismiss();
            Assert.False(loaderIcon.activeSelf);
            Engine.Frame();
            Assert.True(loader == null);

            // Type 1 uses Socket_Loading, whose icon is still hidden after 70 frames.
            Loading.Show(1);
            Engine.Frames(70);
            var socket = layer.transform.Find("Socket_Loading(Clone)");
            Assert.NotNull(socket);
            Assert.False(socket.Find("icon").gameObject.activeSelf);

            // shown again while the dismissed load is on its way, the loader comes
            Loading.Dismiss();
            Loading.Show(0);
            Loading.Dismiss();
            Loading.Show(0);
            Engine.Frames(2);
            Assert.NotNull(layer.transform.Find("Loader(Clone)"));
        }
    }
}
