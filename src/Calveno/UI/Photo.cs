/*
 * Gets a picture from the device camera or from an image file into an EditorPhoto. When the editor
 * raises code 3, the picture is resampled to the requested size, written as a PNG under
 * persistentDataPath, and handed back as a path and a Sprite. A caller first calls StartCamera or
 * GalleryUsePhoto, which store the request in fields that the later callbacks read and subscribe
 * OnEditor. TakePhoto or OnGetTextureFromPath then sets the editor's texture. WebCamera wraps a
 * WebCamTexture, and ImageProcessor cuts a centred square.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Calveno.UI
{
    public static class ImageProcessor
    {
        /// <summary>A centred square crop of the source; portrait says the long side is the height.</summary>
        public static Texture2D CopyTexture(Texture2D source, bool portrait)
        {
            // In portrait the side is the width, and the crop is centred vertically. For 1080x1920
            // that gives a side of 1080, x 0 and y (1920-1080)/2 = 420. For 1920x1080 with
            // portrait false, the crop starts at x 420.
            int size = portrait ? source.width : source.height;
            Texture2D result = new Texture2D(size, size, source.format, false);
            result.SetPixels(source.GetPixels((source.width - size) / 2, (source.height - size) / 2, size, size));
            result.Apply();
            return result;
        }
    }

    /// <summary>
    /// Takes a picture from the device camera or the gallery into the editor; once the editor
    /// reports OK, the picture is saved as a PNG of the requested size and handed back.
    /// </summary>
    public class PhotoControl : MonoBehaviour
    {
        public Action<Texture2D> callback;
        public WebCamera _camera;
        public EditorPhoto _editor;
        public Button btnPhoto;
        [SerializeField] private GameObject _frame;

        private string _name;
        private int _width;
        private int _height;
        private int _rename;
        private Action<int, string, Sprite> _cb;

        /// <summary>
        /// Each request overwrites the previous one's name, size and callback, so only the latest
        /// caller is answered.
        /// </summary>
        void Request(string name, int width, int height, float x, float y, int rename, Action<int, string, Sprite> cb)
        {
            _name = name;
            _width = width;
            _height = height;
            _rename = rename;
            _cb = cb;
            UIUtils.SetPosition(_editor.gameObject, x, y);
            // Removing before adding keeps repeated requests from stacking listeners, so OnEditor
            // runs once per editor event. Removing a listener that was never added does nothing.
            _editor.EditorEvent.RemoveListener(OnEditor);
            _editor.EditorEvent.AddListener(OnEditor);
        }

        public void StartCamera(string name, int width, int height, float x, float y, int rename, Action<int, string, Sprite> cb, bool imageFrame = true, bool isGallery = true, bool showCamera = true)
        {
            Request(name, width, height, x, y, rename, cb);
            if (_frame != null)
            {
                _frame.SetActive(imageFrame);
            }
            if (showCamera)
            {
                // The requested size is only a hint to WebCamTexture; TakePhoto uses whatever size
                // the camera actually delivers.
                _camera.Play(width, height);
            }
            // Same remove-then-add pattern as above, so one press takes one photo.
            btnPhoto.onClick.RemoveListener(TakePhoto);
            btnPhoto.onClick.AddListener(TakePhoto);
        }

        /// <summary>The same request without the camera: the picture comes as a file path, through OnGetTextureFromPath.</summary>
        public void GalleryUsePhoto(string name, int width, int height, float x, float y, int rename, Action<int, string, Sprite> cb)
        {
            Request(name, width, height, x, y, rename, cb);
            // Stop leaves the WebCamTexture object in place; Play replaces it.
            _camera.Stop();
        }

        void TakePhoto()
        {
            _editor.texture = _camera.TakePhoto();
        }

        public IEnumerator OnGetTextureFromPath(string path)
        {
            // Nothing is read until the coroutine is resumed after its first yield, one frame
            // later.
            yield return null;
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the file's own
            // dimensions.
            Texture2D texture = new Texture2D(2, 2);
            if (!File.Exists(path) || !texture.LoadImage(File.ReadAllBytes(path)))
            {
                // A missing file or bytes LoadImage cannot decode report -1 with nulls. A
                // successful load returns nothing to the caller until the editor raises code 3.
                _cb?.Invoke(-1, null, null);
                yield break;
            }
            _editor.texture = texture;
        }

        void OnEditor(int code, Texture2D texture)
        {
            // Every other code is ignored, and the picture is then read from _editor.texture, not
            // from the texture argument.
            if (code != 3)
            {
                return;
            }
            Texture2D picture = _editor.texture;
            if (picture == null)
            {
                _cb?.Invoke(-1, null, null);
                return;
            }
            Texture2D result = new Texture2D(_width, _height, TextureFormat.RGBA32, false);
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    // Sampling at pixel centres keeps the edges symmetric: for a width of 200, x 0
                    // samples u 0.0025. The picture is stretched to the target size without
                    // keeping its aspect, so 1280x720 to 200x200 squashes it horizontally.
                    result.SetPixel(x, y, picture.GetPixelBilinear((x + 0.5f) / _width, (y + 0.5f) / _height));
                }
            }
            result.Apply();
            // A nonzero rename appends the millisecond stamp, as in "name_<ms>", so each save gets
            // a new file. Otherwise the same name is overwritten.
            string name = _rename != 0 ? _name + "_" + DateTimeUtil.longStamp : _name;
            string path = Path.Combine(Application.persistentDataPath, name + ".png");
            File.WriteAllBytes(path, result.EncodeToPNG());
            _camera.Stop();
            Sprite sprite = Sprite.Create(result, new Rect(0, 0, result.width, result.height), new Vector2(0.5f, 0.5f));
            // Success reports 0 with the saved path and a centred-pivot Sprite; the optional
            // callback also receives the texture.
            _cb?.Invoke(0, path, sprite);
            callback?.Invoke(result);
        }
    }
}

namespace Calveno
{
    /// <summary>The device camera on a GameObject.</summary>
    public class WebCamera : MonoBehaviour
    {
        private WebCamTexture _texture;

        public bool isPlaying => _texture != null && _texture.isPlaying;

        public void Play(int width, int height)
        {
            // The current texture is stopped before a new one is made, so at most one camera
            // stream plays from this object.
            Stop();
            _texture = new WebCamTexture(width, height);
            _texture.Play();
        }

        public void Stop()
        {
            if (_texture != null)
            {
                _texture.Stop();
            }
        }

        /// <summary>The current frame as a picture of the camera's size.</summary>
        public Texture2D TakePhoto()
        {
            // RGB24 has no alpha channel, and the size comes from the live texture rather than
            // from the request.
            Texture2D photo = new Texture2D(_texture.width, _texture.height, TextureFormat.RGB24, false);
            photo.SetPixels(_texture.GetPixels());
            photo.Apply();
            return photo;
        }

        void OnDestroy()
        {
            Stop();
        }
    }
}
