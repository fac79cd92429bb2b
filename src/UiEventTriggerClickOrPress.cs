/*
 * Splits a press into click, hold and release. Releasing within 0.2 s of the press fires
 * e_onClick, while holding past 0.2 s fires e_onDown from the coroutine and the later release
 * fires e_onUp. Each new press restarts the timer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;

/// <summary>
///   <para>Event Trigger에 click와 down을 따로 분리해주는 Component</para>
/// </summary>
public class UiEventTriggerClickOrPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Event Trigger에 click 발생 event
    /// </summary>
    public UnityEvent e_onClick;

    public UnityEvent e_onDown;
    public UnityEvent e_onUp;
    float lastDownTime;

    bool isDown;

    public void OnPointerDown(PointerEventData eventData)
    {
        StopCoroutine("IEnum_update");
        StartCoroutine("IEnum_update");

        lastDownTime = Time.time;
        isDown = true;
    }

    /// <summary>
    /// Counts frame time, and fires down only if the pointer is still held when the loop ends.
    /// </summary>
    IEnumerator IEnum_update()
    {
        float t = 0;

        while (t < 0.2f)
        {
            t += Time.deltaTime;

            yield return null;
        }

        if (isDown)
        {
            print("down");
            e_onDown.Invoke();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;

        // The same 0.2 s threshold, measured from lastDownTime.
        if (Time.time - lastDownTime < 0.2f)
        {
            print("click");
            e_onClick.Invoke();
        }
        else
        {
            e_onUp.Invoke();
            print("up");
        }
    }
}
