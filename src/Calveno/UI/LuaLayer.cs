/*
 * Creates canvases rendered by the scene's UICamera in screen-space-camera mode, scaled against a
 * 1920x1080 reference, and switches them between landscape and portrait. CreateGameObject records
 * the screen's aspect ratio in shared static state. SetMatchMode later reads the gyro and keeps
 * the current orientation when it fits the requested mode. It then limits autorotation to that
 * mode, swaps the reference resolution, and picks the width-or-height match from the recorded
 * ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

namespace Calveno.UI
{
    [LuaCallCSharp(GenFlag.No)]
    public class LuaLayer : MonoBehaviour
    {
        /// <summary>
        /// Long side over short side from the most recent CreateGameObject, so it holds in either
        /// orientation; shared by every layer. Stays 0 until the first layer is created.
        /// </summary>
        static float __curMatchScale = 0;
        public static LuaLayer CreateGameObject(string name = null)
        {
            if (name == null) { name = "LuaLayer"; }
            GameObject go = new GameObject(name, typeof(Canvas));
            Canvas c = go.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceCamera;
            // Find needs an active object named UICamera; without one it returns null and the next
            // line throws.
            GameObject camera = GameObject.Find("UICamera");
            c.worldCamera = camera.GetComponent<Camera>();

            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // The first match value comes from UIUtils, not from this class's own GetCanvasMatch.
            scaler.matchWidthOrHeight = UIUtils.GetCanvasMatch("width");
            go.AddComponent<GraphicRaycaster>();

            LuaLayer comp = go.AddComponent<LuaLayer>();
            // Layer 5 is Unity's built-in UI layer.
            go.layer = 5;
            // Example: 2400x1080 and 1080x2400 both give 2.22. This value is only read later by
            // GetCanvasMatch, not by the scaler set up above.
            __curMatchScale = Screen.width > Screen.height ? (float)Screen.width / Screen.height : (float)Screen.height / Screen.width;
            return comp;
        }

        public void SetOrderInLayer(int index)
        {
            UIUtils.SetOrderInLayer(this.gameObject, index);
        }

        public void Clear()
        {
            UIUtils.RemoveAllChildren(this.gameObject, true);
        }

        /// <summary>
        /// A device lying flat (|z| over 0.9) gives AutoRotation. Otherwise landscape when |x| beats
        /// |y|, else the sign of y picks portrait (held upright, gravity runs down y) or upside-down.
        /// </summary>
        private static ScreenOrientation CheckOrientation()
        {
            if (Mathf.Abs(Input.gyro.gravity.z) <= 0.9f)
            {
                if (Mathf.Abs(Input.gyro.gravity.x) > Mathf.Abs(Input.gyro.gravity.y))
                {
                    if (Input.gyro.gravity.x > 0)
                    {
                        return ScreenOrientation.LandscapeRight;
                    }
                    else
                    {
                        return ScreenOrientation.LandscapeLeft;
                    }
                }
                else if (Input.gyro.gravity.y < 0)
                {
                    return ScreenOrientation.Portrait;
                }
                else
                {
                    return ScreenOrientation.PortraitUpsideDown;
                }
            }

            return ScreenOrientation.AutoRotation;
        }

        public void SetMatchMode(string mode)
        {
            ScreenOrientation currentOrientation = CheckOrientation();
            // Any mode other than "width" or "height" changes nothing.
            if (mode == "width")
            {
                // An existing landscape orientation is kept so the screen does not flip; any other
                // reading, including a flat device, forces LandscapeLeft.
                if (currentOrientation == ScreenOrientation.LandscapeRight || currentOrientation == ScreenOrientation.LandscapeLeft)
                {
                    Screen.orientation = currentOrientation;
                }
                else
                {
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                }
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                // AutoRotation is set last, so after the forced starting orientation the OS
                // rotates only among the orientations enabled just above.
                Screen.orientation = ScreenOrientation.AutoRotation;
                var scaler = this.GetComponent<CanvasScaler>();

                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.matchWidthOrHeight = GetCanvasMatch(mode);
            }
            else if (mode == "height")
            {
                if (currentOrientation == ScreenOrientation.Portrait || currentOrientation == ScreenOrientation.PortraitUpsideDown)
                {
                    Screen.orientation = currentOrientation;
                }
                else
                {
                    Screen.orientation = ScreenOrientation.Portrait;
                }
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
                Screen.orientation = ScreenOrientation.AutoRotation;
                var scaler = this.GetComponent<CanvasScaler>();
                // Portrait mode swaps the reference to 1080x1920 so it matches the rotated screen.
                scaler.referenceResolution = new Vector2(1080, 1920);
                scaler.matchWidthOrHeight = GetCanvasMatch(mode);
            }
        }

        /// <summary>
        /// Compares the recorded long/short ratio with 16:9, about 1.78 (0 means match width, 1
        /// means match height). Screens longer than 16:9 scale by their short side in both modes,
        /// and squarer ones by their long side. For a ratio of 2.22, width mode returns 1 and
        /// matches the 1080 height, while height mode returns 0 and matches the 1080 width. For
        /// 1.33, width mode returns 0 and height mode returns 1. A ratio of exactly 16:9 is not
        /// less, so width mode gives 1 and height mode gives 0.
        /// </summary>
        private static float GetCanvasMatch(string mode)
        {
            if (mode == "height")
            {
                if (__curMatchScale < 1920f / 1080f)
                {
                    return 1;
                }
                return 0;
            }

            if (__curMatchScale < 1920f / 1080f)
            {
                return 0;
            }
            return 1;
        }
    }
}
