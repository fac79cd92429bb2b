/*
 * Logs a message when the local player's controllable collides with this object.
 */
using UnityEngine;

public class InteractableCollisionChecker : MonoBehaviour
{
    private void OnCollisionEnter(Collision col)
    {
        if (col.gameObject == GameManager.ins.localCtrl.gameObject)
        {
            print("OnCollisionEnter");
        }
    }
}
