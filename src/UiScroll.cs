/*
 * Tracks the selected row of a vertical list whose content UiScrollContent moves. Update turns the
 * content position into a fractional idxRaw, UiScrollContent rounds and clamps it into idx, and
 * AddItem and ClearAll keep liCnt in step with the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class UiScroll : MonoBehaviour
{
    public float idx;

    public float idxRaw;

    public RectTransform rt_scrollRect;

    public UiScrollContent uiContent;

    public float liCnt;

    public float height;

    public UnityEvent e_onIdx_changed;

    [HideInInspector]
    public List<Transform> tr_lis;

    private void Update()
    {
        if(liCnt <= 0)
        {
            return;
        }


        height = uiContent.rt.sizeDelta.y / liCnt;
        // For example, a content height of 500 with 5 rows gives a height of 100; y=250 gives
        // idxRaw 2.0.
        idxRaw = uiContent.rt.localPosition.y / height - 0.5f;

    }

    public void ClearAll() {
        for (int i = 0; i < tr_lis.Count; i++)
        {
            Destroy(tr_lis[i].gameObject);
        }
        tr_lis.Clear();
        liCnt = 0;
        idx = 0;
        // Setting lastIdx to -1 makes UiScrollContent fire e_onIdx_changed on its next Update.
        uiContent.lastIdx = -1;
    }

    public void AddItem(Transform tr_)
    {
        tr_.SetParent(uiContent.transform);
        tr_.localPosition = Vector3.zero;
        tr_.localScale = Vector3.one;
        tr_lis.Add(tr_);
        liCnt++;

    }

    public void Select(int _idx)
    {
        idx = _idx;
        idxRaw = _idx;
    }
}
