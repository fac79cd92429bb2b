/*
 * Sends OnHit to whatever enters the trigger, with 9999999 damage and offense point and the
 * DeadZone type; objects without an OnHit receiver are unaffected.
 */
using UnityEngine;

public class ZoneDead : MonoBehaviour
{    
    private void OnTriggerEnter(Collider other)
    {
        other.transform.SendMessage("OnHit", new DmgInfo
        {
            dmg = 9999999f,
            offensePoint = 9999999f,
            dmgType = DmgType.DeadZone
        },
        SendMessageOptions.DontRequireReceiver);
    }
}
