/*
 * Tests the photo editor and the PhotoControl that drives it from Lua. The first test feeds an
 * EditorPhoto pictures, touches and drags, and checks how the preview is fitted to its 1080 by
 * 1080 frame, moved, scaled, turned, clamped on release and captured. The second calls
 * PhotoControl through its Lua wrapper and checks the files, sizes and callback codes of camera,
 * plain and gallery captures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calveno.Lua;
using Calveno.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;
using Xunit;

namespace Calveno.Tests
{
    public class PhotoTests : LuaTest
    {
        /// <summary>
        /// Builds the editor inactive and fills its private preview, button and mask fields before
        /// activating it, so its setup finds them. The frame that drags hit is 1080 square.
        /// </summary>
        EditorPhoto Editor(Transform canvas)
        {
            var go = new GameObject("Editor", typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(canvas, false);
            var editor = go.AddComponent<EditorPhoto>();
            var preview = new GameObject("Preview", typeof(RectTransform)).AddComponent<Image>();
            preview.transform.SetParent(go.transform, false);
            var frame = new GameObject("Frame", typeof(RectTransform));
            frame.transform.SetParent(go.transform, false);
            ((RectTransform)frame.transform).sizeDelta = new Vector2(1080, 1080);
            var mask = new GameObject("Mask", typeof(RectTransform));
            mask.transform.SetParent(go.transform, false);
            Serialize(editor, "_preview", preview);
            Serialize(editor, "_button", frame.AddComponent<EditorPhotoButton>());
            Serialize(editor, "_mask", mask);
            go.SetActive(true);
            return editor;
        }

        /// <summary>
        /// All fingers are at height 540, so a pinch changes only their horizontal distance.
        /// </summary>
        static Touch Finger(float x, TouchPhase phase) => new Touch { position = new Vector2(x, 540), phase = phase };

        [Fact]
        public void EditorPhotoFitsDragsPinchesTurnsAndCaptures()
        {
            var editor = Editor(Scene());
            var events = new List<string>();
            editor.EditorEvent.AddListener((code, t) => events.Add(code + ":" + (t == null ? "null" : t.width + "x" + t.height)));
            var picture = new Texture2D(2000, 1000);
            // Setting the same texture twice leaves the fit as it is: 2000 by 1000, scaled so the
            // short side covers 1080, gives 2160 by 1080, centred.
            editor.texture = picture;
            editor.texture = picture;
            var preview = (RectTransform)editor.transform.Find("Preview");
            Assert.Equal(new Vector2(2160, 1080), preview.sizeDelta);
            Assert.Equal(Vector2.zero, preview.anchoredPosition);
            editor.aspect = true;
            Assert.True(editor.aspect && preview.GetComponent<Image>().preserveAspect);

            // a finger drags the picture past the frame; on release it is clamped back
            var frame = editor.transform.Find("Frame").gameObject;
            Input.SetTouches(Finger(960, TouchPhase.Moved));
            var drag = Pointer(new Vector2(960, 540));
            drag.delta = new Vector2(100, 0);
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.dragHandler);
            Engine.Frame();
            Assert.Equal(100, preview.anchoredPosition.x);
            drag.delta = new Vector2(1000, 300);
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.dragHandler);
            Engine.Frame();
            // While the drag lasts the preview follows each delta without limits: 100 + 1000 =
            // 1100 across and 300 up.
            Assert.Equal(new Vector2(1100, 300), preview.anchoredPosition);
            Input.SetTouches();
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.endDragHandler);
            Engine.Frame();
            // On release the position is clamped to half the overhang: (2160 - 1080) / 2 = 540
            // across and (1080 - 1080) / 2 = 0 up.
            Assert.Equal(new Vector2(540, 0), preview.anchoredPosition);

            // Two fingers that move from 100 apart to 120 apart enlarge the preview to 2200 by
            // 1100, keeping its 2:1 shape.
            Input.SetTouches(Finger(900, TouchPhase.Began), Finger(1000, TouchPhase.Began));
            Engine.Frame();
            Input.SetTouches(Finger(890, TouchPhase.Moved), Finger(1010, TouchPhase.Moved));
            Engine.Frame();
            Assert.Equal(new Vector2(2200, 1100), preview.sizeDelta);
            Input.SetTouches();

            // Action 2 turns the preview to 270 degrees; action 1 below undoes the turn and refits
            // it to 2160 by 1080.
            editor.OnAction(2);
            Assert.Equal(270, preview.localRotation.eulerAngles.z);
            // turned, the long side runs up the frame: a drag up stays, the one across is clamped
            Drag(frame, new Vector2(0, 400));
            // Turned, the 2200 by 1100 preview spans 2200 up and 1100 across. The 400 up is within
            // (2200 - 1080) / 2 = 560, but across it may move only (1100 - 1080) / 2 = 10.
            Assert.Equal(new Vector2(10, 400), preview.anchoredPosition);
            var shown = preview.GetComponent<Image>().sprite;
            editor.OnAction(1);
            Assert.Equal(Quaternion.identity, preview.localRotation);
            Assert.Equal(new Vector2(2160, 1080), preview.sizeDelta);

            // Action 0 captures, and three frames let the capture finish before its result is read
            // as the editor's texture.
            editor.OnAction(0);
            Engine.Frames(3);
            // the sprite and the capture that a reset or a capture replaces are destroyed
            var shot = editor.texture;
            editor.OnAction(0);
            Engine.Frames(3);
            Assert.True(shown == null && shot == null && editor.texture != null);
            editor.OnAction(3);
            // Each capture reports code 0 with a 1080 square texture, the size of the frame, and
            // action 3 reports code 3 with no texture. With the square capture as the texture, the
            // fit is 1080 by 1080.
            Assert.Equal(new[] { "0:1080x1080", "0:1080x1080", "3:null" }, events);
            Assert.Equal(new Vector2(1080, 1080), preview.sizeDelta);

            // a tall picture pinched narrower is widened back, and clamped by its new height
            editor.texture = new Texture2D(1000, 2000);
            Input.SetTouches(Finger(900, TouchPhase.Began), Finger(1000, TouchPhase.Began));
            Engine.Frame();
            Input.SetTouches(Finger(910, TouchPhase.Moved), Finger(990, TouchPhase.Moved));
            Engine.Frame();
            Assert.Equal(new Vector2(1040, 2080), preview.sizeDelta);
            Drag(frame, new Vector2(0, 600));
            // On release the width goes back to 1080 and the height with it to 2160, so the 600
            // drag up is clamped to (2160 - 1080) / 2 = 540.
            Assert.Equal(new Vector2(1080, 2160), preview.sizeDelta);
            Assert.Equal(new Vector2(0, 540), preview.anchoredPosition);
        }

        /// <summary>A drag over the frame by delta, then the release frame that clamps it.</summary>
        void Drag(GameObject frame, Vector2 delta)
        {
            var drag = Pointer(new Vector2(960, 540));
            drag.delta = delta;
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(frame, drag, ExecuteEvents.endDragHandler);
            // Touches are cleared before the frame, so the editor sees the finger lifted when it
            // clamps.
            Input.SetTouches();
            Engine.Frame();
        }

        [Fact]
        public void PhotoControlFromLuaThroughItsWrap()
        {
            // Camera checks that a PhotoControl can be made and its fields read from Lua, and that
            // a wrong argument list fails inside pcall. It then starts the camera for a 64 by 32
            // picture with the editor at (10, 20). Plain clears _camera before starting, and
            // Gallery loads a file from a path in a coroutine.
            Module("photo", @"
local M = {}
local function cb(code, path, sprite) print('cb', code, path, sprite and sprite.rect.width) end
function M:Camera(photo)
    print('made', CS.Calveno.UI.PhotoControl() ~= nil)
    print('fields', photo._camera.name, photo._editor.name, photo.btnPhoto.name)
    photo.callback = function(tex) M.shot = tex print('callback', tex.width, tex.height) end
    print('bad', pcall(photo.StartCamera, photo, 'x'))
    photo:StartCamera('avatar', 64, 32, 10, 20, 0, cb)
end
function M:Plain(photo)
    photo._camera = nil
    photo:StartCamera('frame', 8, 8, 0, 0, 1, cb, false, false, false)
end
function M:Gallery(photo, path)
    photo:GalleryUsePhoto('gallery', 16, 16, 0, 0, 0, cb)
    photo:StartCoroutine(photo:OnGetTextureFromPath(path))
end
return M");
            var canvas = Scene();
            // Saved pictures go under Root, so Dispose removes them along with the modules.
            Application.persistentDataPath = Path.Combine(Root, "data");
            var go = new GameObject("Photo", typeof(RectTransform));
            go.transform.SetParent(canvas, false);
            var photo = go.AddComponent<PhotoControl>();
            photo._camera = new GameObject("Camera").AddComponent<WebCamera>();
            photo._editor = Editor(canvas);
            photo.btnPhoto = new GameObject("Shoot", typeof(Image), typeof(Button)).GetComponent<Button>();
            var frameMask = new GameObject("FrameMask");
            Serialize(photo, "_frame", frameMask);
            var lua = XLuaManager.Instance.CreateLuaClass("photo");
            // Picks the delegate shape by argument count: the photo alone, or the photo and one
            // string path.
            void Call(string name, params object[] args)
            {
                if (args.Length == 0) lua.Get<Action<LuaTable, object>>(name)(lua, photo);
                else lua.Get<Action<LuaTable, object, string>>(name)(lua, photo, (string)args[0]);
            }

            Call("Camera");
            Assert.Contains("made\ttrue", Log);
            Assert.Contains("fields\tCamera\tEditor\tShoot", Log);
            Assert.Contains("bad\tfalse\tinvalid arguments to Calveno.UI.PhotoControl.StartCamera!", Log);
            Assert.True(photo._camera.isPlaying);
            // The fourth and fifth StartCamera arguments, 10 and 20, become the editor's anchored
            // position.
            Assert.Equal(new Vector2(10, 20), ((RectTransform)photo._editor.transform).anchoredPosition);
            // no picture yet
            photo._editor.OnAction(3);
            // Confirming with no picture gives the callback code -1, with nil path and nil sprite.
            Assert.Contains("cb\t-1\tnil\tnil", Log);
            Click(photo.btnPhoto.gameObject);
            // The shoot button gives the editor a camera frame at the requested width of 64.
            Assert.Equal(64, photo._editor.texture.width);
            var picture = new Texture2D(20, 10);
            var colour = new Color(0.2f, 0.4f, 0.6f);
            // The picture has 20 × 10 = 200 pixels, all one colour, so every pixel of the 64 by 32
            // result must be that colour however it is scaled.
            picture.SetPixels(Enumerable.Repeat(colour, 200).ToArray());
            photo._editor.texture = picture;
            photo._editor.OnAction(3);
            Assert.All(lua.Get<Texture2D>("shot").GetPixels(0, 0, 64, 32), c => Assert.Equal(colour, c));
            string saved = Path.Combine(Application.persistentDataPath, "avatar.png");
            // Code 0 comes with the saved path, which is the first StartCamera argument plus .png,
            // and the sprite's width, printed by Lua as 64.0.
            Assert.Contains("cb\t0\t" + saved + "\t64.0", Log);
            Assert.Contains("callback\t64\t32", Log);
            var check = new Texture2D(1, 1);
            Assert.True(check.LoadImage(File.ReadAllBytes(saved)));
            Assert.Equal((64, 32), (check.width, check.height));

            Call("Plain");
            // After the plain start the frame mask is hidden.
            Assert.False(frameMask.activeSelf);
            // Plain cleared _camera, so a new WebCamera is assigned before confirming.
            photo._camera = new GameObject("Camera2").AddComponent<WebCamera>();
            photo._editor.OnAction(3);
            // Exactly one frame_*.png is written; its name adds a suffix to the given name, unlike
            // avatar.png.
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "frame_*.png"));

            Call("Gallery", saved);
            Engine.Frames(2);
            // The gallery loads avatar.png, saved above at 64 by 32, so after two frames the
            // editor's texture is 32 high.
            Assert.Equal(32, photo._editor.texture.height);
            photo._editor.OnAction(3);
            Assert.Contains("cb\t0\t" + Path.Combine(Application.persistentDataPath, "gallery.png") + "\t16.0", Log);
            Call("Gallery", Path.Combine(Root, "missing.png"));
            Engine.Frames(2);
            // A missing file gives another -1, two in all with the earlier one.
            Assert.Equal(2, Lines("cb\t-1\tnil\tnil").Count);
        }
    }
}
