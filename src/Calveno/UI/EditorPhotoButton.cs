/*
 * Turns drags on a UI element into an event carrying an index, a dragging flag and the pointer
 * data. Listeners get one call for each drag move whose screen point hits a rect, then a final
 * call with dragging false and null data when the drag ends. EditorPhoto relies on that null to
 * tell the end apart from a move.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Calveno.UI
{
    public class EditorPhotoButtonEvent : UnityEngine.Events.UnityEvent<int, bool, UnityEngine.EventSystems.PointerEventData> { }

    public class EditorPhotoButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {

        private RectTransform _rectTransform;

        private bool _draging = false;

        public bool draging
        {
            get
            {
                return _draging;
            }
        }

        private EditorPhotoButtonEvent _events;
        /// <summary>
        /// Creates _events on first read. Until then, OnDrag and OnEndDrag raise nothing.
        /// </summary>
        public EditorPhotoButtonEvent DragEvent
        {
            get
            {
                if (_events == null)
                {
                    _events = new EditorPhotoButtonEvent();
                }

                return _events;
            }
        }

        private int _index;

        public int index
        {
            get { return _index; }
            set { _index = value; }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _draging = true;
            _rectTransform = transform as RectTransform;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Each move retargets to the RectTransform under the pointer. If there is none, the
            // one from the last move or from OnBeginDrag is kept.
            if (eventData.pointerEnter != null && eventData.pointerEnter.transform as RectTransform != null)
            {
                _rectTransform = eventData.pointerEnter.transform as RectTransform;
            }

            Vector3 cur_ray;
            // The event fires only when the screen point hits that rect's plane. The world point
            // itself is not used.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out cur_ray))
            {
                _events?.Invoke(_index, _draging, eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _draging = false;
            _events?.Invoke(_index, _draging, null);
        }
    }
}
