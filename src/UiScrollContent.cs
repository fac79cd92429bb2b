/*
 * Moves the scroll content, either by a drag on the content itself or by an optional drag panel,
 * and sets UiScroll.idx from the rounded position. When nothing is being dragged, it eases the
 * content toward the selected row. Each change of idx fires UiScroll.e_onIdx_changed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UiScrollContent : MonoBehaviour, IDragHandler, IEndDragHandler {
    public RectTransform rt;
    public UiScroll uiScroll;
    
    [SerializeField] UiDragPanel uiDragPn;

    float scrollFactor;

    bool isDragging;

    public float lastIdx = -1;
    public void OnDrag(PointerEventData eventData)
    {
        isDragging = true;

        if (uiScroll.idx < 0) {
            // Damps the drag when idx is below 0; for example, idxRaw -0.5 gives a factor of 0.5,
            // and -1 or lower stops movement.
            scrollFactor = Mathf.Lerp(1, 0, -uiScroll.idxRaw);
        }else{
            scrollFactor = 1;
        }

        rt.localPosition += new Vector3( 0, eventData.delta.y * scrollFactor,0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
    }

    private void Update()
    {
        if (uiDragPn && uiDragPn.isOnDrag)
        {
            // 드래그 panel로 드래그 중인 경우

            rt.localPosition += new Vector3(0, uiDragPn.delta.y, 0);
            // Rounded and clamped to 0..liCnt-1, so 2.6 with 3 rows becomes 2.
            uiScroll.idx = Mathf.Clamp( Mathf.Round(uiScroll.idxRaw),0,uiScroll.liCnt-1);
          
        }
        else if(!isDragging)
        {
            // 드래그 panel 로 드래그 중이 아니고, Scroll Content를 직접드래그 중이 아닌 관성
            float toY = uiScroll.height * uiScroll.idx;

            // Eases toward the selected row's offset; Mathf.Lerp clamps deltaTime*30 to 1 on slow
            // frames.
            rt.anchoredPosition = new Vector3(rt.anchoredPosition.x, Mathf.Lerp(rt.anchoredPosition.y, toY, Time.deltaTime*30), 0);
        }
        else
        {
            //위 두 경우가 아닌 content를 직접 드래그 하고 있을 때..
            uiScroll.idx = Mathf.Clamp(Mathf.Round(uiScroll.idxRaw), 0, uiScroll.liCnt - 1);
        }

        // Fires the event once for each change, not every frame.
        if (lastIdx != uiScroll.idx)
        {
            lastIdx = uiScroll.idx;
            uiScroll.e_onIdx_changed.Invoke();
        }
    }
}
