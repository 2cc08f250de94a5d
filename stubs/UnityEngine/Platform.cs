// Stand-in for the engine services the project reads: Time, Screen, Input, Application, Debug,
// Camera, Canvas, CanvasGroup, Resources, Font, Sprite, Texture2D, WebCamTexture, physics event
// types, yield instructions, attributes and SceneManager. The host sets what a device would
// report (screen size, touches, keys, gyro, reachability) through the setters named here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            time = 0;
            frameCount = 0;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen flag is ignored and the new size shows at once; Unity applies
            // fullscreen mode too.
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            SetResolution(1920, 1080, false);
            orientation = ScreenOrientation.LandscapeLeft;
            autorotateToLandscapeLeft = autorotateToLandscapeRight = autorotateToPortrait = autorotateToPortraitUpsideDown = true;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        /// <summary>Set by the host.</summary>
        public Vector3 gravity { get; set; } = new Vector3(0, 0, -1);
    }

    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static int s_KeyFrame = -1;

        public static Gyroscope gyro { get; private set; } = new Gyroscope();
        /// <summary>Set by the host.</summary>
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => s_Touches.ToArray();
        public static Touch GetTouch(int index) => s_Touches[index];

        /// <summary>Host: the touches of the coming frames.</summary>
        public static void SetTouches(params Touch[] touches) => s_Touches = touches ?? new Touch[0];

        /// <summary>Host: a key goes down or up; GetKeyDown/GetKeyUp report it during the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (s_KeyFrame != Time.frameCount + 1)
            {
                s_Down.Clear();
                s_Up.Clear();
                s_KeyFrame = Time.frameCount + 1;
            }
            (down ? s_Down : s_Up).Add(key);
        }

        static IEnumerable<KeyCode> KeysThisFrame(HashSet<KeyCode> set) => s_KeyFrame == Time.frameCount ? set : Enumerable.Empty<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => KeysThisFrame(s_Down).Contains(key);
        public static bool GetKeyUp(KeyCode key) => KeysThisFrame(s_Up).Contains(key);

        internal static void Reset()
        {
            s_Touches = new Touch[0];
            s_Down.Clear();
            s_Up.Clear();
            mousePosition = Vector3.zero;
            gyro = new Gyroscope();
        }
    }

    public static class Application
    {
        static string s_PersistentDataPath;

        /// <summary>A folder the host may set; by default one under the system's temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>The program's folder, unless the host sets another.</summary>
        public static string dataPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>Set by the host.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        internal static void Reset()
        {
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Errors go to standard output like any log line; Unity marks them as errors in its log.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine(message);
        /// <summary>
        /// Exceptions are printed to standard output with no error marking, unlike Unity's log.
        /// </summary>
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    /// <summary>An orthographic camera: screen pixels map one to one onto world units around it.</summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.AllObjects())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled) return cam;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + p.x - Screen.width / 2f, c.y + p.y - Screen.height / 2f, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(p.x - c.x + Screen.width / 2f, p.y - c.y + Screen.height / 2f, p.z - c.z);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public static class Resources
    {
        /// <summary>A Font of that name, as the engine's built-in resources hold.</summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (type == typeof(Font)) return new Font(path);
            return null;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }

        /// <summary>
        /// pixelsPerUnit is dropped, while Unity keeps it on the sprite as pixelsPerUnit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Collision2D
    {
        public GameObject gameObject { get; set; }
        public Collider2D collider { get; set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected internal set; }
        /// <summary>
        /// Progress jumps from 0 to 1 when isDone is set, while Unity reports values in between
        /// during a load.
        /// </summary>
        public virtual float progress => isDone ? 1 : 0;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// UnloadSceneAsync returns null for every index here, while Unity returns an AsyncOperation
    /// when the scene can be unloaded.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>Destroys every root object not kept by DontDestroyOnLoad and builds the scene again.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);

        /// <summary>Unity refuses to unload the only loaded scene and returns null.</summary>
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => null;
    }
}
