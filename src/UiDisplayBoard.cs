/*
 * Scrolls a line of localized messages as a ticker. Start creates one text element per unit, sizes
 * it from the message length and lays the elements end to end from startPos. Update moves each
 * element left at scrollSpeed. An element that has passed 1.1 times its own width left of zero
 * moves to just after the rightmost one and becomes the new rightmost. With fewer than two units
 * the component disables itself and the text stays still.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class UiDisplayBoard : MonoBehaviour
{
    [Serializable]
    public class Unit
    {
        public JLang.Data msg;
        [HideInInspector]
        public float width;
        [HideInInspector]
        public RectTransform ins_rt;
    }

    [SerializeField]
    private List<Unit> units;
    [SerializeField]
    private RectTransform p_textRt, rt;
    [SerializeField]
    private float minWidth;
    [SerializeField]
    private float charSize;
    [SerializeField]
    private float scrollSpeed;
    [SerializeField]
    private float startPos;

    /// <summary>
    /// The rightmost element; the next wrapped element is attached after it.
    /// </summary>
    private Unit lastUnit;

    void Start()
    {
        for (int i = 0; i < units.Count; i++)
        {
            var msg_ = JLang.ToStr(units[i].msg);
            // Width is at least minWidth; e.g. 20 chars at charSize 12 gives 240, raised to
            // minWidth if smaller.
            units[i].width = Mathf.Max(minWidth, msg_.Length * charSize);
            var ins_ = Instantiate(p_textRt);
            ins_.SetParent(rt);
            ins_.localPosition = new Vector3(rt.localPosition.x, rt.localPosition.y, 0.0f);
            ins_.localScale = Vector3.one;

            // The height is 1.2 times charSize, giving room for one line of text.
            ins_.sizeDelta = new Vector2(units[i].width, charSize * 1.2f);
            ins_.GetComponent<Text>().text = msg_;
            ins_.anchoredPosition = new Vector2(this.startPos, 0.0f);
            lastUnit = units[i];
            // The serialized startPos advances by each width, so the elements touch with no gap.
            startPos += units[i].width;

            units[i].ins_rt = ins_;
        }
        p_textRt.gameObject.SetActive(false);
        if (units.Count < 2)
            this.enabled = false;
    }
    void Update()
    {
        for (int i = 0; i < units.Count; i++)
        {
            var rt_ = units[i].ins_rt;
            // For example, a width of 240 keeps the element scrolling until x drops to −264 or
            // below.
            if (rt_.anchoredPosition.x > -units[i].width * 1.1f)
            {
                rt_.anchoredPosition += new Vector2(-scrollSpeed * Time.deltaTime, 0.0f);
            }
            else
            {
                // It is placed at the last element's x plus that element's width, so the loop
                // stays seamless.
                rt_.anchoredPosition = lastUnit.ins_rt.anchoredPosition + new Vector2(lastUnit.width, 0.0f);
                lastUnit = units[i];
            }
        }
    }
}
