/*
 * Damages and knocks back anything on the chosen layers that collides with the trap, sending it an
 * OnHit message with damage, push force and offense point 500.
 */
using UnityEngine;

public class TrapCollision : MonoBehaviour
{
    [SerializeField] LayerMask lMasks;
    [SerializeField] float dmg;
    [SerializeField] float forceAmount;
    private void OnCollisionEnter(Collision collision)
    {
        // A layer passes when its bit is already in the mask, because OR-ing it in leaves the mask
        // unchanged.
        if (lMasks == (lMasks | (1 << collision.gameObject.layer)))
        {
            // The push is the flattened reversed contact normal plus half as much upward;
            // forceAmount 10 and normal (0,0,-1) give (0,5,10).
            Vector3 _forceDirection = Vector3.Scale(-collision.contacts[0].normal, new Vector3(1f, 0f, 1f))*forceAmount + Vector3.up*forceAmount*0.5f;
            Debug.DrawRay(collision.contacts[0].point, _forceDirection, Color.red, 3f);
            collision.gameObject.SendMessage("OnHit", new DmgInfo
            {
                dmg = dmg,
                force = _forceDirection,
                offensePoint = 500f
            },
            SendMessageOptions.DontRequireReceiver);
        }
    }
}
