/*
 * Checks the Lua-facing UI widgets built on Unity UI: factory methods that create buttons, texts
 * and images under a canvas, a toggle that swaps two images, a dropdown fed through AddItem, and
 * localisation. The localisation test drives LanguageManager from a Lua script that adds key and
 * value pairs and switches language, then reads the Text and Image components that MultiLanguage
 * keeps updated, including sprites loaded from an atlas registered with Addressables. Art makes
 * blank sprites of a chosen size, since only their size matters.
 */
using System.Collections.Generic;
using System.Linq;
using Calveno.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Calveno.Tests
{
    public class WidgetTests : LuaTest
    {
        static Sprite Art(int w, int h) => Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), Vector2.zero);

        [Fact]
        public void ButtonsTextsAndImages()
        {
            var canvas = Scene();
            // CreateGameObject parents the button under the canvas and gives it a child named Text
            // holding the label.
            var go = LuaButton.CreateGameObject("Buy", canvas);
            var button = go.GetComponent<LuaButton>();
            button.label = "Buy now";
            button.fontSize = 30;
            var sprite = Art(4, 4);
            button.normalSprite = sprite;
            button.transition = Selectable.Transition.None;
            int clicks = 0;
            // Click fires only OnClick: the count ends at 1, so the OnHover listener, worth 100,
            // did not run.
            button.AddEventListener("OnClick", () => clicks++);
            button.AddEventListener("OnHover", () => clicks += 100);
            Click(go);
            Assert.Equal(1, clicks);
            Assert.Equal("Buy now", go.transform.Find("Text").GetComponent<Text>().text);
            Assert.Equal(30, button.text.fontSize);
            Assert.Same(sprite, go.GetComponent<Image>().sprite);
            Assert.Equal(Selectable.Transition.None, go.GetComponent<Button>().transition);

            // OnClick finds the Button on its own object when none was assigned
            var bare = new GameObject("bare", typeof(Button), typeof(LuaButton));
            bare.GetComponent<LuaButton>().OnClick.AddListener(() => clicks++);
            Click(bare);
            // The bare button's listener brings the count to 2.
            Assert.Equal(2, clicks);

            // The factory adds exactly one LuaText, whose setters write through to the Text on the
            // same object.
            var label = LuaText.CreateGameObject("Label", canvas);
            Assert.Single(label.GetComponents<LuaText>());
            var text = label.GetComponent<LuaText>();
            text.text = "hi";
            text.alignment = TextAnchor.UpperLeft;
            text.color = Color.white;
            text.fontSize = 20;
            text.supportRichText = true;
            // Calling ShowOutline twice still leaves one Outline.
            text.ShowOutline();
            text.ShowOutline();
            var t = label.GetComponent<Text>();
            Assert.Equal(("hi", TextAnchor.UpperLeft, Color.white, 20, true), (t.text, t.alignment, t.color, t.fontSize, t.supportRichText));
            Assert.Equal("Arial.ttf", t.font.name);
            Assert.Single(label.GetComponents<Outline>());

            var image = LuaImage.CreateGameObject("Pic", canvas);
            // A new image is sliced, parented to the canvas and anchored at the centre.
            Assert.Equal(Image.Type.Sliced, image.GetComponent<LuaImage>().type);
            Assert.Same(canvas, image.transform.parent);
            Assert.Equal(new Vector2(0.5f, 0.5f), image.GetComponent<RectTransform>().anchorMin);

            var imageButton = LuaImageButton.CreateGameObject("IB", canvas);
            // The image button's texture is the LuaImage on its own object, and a Button is added
            // for clicks.
            Assert.Same(imageButton.GetComponent<LuaImage>(), imageButton.GetComponent<LuaImageButton>().texture);
            Assert.NotNull(imageButton.GetComponent<Button>());
        }

        [Fact]
        public void ToggleButtonAndDropdown()
        {
            // Built inactive, the toggle has both images assigned before the component is enabled.
            var go = new GameObject("toggle");
            go.SetActive(false);
            var toggle = go.AddComponent<LuaToggleButton>();
            toggle.normalImage = new GameObject("normal").AddComponent<Image>();
            toggle.selectImage = new GameObject("select").AddComponent<Image>();
            go.SetActive(true);
            Click(go);
            Assert.True(toggle.isOn);
            Assert.True(toggle.selectImage.gameObject.activeSelf);
            Assert.False(toggle.normalImage.gameObject.activeSelf);
            // Once not interactable, a click leaves the toggle on.
            toggle.interactable = false;
            Click(go);
            Assert.True(toggle.isOn);

            // Builds the hierarchy Unity's Dropdown needs: an inactive Template holding an Item
            // row with DropdownItem, its Text and Toggle.
            var dropGo = new GameObject("drop", typeof(RectTransform));
            var template = new GameObject("Template", typeof(RectTransform));
            template.transform.SetParent(dropGo.transform, false);
            var row = new GameObject("Item", typeof(RectTransform));
            row.transform.SetParent(template.transform, false);
            var item = row.AddComponent<Dropdown.DropdownItem>();
            item.text = row.AddComponent<Text>();
            item.toggle = row.AddComponent<Toggle>();
            template.SetActive(false);
            var drop = dropGo.AddComponent<LuaDropdown>();
            drop.template = (RectTransform)template.transform;
            // An entry with neither text nor sprite is skipped, so three calls give two options:
            // one, and the sprite-only entry.
            drop.AddItem("one", null);
            drop.AddItem(null, null);
            drop.AddItem(null, Art(2, 2));
            var rows = new List<string>();
            // CreateItemAction gets each row Show builds, once per option.
            drop.CreateItemAction = r => rows.Add(r.GetComponent<Text>().text);
            drop.Show();
            Assert.Equal(2, drop.options.Count);
            Assert.Equal(2, rows.Count);
            // Show puts the built list under the dropdown as Dropdown List, its first row reading
            // one.
            Assert.Equal("one", dropGo.transform.Find("Dropdown List").GetComponentsInChildren<Dropdown.DropdownItem>()[0].text.text);
        }

        [Fact]
        public void Localisation()
        {
            // A 64 by 32 sprite named star, in an atlas registered under the address icons.
            var atlas = new SpriteAtlas();
            atlas.Add("star", Art(64, 32));
            Addressables.Register("icons", atlas);
            // Add splits a pair at the first equals sign, since .- matches as little as it can:
            // lv=Lv {0} gives key lv and value Lv {0}.
            var script = Script("lang", @"
local M = {}
function M:Add(pair)
    local key, value = pair:match('(.-)=(.*)')
    CS.Calveno.UI.LanguageManager.Instance:AddSource(key, value)
end
function M:Language(brief) CS.Calveno.UI.LanguageManager.Instance:SetLanguage(brief) end
return M");
            var manager = LanguageManager.Instance;
            var title = new GameObject("title", typeof(Text)).AddComponent<MultiLanguage>();
            title.currentID = "hello";
            var level = new GameObject("level", typeof(Text)).AddComponent<MultiLanguage>();
            level.currentID = "lv";
            var icon = new GameObject("icon", typeof(Image)).AddComponent<MultiLanguage>();
            icon.currentID = "icon";
            var gone = new GameObject("gone", typeof(Text)).AddComponent<MultiLanguage>();
            gone.currentID = "hello";
            // Before any source exists, a text shows its own ID.
            Engine.Frame();
            Assert.Equal("hello", title.GetComponent<Text>().text);

            script.CallLuaFunction("Add", "hello=Hello");
            script.CallLuaFunction("Add", "lv=Lv {0}");
            // SetText fills {0} with 5, so the level reads Lv 5.
            level.SetText(new[] { "5" });
            // The value icons@star loads sprite star from the atlas at icons and sizes the image
            // to it, 64 by 32.
            script.CallLuaFunction("Add", "icon=icons@star");
            // gone is destroyed before the later updates, which still reach the other texts.
            Object.Destroy(gone.gameObject);
            Engine.Frames(2);
            // Sources apply at once: the title reads Hi right after Add.
            script.CallLuaFunction("Add", "hello=Hi");
            Assert.Equal("Hi", title.GetComponent<Text>().text);
            Assert.Equal("Lv 5", level.GetComponent<Text>().text);
            Assert.Equal(64, icon.GetComponent<Image>().sprite.rect.width);
            Assert.Equal(new Vector2(64, 32), icon.GetComponent<RectTransform>().sizeDelta);

            // Switching the ID to lv shows the raw format, since the title has no arguments, and
            // later changes to hello no longer reach it.
            title.currentID = "lv";
            Assert.Equal("Lv {0}", title.GetComponent<Text>().text);
            script.CallLuaFunction("Add", "hello=Hey");
            Assert.Equal("Lv {0}", title.GetComponent<Text>().text);
            Assert.True(manager.HasKey("lv"));
            Assert.False(manager.HasKey("nope"));
            Assert.Equal("Hey", manager.GetValue("hello"));
            // A missing key gives null rather than the key.
            Assert.Null(manager.GetValue("nope"));

            // Under en the text reads back as set; with brief kh the same text reads back as a
            // different string, so the setter converts text for that language.
            var khmer = new GameObject("kh").AddComponent<LanguageText>();
            script.CallLuaFunction("Language", "en");
            khmer.text = "\u1781\u17D2\u179A\u17B6";
            Assert.Equal("\u1781\u17D2\u179A\u17B6", khmer.text);
            script.CallLuaFunction("Language", "kh");
            Assert.Equal("kh", manager.brief);
            khmer.text = "\u1781\u17D2\u179A\u17B6";
            Assert.Equal("\u11D0", khmer.text);
        }
    }
}
