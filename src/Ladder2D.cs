/*
 * Forwards 2D trigger entry and exit to the touching collider's object as OnLadderEnter and
 * OnLadderExit messages carrying this ladder; objects without those handlers are skipped.
 */
using UnityEngine;

public class Ladder2D : MonoBehaviour
{
    public Transform downPoint; //사다리 내려올 때의 처리를 위해 하단과 최상단에 지정
    public Transform upPoint;

    void OnTriggerEnter2D(Collider2D collision)
    {
        collision.SendMessage("OnLadderEnter", this, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        collision.SendMessage("OnLadderExit", this, SendMessageOptions.DontRequireReceiver);
    }
}
