// Stand-in for Unity's UnityEngine.EventSystems: EventSystem (selection, pointer-over-UI test), event data, handler interfaces.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// The stub only stores the object, unlike Unity, which also sends deselect and select
        /// events to the old and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() => systems.Remove(this);

        // True when the mouse is over an active raycast-target Graphic of an enabled Canvas whose
        // CanvasGroups block raycasts (the test a GraphicRaycaster makes, on the rects as set).
        public bool IsPointerOverGameObject()
        {
            Vector2 p = Input.mousePosition;
            foreach (var g in Object.FindObjectsOfType<Graphic>())
                if (Hits(g, p)) return true;
            return false;
        }

        static bool Hits(Graphic g, Vector2 p)
        {
            if (!g.raycastTarget || !g.isActiveAndEnabled) return false;
            var rt = g.rectTransform;
            var canvas = g.GetComponentInParent<Canvas>();
            if (rt == null || canvas == null || !canvas.isActiveAndEnabled) return false;
            if (!CanvasGroup.Allows(g.transform, cg => cg.blocksRaycasts)) return false;
            // A camera-space or world-space canvas without a camera is taken as an overlay.
            Camera cam = canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Rect r = rt.rect;
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            // The hit area is the axis-aligned screen box around the rect's four corners, so a
            // rotated or skewed graphic also catches points in that box's empty corners; Unity
            // tests the point exactly against the rect in its own plane.
            foreach (var c in new[] { new Vector3(r.xMin, r.yMin, 0f), new Vector3(r.xMin, r.yMax, 0f), new Vector3(r.xMax, r.yMin, 0f), new Vector3(r.xMax, r.yMax, 0f) })
            {
                Vector3 w = rt.TransformPoint(c);
                Vector3 s = cam != null ? cam.WorldToScreenPoint(w) : w;
                x0 = Mathf.Min(x0, s.x); x1 = Mathf.Max(x1, s.x); y0 = Mathf.Min(y0, s.y); y1 = Mathf.Max(y1, s.y);
            }
            return p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1;
        }
    }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}
