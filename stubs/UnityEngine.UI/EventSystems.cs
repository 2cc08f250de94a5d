// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (RaycastAll over raycast-target
// graphics, topmost first), pointer data, the handler interfaces and ExecuteEvents, through which
// the host delivers clicks and drags as Unity's input module does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerEnter { get; set; }
        public Camera pressEventCamera { get; set; }
        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);

        /// <summary>Calls the handler on every active and enabled component of target that implements T.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool handled = false;
            foreach (var c in target.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    // A handler that throws stops the loop and the exception reaches the caller,
                    // unlike Unity, which logs each handler's exception and goes on to the next
                    // handler.
                    functor(handler, eventData);
                    handled = true;
                }
            }
            return handled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        public static EventSystem current
        {
            get { return s_Current != null ? s_Current : (s_Current = FindObjectOfType<EventSystem>()); }
            set { s_Current = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable()
        {
            if (s_Current == null) s_Current = this;
        }

        protected override void OnDisable()
        {
            if (s_Current == this) s_Current = null;
        }

        /// <summary>Raycast-target graphics whose screen rect holds the point, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            int order = 0;
            var hits = new List<(Graphic graphic, int sorting, int order)>();
            // Every active graphic under any root object is tested, unlike Unity, which raycasts
            // only canvases that carry a raycaster component and orders hits by its raycasters'
            // rules.
            foreach (var go in Engine.AllObjects().Where(g => g.transform.parent == null))
            {
                Walk(go.transform, eventData.position, hits, ref order);
            }
            foreach (var hit in hits.OrderByDescending(h => h.sorting).ThenByDescending(h => h.order))
            {
                raycastResults.Add(new RaycastResult { gameObject = hit.graphic.gameObject, sortingOrder = hit.sorting, depth = hit.order, screenPosition = eventData.position });
            }
        }

        static void Walk(Transform t, Vector2 point, List<(Graphic, int, int)> hits, ref int order)
        {
            if (!t.gameObject.activeInHierarchy) return;
            order++;
            var graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled && graphic.raycastTarget && t is RectTransform rt
                && (t.GetComponentInParent<CanvasGroup>() is var group && (group == null || group.blocksRaycasts)))
            {
                var canvas = t.GetComponentInParent<Canvas>();
                if (canvas != null)
                {
                    var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                    var corners = new Vector3[4];
                    rt.GetWorldCorners(corners);
                    var min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
                    var max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
                    if (point.x >= Math.Min(min.x, max.x) && point.x <= Math.Max(min.x, max.x) && point.y >= Math.Min(min.y, max.y) && point.y <= Math.Max(min.y, max.y))
                    {
                        hits.Add((graphic, SortingOrder(t), order));
                    }
                }
            }
            foreach (Transform child in t)
            {
                Walk(child, point, hits, ref order);
            }
        }

        static int SortingOrder(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && (c.overrideSorting || t.parent == null)) return c.sortingOrder;
            }
            return 0;
        }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>World to screen through the camera; without one, the canvas' origin is the screen's centre.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam != null) return cam.WorldToScreenPoint(worldPoint);
            // Unity instead returns the world x and y unchanged when there is no camera.
            return new Vector2(worldPoint.x + Screen.width / 2f, worldPoint.y + Screen.height / 2f);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // With a camera the screen point is not projected onto the rect's plane as in Unity;
            // the camera's result keeps its x and y and takes the rect's z.
            worldPoint = cam != null ? cam.ScreenToWorldPoint(screenPoint) : new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f);
            if (rect == null) return false;
            worldPoint.z = rect.position.z;
            return true;
        }
    }
}
