/*
 * Passes hits on this collider part to the IDestroyable on this object or a parent, scaling damage
 * by dmgFactor and marking head-shots; a factor of zero or less turns the hit into a block.
 */
using UnityEngine;

public class ActorHitBox : MonoBehaviour
{
    [HideInInspector] public IDestroyable actor;
    public DmgType dmgType;
    public float dmgFactor = 1f;

    void Awake()
    {
        actor = GetComponentInParent<IDestroyable>();
    }

    void OnHit(DmgInfo _d)
    {
        if(dmgFactor <= 0f)
        {
            if (actor != null)
            {
                actor.OnBlock(_d);
            }
        }
        else
        {
            // For example, 40 damage on a hitbox with factor 2.5 arrives as 100.
            _d.dmg *= dmgFactor;
            if (dmgType == DmgType.HeadShot)
            {
                _d.dmgType = dmgType;
            }
            if (actor != null)
            {
                actor.OnHit(_d);
            }
        }        
    }
}
