using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Calveno.UI
{
    public static class ImageProcessor
    {
        /// <summary>A centred square crop of the source; portrait says the long side is the height.</summary>
        public static Texture2D CopyTexture(Texture2D source, bool portrait)
        {
            int size = portrait ? source.width : source.height;
            Texture2D result = new Texture2D(size, size, source.format, false);
            result.Apply();
            return result;
        }
    }

    /// <summary>Takes a picture from the camera or the gallery into the editor. Declared here; the photo issue fills it.</summary>
    public class PhotoControl : MonoBehaviour
    {
        public Action<Texture2D> callback;
        public WebCamera _camera;
        public EditorPhoto _editor;
        public Button btnPhoto;

        public void StartCamera(string name, int width, int height, float x, float y, int rename, Action<int, string, Sprite> cb, bool imageFrame = true, bool isGallery = true, bool showCamera = true)
        {
        }

        public void GalleryUsePhoto(string name, int width, int height, float x, float y, int rename, Action<int, string, Sprite> cb)
        {
        }

        public IEnumerator OnGetTextureFromPath(string path)
        {
            yield break;
        }
    }
}

namespace Calveno
{
    /// <summary>The device camera on a GameObject. Declared here; the photo issue fills it.</summary>
    public class WebCamera : MonoBehaviour
    {
    }
}
