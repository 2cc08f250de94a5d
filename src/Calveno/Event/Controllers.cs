/*
 * Turns pointer and keyboard input into UnityEvents. Each controller is a MonoBehaviour that keeps
 * its own press, timing or drag state between Unity's pointer callbacks and its Update. It reports
 * a state string with a number through StateEvent, or a down flag with a key code through
 * KeyEvent. Timing uses Time.time and Time.deltaTime, so it follows scaled game time and stands
 * still while Time.timeScale is 0.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Calveno.Event
{
    /// <summary>A state name and a number: seconds held, or a drag's length.</summary>
    public class StateEvent : UnityEvent<string, float> { }

    /// <summary>Whether the key went down, and its key code.</summary>
    public class KeyEvent : UnityEvent<bool, int> { }

    /// <summary>Raises onDoubleClickEvent for two clicks within 0.3 s.</summary>
    public class DoubleClickController : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onDoubleClickEvent = new UnityEvent();
        /// <summary>
        /// Starting at negative infinity means the first click can never count as the second of a
        /// pair.
        /// </summary>
        private float _lastClick = float.NegativeInfinity;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks at 1.00 s and 1.25 s are 0.25 s apart, which is within 0.3, so the event
            // fires. Clicks at 1.00 s and 1.40 s are not, and the second click starts a new pair.
            if (Time.time - _lastClick <= 0.3f)
            {
                // Resetting here makes a third quick click start a new pair, so three rapid clicks
                // raise the event once, not twice.
                _lastClick = float.NegativeInfinity;
                onDoubleClickEvent.Invoke();
            }
            else
            {
                _lastClick = Time.time;
            }
        }
    }

    /// <summary>"down" on press, "hold" each frame once held 0.5 s, "up" on release, with the seconds held.</summary>
    public class LongPressController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public StateEvent onControllerEvent = new StateEvent();
        private bool _pressed;
        private float _duration;

        public void OnPointerDown(PointerEventData eventData)
        {
            _pressed = true;
            _duration = 0;
            onControllerEvent.Invoke("down", 0);
        }

        void Update()
        {
            if (_pressed)
            {
                _duration += Time.deltaTime;
                // From 0.5 s on, "hold" is raised every frame rather than once. At 60 fps that
                // means about 30 frames of silence first, then one event per frame until release.
                if (_duration >= 0.5f)
                {
                    onControllerEvent.Invoke("hold", _duration);
                }
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // The guard makes an up without a preceding down report nothing and resets nothing.
            if (_pressed)
            {
                _pressed = false;
                onControllerEvent.Invoke("up", _duration);
            }
        }
    }

    /// <summary>A drag of 50 px or more reports "left", "right", "up" or "down" with its length.</summary>
    public class GesturesController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public StateEvent onGesturesEvent = new StateEvent();
        private Vector2 _start;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _start = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.position - _start;
            float distance = delta.magnitude;
            // The length uses both axes, so a drag of (30, 40) measures 50 and counts, while (35,
            // 35) measures about 49.5 and is dropped.
            if (distance < 50)
            {
                return;
            }
            string state;
            // The larger axis picks the direction, and equal axes count as horizontal. In Unity
            // screen coordinates y grows upwards, so a positive y is "up".
            if (Math.Abs(delta.x) >= Math.Abs(delta.y))
            {
                state = delta.x > 0 ? "right" : "left";
            }
            else
            {
                state = delta.y > 0 ? "up" : "down";
            }
            // A drag from (100, 100) to (40, 120) gives a delta of (-60, 20) and a length of about
            // 63.2, so it reports "left" with 63.2.
            onGesturesEvent.Invoke(state, distance);
        }
    }

    /// <summary>"down" on press, "trigger" every 0.2 s while held, "up" on release, with the seconds held.</summary>
    public class ButtonTriggerController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public StateEvent onTriggerEvent = new StateEvent();
        private bool _pressed;
        private float _duration;
        private float _sinceTrigger;

        public void OnPointerDown(PointerEventData eventData)
        {
            _pressed = true;
            _duration = 0;
            _sinceTrigger = 0;
            onTriggerEvent.Invoke("down", 0);
        }

        void Update()
        {
            if (_pressed)
            {
                _duration += Time.deltaTime;
                _sinceTrigger += Time.deltaTime;
                if (_sinceTrigger >= 0.2f)
                {
                    // Subtracting 0.2 instead of zeroing keeps the leftover, so triggers stay on
                    // 0.2 s marks. Only one trigger fires per frame, though: a 0.5 s frame fires
                    // once and leaves 0.3, and the next frame fires again.
                    _sinceTrigger -= 0.2f;
                    onTriggerEvent.Invoke("trigger", _duration);
                }
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_pressed)
            {
                _pressed = false;
                onTriggerEvent.Invoke("up", _duration);
            }
        }
    }

    /// <summary>Reports every key that goes down or up in the frame.</summary>
    public class InputKeyController : MonoBehaviour
    {
        public KeyEvent onControllerEvent = new KeyEvent();
        /// <summary>
        /// The KeyCode list is built once and shared by all instances.
        /// </summary>
        private static readonly KeyCode[] _keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        void Update()
        {
            // Every KeyCode is polled each frame. A key that goes down and up in the same frame
            // reports both, true first.
            foreach (KeyCode key in _keys)
            {
                if (Input.GetKeyDown(key))
                {
                    onControllerEvent.Invoke(true, (int)key);
                }
                if (Input.GetKeyUp(key))
                {
                    onControllerEvent.Invoke(false, (int)key);
                }
            }
        }
    }
}
