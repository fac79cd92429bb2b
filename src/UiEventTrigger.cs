using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// 버튼계열에 event를 달아줄 수 있는 Component
/// </summary>
public class UiEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Event Trigger의 click event
    /// </summary>
    public UnityEvent e_onClick;

    /// <summary>
    /// Event Trigger의 Down event
    /// </summary>
    public UnityEvent e_onDown;

    /// <summary>
    /// Event Trigger의 Down Prev Click event
    /// </summary>
    public UnityEvent e_onClickDown;

    /// <summary>
    /// Event Trigger의 Double Click event
    /// </summary>
    public UnityEvent e_onDoubleClick;

    /// <summary>
    /// Event Trigger의 Up event
    /// </summary>
    public UnityEvent e_onUp;

    /// <summary>
    /// Event Trigger의 up 직전에 click한 것이 감지되면 발동되는 event
    /// </summary>
    public UnityEvent e_onClickDownUp;

    private bool isDown;
    private bool isSecondClick;

    /// <summary>
    /// click, double click, down은 동시에 불릴수 있다. 따라서 이를 제한하기 위한 flag
    /// </summary>
    private bool canUpdate = true;

    private bool isPointDown;
    private bool isPointClickDown;

    /// <summary>
    /// A press while a detection loop is running counts as the second click of that loop.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        isDown = true;

        if (canUpdate)
        {
            isSecondClick = false;
            StopCoroutine("IEnum_update");
            StartCoroutine("IEnum_update");
        }
        else
        {
            isSecondClick = true;
        }
    }

    /// <summary>
    /// click, double click, down event를 판단하여 발동시키는 loop
    /// </summary>
    /// <returns></returns>
    IEnumerator IEnum_update()
    {
        isPointDown = false;
        canUpdate = false;

        float t = 0;

        while (true)
        {
            t += Time.deltaTime;

            // click, d click, d down
            if (t > 0.25f)
            {
                if (isDown) // down
                {
                    isPointDown = true;
                    print("down...");

                    e_onDown.Invoke();
                }
                else // click
                {
                    print("click...");

                    e_onClick.Invoke();
                }

                break;
            }

            // A second press restarts timing; after 0.2 s more, held means click-and-press and
            // released means double click.
            if (isSecondClick)
            {
                t = 0;

                while (true)
                {
                    t += Time.deltaTime;

                    if (t > 0.2f)
                    {
                        if (isDown) // double click and down
                        {
                            print("click and press");
                            isPointClickDown = true;

                            e_onClickDown.Invoke();
                        }
                        else
                        {
                            print("double click");

                            e_onDoubleClick.Invoke();
                        }

                        break;
                    }

                    yield return null;
                }

                break;
            }

            yield return null;
        }

        // Re-armed only when a gesture resolves, so presses in between never start a new loop.
        isSecondClick = false;
        canUpdate = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;
        // isPointDown is reset only when a new loop starts, so later releases keep firing e_onUp
        // until then.
        if(isPointDown)
        {
            e_onUp.Invoke();
        }

        if(isPointClickDown)
        {
            isPointClickDown = false;
            e_onClickDownUp.Invoke();
        }
    }
}
