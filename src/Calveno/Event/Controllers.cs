using UnityEngine;
using UnityEngine.Events;

namespace Calveno.Event
{
    public class StateEvent : UnityEvent<string, float> { }

    public class KeyEvent : UnityEvent<bool, int> { }

    public class DoubleClickController : MonoBehaviour
    {
        public UnityEvent onDoubleClickEvent = new UnityEvent();
    }

    public class LongPressController : MonoBehaviour
    {
        public StateEvent onControllerEvent = new StateEvent();
    }

    public class GesturesController : MonoBehaviour
    {
        public StateEvent onGesturesEvent = new StateEvent();
    }

    public class ButtonTriggerController : MonoBehaviour
    {
        public StateEvent onTriggerEvent = new StateEvent();
    }

    public class InputKeyController : MonoBehaviour
    {
        public KeyEvent onControllerEvent = new KeyEvent();
    }
}
