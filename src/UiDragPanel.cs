/*
 * Exposes the latest pointer drag delta to other code and eases it toward zero each frame, so the
 * motion fades once dragging stops.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// drag한 이벤트를 받는 Component
/// </summary>
public class UiDragPanel : MonoBehaviour, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// drag한 거리
    /// </summary>
    public Vector2 delta;

    public bool isOnDrag;

    private void Update()
    {
        // At 60 fps, each frame keeps about 83% of delta.
        delta = Vector2.Lerp(delta, Vector2.zero, Time.deltaTime * 10);
    }

    public void OnDrag(PointerEventData eventData)
    {
        isOnDrag = true;
        delta = eventData.delta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isOnDrag = false;
    }
}
