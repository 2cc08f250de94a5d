/*
 * Lets the user frame an image inside a 1080-unit frame by dragging, pinching and rotating a
 * preview, and can capture the screen under the frame. Assigning texture resets the preview, and
 * the first assignment hooks the button's drag event so drags move it. OnAction handles four
 * codes: 0 captures the screen region under the button and raises the event with it, 1 resets, 2
 * turns a quarter, and 3 raises the event with no texture. Each gesture sets _adjust.
 * _adjustTexture then grows the preview to at least 1080 on each side and clamps its position,
 * either at once on reset or on the next frame with no touches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Calveno.UI
{
    public class EditorPhoto : MonoBehaviour
    {
        [SerializeField]
        private Image _preview;

        [SerializeField]
        private EditorPhotoButton _button;

        [SerializeField]
        private GameObject _mask;

        public System.Action<Texture2D> callback;

        /// <summary>
        /// The image being framed. GetScreenTexture replaces it with the captured shot, so a later
        /// reset rebuilds from that shot.
        /// </summary>
        private Texture2D _texture;
        // The last sprite and capture this editor made; each is destroyed when the next replaces it.
        private Sprite _sprite;
        private Texture2D _shot;
        private RectTransform _btn_rect;
        private RectTransform _preview_rect;

        /// <summary>
        /// OnAction raises _event through ?., so nothing fires while it is null. EditorEvent
        /// creates it on first read.
        /// </summary>
        public EditorPhotoEvent _event;

        /// <summary>
        /// Multiplies the change in finger distance during a pinch before it is added to the
        /// preview's width.
        /// </summary>
        private float _rollRate = 2.0f;
        public float rollRate
        {
            get
            {
                return _rollRate;
            }
            set
            {
                _rollRate = value;
            }
        }

        public bool aspect
        {
            get
            {
                return _preview.preserveAspect;
            }
            set
            {
                _preview.preserveAspect = value;
            }
        }

        public EditorPhotoEvent EditorEvent
        {
            get
            {
                if (_event == null)
                {
                    _event = new EditorPhotoEvent();
                }

                return _event;
            }
        }

        private void Start()
        {
        }

        /// <summary>
        /// Passes true to CopyTexture for portrait sources (width &lt; height) and false for square
        /// or landscape ones.
        /// </summary>
        private Texture2D _copyTexture(Texture2D source)
        {
            if (source.width < source.height)
            {
                return ImageProcessor.CopyTexture(source, true);
            }

            return ImageProcessor.CopyTexture(source, false);
        }

        public Texture2D texture
        {
            get
            {
                return _texture;
            }
            set
            {
                // The drag listener is added on the first set only, so each drag delta moves the
                // preview once.
                _texture = value;

                if (_btn_rect == null)
                {
                    _btn_rect = _button.gameObject.transform.GetComponent<RectTransform>();
                    _button.DragEvent.AddListener((int index, bool draging, UnityEngine.EventSystems.PointerEventData data) => {

                        // The end-drag call carries null data, so only calls made mid-drag move
                        // the preview. Every call, including the end, sets _adjust so the clamp
                        // runs once touches stop.
                        if (_preview != null && draging && data != null)
                        {
                            _preview.rectTransform.anchoredPosition += new Vector2(data.delta.x, data.delta.y);
                        }

                        _adjust = true;

                    }
                    );
                }

                // ResetPreview uses _btn_rect, which is filled just above on the first set.
                ResetPreview();
            }
        }

       

        /// <summary>
        /// Returns the preview to the origin with no rotation and rebuilds its sprite from _texture
        /// at native pixel size. It then recentres the button and mask and clamps immediately
        /// rather than waiting for a touch-free frame. It reads _texture's size, so a texture must
        /// be set first.
        /// </summary>
        private void ResetPreview()
        {
            if (_preview)
            {
                if (_preview_rect == null)
                {
                    // Cached here for _adjustTexture and the pinch in Update.
                    _preview_rect = _preview.gameObject.GetComponent<RectTransform>();
                }
                _preview.rectTransform.anchoredPosition = Vector2.zero;
                _preview.transform.localRotation = Quaternion.identity;
                Destroy(_sprite);
                _preview.sprite = _sprite = Sprite.Create(_texture, new Rect(0.0f, 0.0f, _texture.width, _texture.height), Vector2.zero);
                // The rect takes the sprite's pixel size, and _adjustTexture then grows it to
                // cover the frame.
                _preview.SetNativeSize();
                _btn_rect.anchoredPosition = Vector2.zero;
                _mask.gameObject.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                // The rotation counter returns to 0 to match the identity rotation set above.
                _rotate = 0;

                _adjust = true;

                _adjustTexture();
            }
        }

        /// <summary>
        /// Maps gyro gravity and landscape screen orientation to a code from 0 to 3. If |gravity.z|
        /// is above 0.9, or the screen is in neither landscape orientation, it returns 0. When
        /// gravity is mostly along x, LandscapeRight gives 0 and LandscapeLeft gives 1. Otherwise
        /// the sign of y decides: positive gives 3 for Right and 2 for Left, and the reverse when y
        /// is not positive.
        /// </summary>
        private int CheckOrientation()
        {
            Input.gyro.enabled = true;
            if (Mathf.Abs(Input.gyro.gravity.z) <= 0.9f)
            {
                if (Mathf.Abs(Input.gyro.gravity.x) > Mathf.Abs(Input.gyro.gravity.y))
                {
                    if (Screen.orientation == ScreenOrientation.LandscapeRight)
                    {
                        return 0;
                    }
                    else if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                    {
                        return 1;
                    }
                }
                else if (Input.gyro.gravity.y > 0)
                {
                    if (Screen.orientation == ScreenOrientation.LandscapeRight)
                    {
                        return 3;
                    }
                    else if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                    {
                        return 2;
                    }
                }
                else
                {
                    if (Screen.orientation == ScreenOrientation.LandscapeRight)
                    {
                        return 2;
                    }
                    else if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                    {
                        return 3;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Hides the mask and waits for the frame to finish. It then reads a region the size of the
        /// button's rect, scaled by Screen.height / 1080, shows the mask again, puts the shot in
        /// the preview and calls callout one frame later. For example, on a screen 1440 high a
        /// 900×900 rect reads 1200×1200 pixels.
        /// </summary>
        IEnumerator GetScreenTexture(System.Action callout)
        {
            RectTransform catchRect = _button.gameObject.transform.GetComponent<RectTransform>();
            // The button's screen point is taken before the wait, and the read is centred on it.
            Vector2 screenPos = Camera.main.WorldToScreenPoint(catchRect.position);
            
            _mask.SetActive(false);

            // ReadPixels copies the rendered frame, so the read waits until the frame without the
            // mask has finished drawing.
            yield return new WaitForEndOfFrame();

            float scale = Screen.height / 1080.0f;
            Vector2 size = catchRect.rect.size;
            // Truncated to whole pixels, since the texture size must be an integer.
            size = new Vector2((int)(scale * size.x), (int)(scale * size.y));
            Destroy(_shot);
            _texture = _shot = new Texture2D((int)size.x, (int)size.y, TextureFormat.RGB24, true);
            // The read is centred on the frame.
            Rect readPixelRect = new Rect(screenPos.x - size.x * 0.5f, screenPos.y - size.y * 0.5f, size.x, size.y);

            _texture.ReadPixels(readPixelRect, 0, 0, true);
            _texture.Apply();

            _mask.SetActive(true);

            _preview.transform.localScale = new Vector3(1, 1, 1);
            _preview.transform.localRotation = Quaternion.identity;
            Destroy(_sprite);
            _preview.sprite = _sprite = Sprite.Create(_texture, new Rect(0.0f, 0.0f, _texture.width, _texture.height), Vector2.zero);
            RectTransform rect = _preview.GetComponent<RectTransform>();
            _preview.SetNativeSize();
            rect.localPosition = new Vector3(0, 0, 0);

            yield return new WaitForEndOfFrame();

            callout?.Invoke();
        }

        public void OnAction(int code)
        {
            switch (code)
            {
                case 0: // Camera

                    // The listener receives the captured texture only after the coroutine
                    // finishes.
                    StartCoroutine(GetScreenTexture(delegate () {
                        _event?.Invoke(0, _texture);
                    }));

                    break;

                case 1: // Reset

                    ResetPreview();
                    break;

                case 2: // rotation

                    _preview.transform.Rotate(new Vector3(0, 0, -90));
                    // -90 on z is a clockwise quarter turn, and _rotate counts these in degrees:
                    // 90, 180, 270, then back to 0 on the fourth turn.
                    _rotate += 90;
                    if (_rotate == 360)
                    {
                        _rotate = 0;
                    }

                    _adjust = true;

                    break;

                case 3: // Ok

                    _event?.Invoke(3, null);
                    break;
            }
        }

        /// <summary>
        /// Tracks the preview's z rotation in 90-degree steps, which decides which axis each clamp
        /// limit applies to.
        /// </summary>
        int _rotate = 0;
        /// <summary>
        /// Set whenever the preview moves, resizes or turns, so _adjustTexture works once per
        /// change instead of every frame.
        /// </summary>
        bool _adjust = false;
        /// <summary>
        /// Grows the preview rect, keeping the texture's aspect, until both sides reach 1080, and
        /// never shrinks it. It then clamps the anchored position so the rect cannot slide inside
        /// the frame. Turned a quarter, the two limits trade axes. A second pass on localPosition
        /// follows.
        /// </summary>
        private void _adjustTexture()
        {
            if (_adjust && _texture && _preview)
            {
                // Only the height of this sizeDelta is used. The width is rebuilt from it using
                // the texture's aspect.
                Vector2 screen = _preview_rect.sizeDelta;

                float screen_height = screen.y;
                float screen_width = screen_height / texture.height * texture.width;
                
                if (texture.height <= texture.width)
                {
                    // 宽小于 1080
                    if (screen_width < 1080f)
                    {
                        screen_width = 1080f;
                        screen_height = (1080f / texture.width) * texture.height;
                        _preview_rect.sizeDelta = new Vector2(screen_width, screen_height);
                    }

                    if (screen_height < 1080)
                    {
                        screen_width = (texture.width * 1080.0f) / texture.height;
                        screen_height = 1080;
                        _preview_rect.sizeDelta = new Vector2(screen_width, screen_height);
                    }

                    Debug.Log(string.Format("_adjustTexture1:{0},{1}", screen_width, screen_height));
                }
                else
                {
                    //高小于1080
                    if (screen_height < 1080)
                    {
                        screen_width = (texture.width * 1080.0f) / texture.height;
                        screen_height = 1080f;
                        _preview_rect.sizeDelta = new Vector2(screen_width, screen_height);
                    }

                    if (screen_width < 1080)
                    {
                        screen_width = 1080f;
                        screen_height = (1080f / texture.width) * texture.height;
                        _preview_rect.sizeDelta = new Vector2(screen_width, screen_height);
                    }
                    //高大于宽度
                    Debug.Log(string.Format("_adjustTexture2:{0},{1}", screen_width, screen_height));
                }

                // 检查x轴
                float nx = 0;
                float ny = 0;
                Vector2 curpostion = _preview_rect.anchoredPosition;

                float max = 0f;
                float min = 0f;
                if (_rotate == 0 || _rotate == 180)
                {
                    // For example, a 2000×1000 texture at height 800 grows to 2160×1080. That
                    // gives max 540, so x stays within ±540, and min 0 pins y to 0.
                    max = (screen_width - 1080f) * 0.5f;
                    if (curpostion.x > max || curpostion.x < -max)
                    {
                        nx = curpostion.x > max ? max : -max;
                    }
                    else
                    {
                        nx = curpostion.x;
                    }

                    // Reduces to (screen_height - 1080) / 2, using the height after the resize
                    // above.
                    min = (screen_height - texture.height) * 0.5f + (texture.height - 1080) * 0.5f;
                    if (curpostion.y > min || curpostion.y < -min)
                    {
                        ny = curpostion.y > min ? min : -min;
                    }
                    else
                    {
                        ny = curpostion.y;
                    }
                }
                else
                {
                    // At 90 or 270 degrees, the width limit applies to y and the height limit to
                    // x.
                    max = (screen_width - 1080f) * 0.5f;
                    if (curpostion.y > max || curpostion.y < -max)
                    {
                        ny = curpostion.y > max ? max : -max;
                    }
                    else
                    {
                        ny = curpostion.y;
                    }

                    min = (screen_height - texture.height) * 0.5f + (texture.height - 1080) * 0.5f;
                    if (curpostion.x > min || curpostion.x < -min)
                    {
                        nx = curpostion.x > min ? min : -min;
                    }
                    else
                    {
                        nx = curpostion.x;
                    }
                }

                _preview_rect.anchoredPosition = new Vector2(nx, ny);

                float rpy = _preview_rect.transform.localPosition.y;
                float rpx = _preview_rect.transform.localPosition.x;
                bool bset = false;
                // Turned a quarter, the rect's width runs up the screen and its height across.
                float span_y = _rotate == 0 || _rotate == 180 ? screen_height : screen_width;
                float span_x = _rotate == 0 || _rotate == 180 ? screen_width : screen_height;
                // Second pass on localPosition: if an edge has still come inside the 540
                // half-frame, the axis is pinned so that edge meets the frame. An axis that needs
                // no pin keeps its place.
                if (_preview_rect.transform.localPosition.y + span_y / 2.0f < 540f)
                {
                    rpy = 540 - span_y / 2.0f;
                    bset = true;
                }
                // When the span is under 1080, both tests on an axis can pass, and the later
                // assignment wins.
                if (_preview_rect.transform.localPosition.y - span_y / 2.0f > -540f)
                {
                    rpy = span_y / 2.0f - 540;
                    bset = true;
                }

                if (_preview_rect.transform.localPosition.x + span_x / 2.0f < 540f)
                {
                    rpx = 540 - span_x / 2.0f;
                    bset = true;
                }

                if (_preview_rect.transform.localPosition.x - span_x / 2.0f > -540f)
                {
                    rpx = span_x / 2.0f - 540;
                    bset = true;
                }

                // localPosition is written only if some axis was pinned, and z is set to 0.
                if (bset)
                {
                    _preview_rect.transform.localPosition = new Vector3(rpx, rpy, 0.0f);
                    Debug.Log(string.Format("_preview_rectlocalPosition:{0},{1}", rpx, rpy));
                }

                Debug.Log(string.Format("_rotate = {0}, width = {1}, height = {2}, x = {3}, y = {4}, nx = {5}, ny = {6}, px = {7}, py = {8}", _rotate, _texture.width, _texture.height, curpostion.x, curpostion.y, nx, ny, screen.x, screen.y));
                // Cleared so the clamp waits for the next gesture or reset.
                _adjust = false;
            }
        }

        /// <summary>
        /// The touches from the previous frame, against which a pinch measures its change in
        /// distance.
        /// </summary>
        private Touch _touch1;
        private Touch _touch2;
        private bool _btn_down;

        /// <summary>
        /// Acts only while a texture is set. A frame with no touches runs the pending clamp, one
        /// touch records the finger, and two touches pinch. Drag movement comes from the button's
        /// drag event, not from here.
        /// </summary>
        protected void Update()
        {
            if (_texture != null)
            {
                int n = Input.touchCount;
                switch (n)
                {
                    case 0:

                        _adjustTexture();

                        break;

                    case 1:

                        _touch1 = Input.GetTouch(0);

                        break;

                    case 2:

                        Touch touch0 = Input.GetTouch(0);
                        Touch touch1 = Input.GetTouch(1);

                        // When the second finger lands or either finger lifts, the frame only
                        // stores the pair as the new baseline. This keeps the distance from being
                        // measured against touches from an earlier gesture.
                        if (touch1.phase == TouchPhase.Began || touch1.phase == TouchPhase.Ended ||
                            touch0.phase == TouchPhase.Ended)
                        {
                            _touch1 = touch0;
                            _touch2 = touch1;
                            break;
                        }

                        float length1 = Vector2.Distance(_touch1.position, _touch2.position);

                        float length2 = Vector2.Distance(touch0.position, touch1.position);

                        // For example, fingers moving from 200 to 230 apart with rollRate 2 give a
                        // delta of 60.
                        float delta = (length2 - length1) * rollRate;

                        float per = (float)texture.width / (float)texture.height;
                        if (per > 0)
                        {
                            // Height grows by delta/per so the texture's aspect is kept: 60 on a
                            // 2:1 texture adds 60 to the width and 30 to the height. A result at
                            // or below 512 on either side is refused.
                            Vector2 sd = _preview_rect.sizeDelta + new Vector2(delta, delta / per);
                            if (sd.x > 512f && sd.y > 512f)
                            {
                                _preview_rect.sizeDelta = sd;
                            }
                        }

                        _touch1 = touch0;
                        _touch2 = touch1;

                        // The clamp runs on the next frame with no touches.
                        _adjust = true;

                        break;

                   default:
                        break;
                }
            }
        }
    }
}
